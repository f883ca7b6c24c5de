/*
 * Acts as the alarm-and-event server base: static tables define the event attributes, conditions,
 * subconditions and categories, each instance owns a subscription list, and all instances share
 * one static list of event conditions. InitStaticDefs must run first. It loads an implementation
 * assembly by reflection to build the root area and find a factory, which Create then uses, or
 * falls back to this base class. Each public request method logs, forwards to a virtual on* hook,
 * and logs then rethrows any exception; most base hooks return E_NOTIMPL, so a derived server
 * supplies the behaviour. Attribute values and item-ID translations come from the configured event
 * source items by matching handles, and events flow out through SendSimpleEvent, SendTrackingEvent
 * and HandleConditionStateChange.
 */
using System;
using System.Collections;
using System.IO;
using System.Reflection;
using Tellano.IxrivioOPC.IxrivioConnection;
using IxrivioLogManager;

namespace QuaveTo
{
    /// <summary>
    /// Create returns either the factory's result from the loaded assembly or a plain instance of
    /// this class; the virtual on* hooks are where a subclass supplies behaviour.
    /// </summary>
    public class AlarmEventServer
    {
        /// <summary>
        /// Standard COM HRESULT values returned by the request methods: S_OK is success, and the
        /// other two are the usual not-implemented and invalid-argument failures.
        /// </summary>
        private const int S_OK = 0;
        private const int E_NOTIMPL = unchecked((int)0x80004001);
        private const int E_INVALIDARG = unchecked((int)0x80070057);

        /// <summary>
        /// Shared counter handed to onCreateEventCondition; the constructor pre-increments it, so
        /// the first condition gets 1 and each later one the next integer, across all instances.
        /// Nothing in this class resets it.
        /// </summary>
        public static int CallbackCookie = 0;

        /// <summary>
        /// IDs 1 to 18 here are the same numbers GetAttributeValues and TranslateToItemIDs switch
        /// on as literal case labels, so changing an ID here must be mirrored in those switches.
        /// </summary>
        public static EventAttributeDef AttrAREAS = new EventAttributeDef(
            1, "AREAS", typeof(string[]));

        public static EventAttributeDef AttrACK_COMMENT = new EventAttributeDef(
            2, "ACK COMMENT", typeof(string));

        public static EventAttributeDef AttrCOMMENT = new EventAttributeDef(
            3, "COMMENT", typeof(string));

        public static EventAttributeDef AttrCV = new EventAttributeDef(
            4, "CV", typeof(object));

        public static EventAttributeDef AttrNORMAL_STATE = new EventAttributeDef(
               5, "NORMAL STATE", typeof(object));

        public static EventAttributeDef AttrPREV_VALUE = new EventAttributeDef(
            6, "PREV VALUE", typeof(object));

        public static EventAttributeDef AttrNEW_VALUE = new EventAttributeDef(
            7, "NEW VALUE", typeof(object));

        public static EventAttributeDef AttrNEXT_LIM = new EventAttributeDef(
            8, "NEXT LIM", typeof(object));

        public static EventAttributeDef AttrPREV_LIM = new EventAttributeDef(
            9, "PREV LIM", typeof(object));

        public static EventAttributeDef AttrDEADBAND = new EventAttributeDef(
            10, "DEADBAND", typeof(object));

        public static EventAttributeDef AttrLIMIT_EXCEEDED = new EventAttributeDef(
            11, "LIMIT EXCEEDED", typeof(bool));

        public static EventAttributeDef AttrLIMIT_VALUE_EXCEEDED = new EventAttributeDef(
            12, "LIMIT VALUE EXCEEDED", typeof(bool));

        public static EventAttributeDef AttrDEVICE_NAME = new EventAttributeDef(
            13, "DEVICE NAME", typeof(string));

        public static EventAttributeDef AttrLOOP_DESC = new EventAttributeDef(
            14, "LOOP DESC", typeof(string));

        public static EventAttributeDef AttrBATCHID = new EventAttributeDef(
            15, "BATCHID", typeof(string));

        public static EventAttributeDef AttrHELPFILE = new EventAttributeDef(
            16, "HELPFILE", typeof(string));

        public static EventAttributeDef AttrNAME_OF_PARAMETER = new EventAttributeDef(
            17, "NAME OF PARAMETER", typeof(string));

        public static EventAttributeDef AttrERROR_CODE_STRING = new EventAttributeDef(
            18, "ERROR CODE/STRING", typeof(string));

        /// <summary>
        /// Subcondition definitions are shared objects: CondPVLEVEL and CondSPLEVEL both reference
        /// SubCondLO and SubCondHI rather than separate copies.
        /// </summary>
        public static SubConditionDef SubCondLO_LO = new SubConditionDef("LO_LO");
        public static SubConditionDef SubCondLO = new SubConditionDef("LO");
        public static SubConditionDef SubCondHI = new SubConditionDef("HI");
        public static SubConditionDef SubCondHI_HI = new SubConditionDef("HI_HI");
        public static SubConditionDef SubCondDV_LO = new SubConditionDef("DV_LO");
        public static SubConditionDef SubCondDV_HI = new SubConditionDef("DV_HI");
        public static SubConditionDef SubCondCFN = new SubConditionDef("CFN");
        public static SubConditionDef SubCondTRIP = new SubConditionDef("TRIP");
        public static SubConditionDef SubCondCOS = new SubConditionDef("COS");
        public static SubConditionDef SubCondSTATISTICAL = new SubConditionDef("STATISTICAL");
        public static SubConditionDef SubCondSYSTEM_FAILURE = new SubConditionDef("SYSTEM_FAILURE");

        /// <summary>
        /// Each condition pairs a name with an integer passed to ConditionDef; only PVLEVEL and
        /// SPLEVEL below are given subconditions.
        /// </summary>
        public static ConditionDef CondLO_LO = new ConditionDef("LO_LO", 1);
        public static ConditionDef CondLO = new ConditionDef("LO", 1);
        public static ConditionDef CondHI = new ConditionDef("HI", 1);
        public static ConditionDef CondHI_HI = new ConditionDef("HI_HI", 1);
        public static ConditionDef CondDV_LO = new ConditionDef("DV_LO", 2);
        public static ConditionDef CondDV_HI = new ConditionDef("DV_HI", 2);
        public static ConditionDef CondCFN = new ConditionDef("CFN", 3);
        public static ConditionDef CondTRIP = new ConditionDef("TRIP", 3);
        public static ConditionDef CondCOS = new ConditionDef("COS", 3);
        public static ConditionDef CondSTATISTICAL = new ConditionDef("STATISTICAL", 5);
        public static ConditionDef CondSYSTEM_FAILURE = new ConditionDef("SYSTEM_FAILURE", 5);
        /// <summary>
        /// PVLEVEL has four subconditions and SPLEVEL two; TranslateToItemIDs checks a client's
        /// non-empty subcondition name against the condition's list.
        /// </summary>
        public static ConditionDef CondPVLEVEL = new ConditionDef(
            "PVLEVEL",
            21,
            new SubConditionDef[] {SubCondLO_LO, SubCondLO, SubCondHI, SubCondHI_HI});
        public static ConditionDef CondSPLEVEL = new ConditionDef(
            "SPLEVEL",
            22,
            new SubConditionDef[] {SubCondLO, SubCondHI});

        /// <summary>
        /// Category IDs are grouped by event type: 1 to 4 simple, 11 to 13 tracking, 21 to 25
        /// condition. GetAttributeValues sizes its result from the attribute array given to each
        /// category here.
        /// </summary>
        public static EventCategoryDef CatDeviceFailure = new EventCategoryDef(
            1, "Device Failure", EventType.SimpleEvent,
            new EventAttributeDef[] { AttrCV, AttrDEVICE_NAME });
        public static EventCategoryDef CatBatchStatus = new EventCategoryDef(
            2, "Batch Status", EventType.SimpleEvent,
            new EventAttributeDef[] { AttrCOMMENT });
        /// <summary>
        /// System Message and the three tracking categories are built without an attribute array.
        /// </summary>
        public static EventCategoryDef CatSystemMessage = new EventCategoryDef(
            3, "System Message", EventType.SimpleEvent);
        public static EventCategoryDef CatValueChange = new EventCategoryDef(
            4, "Signal Change", EventType.SimpleEvent,
            new EventAttributeDef[] { AttrCV });

        public static EventCategoryDef CatOperatorChange = new EventCategoryDef(
            11, "Operator Process Change", EventType.TrackingEvent);
        public static EventCategoryDef CatSystemConfig = new EventCategoryDef(
            12, "System Configuration", EventType.TrackingEvent);
        public static EventCategoryDef CatAdvancedCtrl = new EventCategoryDef(
            13, "Advanced Control", EventType.TrackingEvent);

        /// <summary>
        /// Each condition category lists its conditions and carries only CV as an attribute, so
        /// GetAttributeValues gives a single slot holding the item value for their sources.
        /// </summary>
        public static EventCategoryDef CatLevel = new EventCategoryDef(
            21, "Level", EventType.ConditionEvent,
            new ConditionDef[] {CondPVLEVEL, CondSPLEVEL, CondLO_LO, CondLO, CondHI, CondHI_HI},
            new EventAttributeDef[] { AttrCV });
        public static EventCategoryDef CatDeviation = new EventCategoryDef(
            22, "Deviation", EventType.ConditionEvent,
            new ConditionDef[] {CondDV_LO, CondDV_HI},
            new EventAttributeDef[] { AttrCV });
        public static EventCategoryDef CatDiscrete = new EventCategoryDef(
            23, "Discrete", EventType.ConditionEvent,
            new ConditionDef[] {CondCFN, CondTRIP},
            new EventAttributeDef[] { AttrCV });
        public static EventCategoryDef CatStatistical = new EventCategoryDef(
            24, "Statistical", EventType.ConditionEvent,
            new ConditionDef[] {CondSTATISTICAL},
            new EventAttributeDef[] { AttrCV });
        public static EventCategoryDef CatSystemFailure = new EventCategoryDef(
            25, "System Failure", EventType.ConditionEvent,
            new ConditionDef[] {CondSYSTEM_FAILURE},
            new EventAttributeDef[] { AttrCV });

        /// <summary>
        /// Every category lookup in this class scans this array, so a category defined above but
        /// left out of this list cannot be found by ID.
        /// </summary>
        public static EventCategoryDef[] EventCategories = new EventCategoryDef[]
            {
                CatDeviceFailure, CatBatchStatus, CatSystemMessage, CatValueChange,
                CatOperatorChange, CatSystemConfig, CatAdvancedCtrl,
                CatLevel, CatDeviation, CatDiscrete, CatStatistical, CatSystemFailure
            };

        /// <summary>
        /// Built by InitStaticDefs, either from the loaded assembly or as a plain fallback, and
        /// searched by TranslateToItemIDs.
        /// </summary>
        public static EventArea RootEventArea;
        /// <summary>
        /// Separator character for the area tree, stored by InitStaticDefs.
        /// </summary>
        public static char AreaTreeSeparatorChar;
        /// <summary>
        /// UTC time at which InitStaticDefs ran.
        /// </summary>
        public static DateTime StartTime;
        /// <summary>
        /// One list for all instances, filled by the first constructor and read by
        /// HandleConditionStateChange; it holds EventCondition objects.
        /// </summary>
        public static ArrayList Conditions;

        /// <summary>
        /// Per-instance list that the Send methods fan out to and Remove empties.
        /// </summary>
        public SubscriptionList Subscriptions;

        /// <summary>
        /// Plug-in passed to InitStaticDefs and stored for the class.
        /// </summary>
        static AppPlugin DAPlugin;
        /// <summary>
        /// Assembly loaded by InitStaticDefs; it stays null if loading failed.
        /// </summary>
        static Assembly aeImpl = null;
        /// <summary>
        /// Factory method found in that assembly; while it is null, Create builds this base class
        /// instead.
        /// </summary>
        static MethodInfo miCreateServer = null;

        public AlarmEventServer()
        {
            LogWriter.LogInfo("AlarmEventServer()");
            try
            {
                // Each instance gets its own subscription list, even though the Conditions list
                // below is shared by every instance.
                Subscriptions = new SubscriptionList();

                // Only the first construction fills the static list. Once it is non-null, later
                // instances skip this block, even when it is empty because the base
                // onCreateEventCondition returned null.
                if (Conditions == null)
                {
                    Conditions = new ArrayList();
                    foreach (ConfigBuilder.ItemData itemDesc in AppPlugin.IxrivioEventSource.Items)
                    {
                        // Only condition-type sources with a condition array take part; null items
                        // or sources are skipped rather than failing.
                        if (itemDesc != null && itemDesc.AESource != null && itemDesc.AESource.EType == EventType.ConditionEvent && itemDesc.AESource.Conditions != null)
                        {
                            foreach (ConditionDef cdef in itemDesc.AESource.Conditions)
                            {
                                // The virtual hook runs from the base constructor, so an override
                                // executes before the derived constructor body. Pre-increment
                                // means the cookie passed is already advanced, e.g. 0 becomes 1
                                // for the first condition.
                                EventCondition cond = onCreateEventCondition(cdef, itemDesc.AESource, ++CallbackCookie);
                                if (cond != null)
                                {
                                    // Def is set here, after creation, and
                                    // HandleConditionStateChange later matches on this reference,
                                    // so any Def the hook put on the condition is replaced by
                                    // cdef.
                                    cond.Def = cdef;
                                    Conditions.Add(cond);
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // Rethrowing lets a failed construction reach the caller; Create catches it, logs
                // it and returns null.
                LogWriter.LogException("AlarmEventServer()", e);
                throw;
            }
        }

        /// <summary>
        /// Uses the factory found by InitStaticDefs when there is one, else builds this base class.
        /// A factory result of another type becomes null through the as cast. Unlike the request
        /// methods, this logs and swallows exceptions, so callers must handle a null return.
        /// </summary>
        public static AlarmEventServer Create()
        {
            LogWriter.LogInfo("AlarmEventServer.Create");
            try
            {
                if (miCreateServer != null)
                    return miCreateServer.Invoke(aeImpl, null) as AlarmEventServer;
                return new AlarmEventServer();
            }
            catch (Exception e)
            {
                LogWriter.LogException("AlarmEventServer.Create", e);
            }
            return null;
        }

        /// <summary>
        /// Reads the registry of live servers kept by AppPlugin.AEServers; Remove takes an instance
        /// out of that same registry.
        /// </summary>
        public static AlarmEventServer[] GetAllServerInstances()
        {
            LogWriter.LogInfo("AlarmEventServer.GetAllServerInstances");
            try
            {
                return AppPlugin.AEServers.GetAll();
            }
            catch (Exception e)
            {
                LogWriter.LogException("AlarmEventServer.GetAllServerInstances", e);
                throw;
            }
        }

        /// <summary>
        /// Builds one value slot per attribute of the source's category, in the category's order,
        /// so index i lines up with Category.Attr[i]. A null es or a category without an attribute
        /// array gives null. For CatDeviceFailure (CV, DEVICE NAME) the result is the item value,
        /// then the device ID text or "not defined".
        /// </summary>
        public static object[] GetAttributeValues(EventSource es)
        {
            try
            {
                if (es == null || es.Category.Attr == null) return null;
                object[] values = new object[es.Category.Attr.Length];
                for (int i = 0; i < values.Length; i++)
                {
                    // Unlisted IDs fall out of the switch and leave the slot null, the same as the
                    // explicit continue cases.
                    switch (es.Category.Attr[i].ID)
                    {
                        case 1: continue;   // AREAS
                        case 2: continue;   // ACK COMMENT
                        case 5: continue;   // NORMAL STATE
                        case 6: continue;   // PREV VALUE
                        case 7: continue;   // NEW VALUE
                        case 8: continue;   // NEXT LIM
                        case 9: continue;   // PREV LIM
                        case 10: continue;  // DEADBAND
                        case 11: continue;  // LIMIT EXCEEDED
                        case 12: continue;  // LIMIT VALUE EXCEEDED
                        case 14: continue;  // LOOP DESC
                        case 15: continue;  // BATCHID
                        case 16: continue;  // HELPFILE
                        case 17: continue;  // NAME OF PARAMETER
                        case 18: continue;  // ERROR CODE/STRING

                        // COMMENT always gets the same fixed text, not a per-event comment.
                        case 3: // COMMENT
                            values[i] = "Fix Comment";
                            continue;

                        // CV copies the Value of the first configured item whose handle equals the
                        // source's DAItemIndex; with no match the slot stays null.
                        case 4: // CV
                            try
                            {
                                ConfigBuilder.ItemData[] dps = AppPlugin.IxrivioEventSource.Items;
                                for (int j = 0; j < dps.Length; j++)
                                {
                                    ConfigBuilder.ItemData i_dp = dps[j];
                                    if (i_dp != null && i_dp.handle == es.DAItemIndex)
                                    {
                                        values[i] = i_dp.Value;
                                        break;
                                    }
                                }
                            }
                            catch
                            {
                                // The warning records the loop index and array sizes before
                                // rethrowing, and the outer catch then logs the exception again.
                                LogWriter.LogWarning("i:" + i.ToString() + " in " + values.Length.ToString() + " es.DAItemIndex:" + es.DAItemIndex.ToString() + " in " + AppPlugin.IxrivioEventSource.Items.Length.ToString());
                                throw;
                            }
                            continue;

                        // DEVICE NAME defaults to "not defined" and keeps it when no item matches
                        // or the matching item's device ID is not flagged as specified; otherwise
                        // it becomes the device ID's string form.
                        case 13: // DEVICE NAME
                            values[i] = "not defined";
                            ConfigBuilder.ItemData[] devs = AppPlugin.IxrivioEventSource.Items;
                            for (int j = 0; j < devs.Length; j++)
                            {
                                ConfigBuilder.ItemData i_dev = devs[j];
                                if (i_dev != null && i_dev.handle == es.DAItemIndex)
                                {
                                    if (!i_dev.itemDefs.deviceIDSpecified)
                                        break;
                                    values[i] = i_dev.itemDefs.deviceID.ToString();
                                    break;
                                }
                            }
                            continue;
                    }
                }
                return values;
            }
            catch (Exception e)
            {
                LogWriter.LogException("AlarmEventServer.GetAttributeValues", e);
                throw;
            }
        }

        /// <summary>
        /// The base hook returns null, so without an override the constructor adds no conditions.
        /// An override receives the definition, the source and a fresh cookie, and need not set
        /// Def, which the constructor assigns.
        /// </summary>
        public virtual EventCondition onCreateEventCondition(ConditionDef cdef, EventSource source, int IdCookie)
        {
            LogWriter.LogInfo("AlarmEventServer.onCreateEventCondition");
            return null;
        }

        /// <summary>
        /// Removes every subscription under the list's lock, then unregisters this server. The loop
        /// always removes index 0, so it ends only when each subscription's Remove takes it out of
        /// this list; the lock stays held across those calls.
        /// </summary>
        public void Remove()
        {
            LogWriter.LogInfo("AlarmEventServer.Remove");
            try
            {
                Subscriptions.Lock();
                while (Subscriptions.Count > 0)
                    Subscriptions[0].Remove();
                Subscriptions.Unlock();

                // Unregistering after the subscriptions are gone means GetAllServerInstances no
                // longer returns this server.
                AppPlugin.AEServers.Remove(this);
            }
            catch (Exception e)
            {
                LogWriter.LogException("AlarmEventServer.Remove", e);
                throw;
            }
        }

        /// <summary>
        /// Hook called through RemoveSubscription; the base version only logs.
        /// </summary>
        public virtual void onRemoveSubscription(EventSubscription es)
        {
            LogWriter.LogInfo("AlarmEventServer.onRemoveSubscription");
        }

        /// <summary>
        /// Forwards to the virtual hook unchanged, adding logging and rethrow; the revised buffer
        /// time, size and subscription come only from the hook.
        /// </summary>
        public int CreateEventSubscription(
            bool active,
            int bufferTime,
            int maxSize,
            int clientSubscription,
            out int revisedBufferTime,
            out int revisedMaxSize,
            out EventSubscription evs)
        {
            LogWriter.LogInfo("AlarmEventServer.CreateEventSubscription");
            try
            {
                return onCreateEventSubscription(
                    active,
                    bufferTime,
                    maxSize,
                    clientSubscription,
                    out revisedBufferTime,
                    out revisedMaxSize,
                    out evs);
            }
            catch (Exception e)
            {
                LogWriter.LogException("AlarmEventServer.CreateEventSubscription", e);
                throw;
            }
        }

        /// <summary>
        /// The base hook assigns zeros and null to satisfy the out parameters and reports
        /// E_NOTIMPL; a derived server overrides it to build an EventSubscription.
        /// </summary>
        public virtual int onCreateEventSubscription(
            bool active,
            int bufferTime,
            int maxSize,
            int clientSubscription,
            out int revisedBufferTime,
            out int revisedMaxSize,
            out EventSubscription evs)
        {
            LogWriter.LogInfo("AlarmEventServer.onCreateEventSubscription");
            revisedBufferTime = 0;
            revisedMaxSize = 0;
            evs = null;
            return E_NOTIMPL;
        }

        /// <summary>
        /// Area browsing comes entirely from the hook; this wrapper adds only logging and rethrow.
        /// </summary>
        public int CreateEventAreaBrowser(out EventAreaBrowser brw)
        {
            LogWriter.LogInfo("AlarmEventServer.CreateEventAreaBrowser");
            try
            {
                return onCreateEventAreaBrowser(out brw);
            }
            catch (Exception e)
            {
                LogWriter.LogException("AlarmEventServer.CreateEventAreaBrowser", e);
                throw;
            }
        }

        /// <summary>
        /// The base hook returns a null browser with E_NOTIMPL.
        /// </summary>
        public virtual int onCreateEventAreaBrowser(out EventAreaBrowser brw)
        {
            LogWriter.LogInfo("AlarmEventServer.onCreateEventAreaBrowser");
            brw = null;
            return E_NOTIMPL;
        }

        /// <summary>
        /// Reports a fixed filter mask of 31 and S_OK regardless of server state; there is no hook,
        /// so a subclass cannot change it.
        /// </summary>
        public int QueryAvailableFilters(out int filterMask)
        {
            LogWriter.LogInfo("AlarmEventServer.QueryAvailableFilters");
            try
            {
                filterMask = 31;
                return S_OK;
            }
            catch (Exception e)
            {
                LogWriter.LogException("AlarmEventServer.QueryAvailableFilters", e);
                throw;
            }
        }

        /// <summary>
        /// The event-type filter is handed to the hook as is; this class does not consult
        /// EventCategories here.
        /// </summary>
        public int QueryEventCategories(
            int eventType, out int count, out int[] eventCategories, out string[] eventCategoryDescs)
        {
            LogWriter.LogInfo("AlarmEventServer.QueryEventCategories");
            try
            {
                return onQueryEventCategories(eventType, out count, out eventCategories, out eventCategoryDescs);
            }
            catch (Exception e)
            {
                LogWriter.LogException("AlarmEventServer.QueryEventCategories", e);
                throw;
            }
        }

        /// <summary>
        /// The base hook returns a zero count, null arrays and E_NOTIMPL.
        /// </summary>
        public virtual int onQueryEventCategories(
            int eventType, out int count, out int[] eventCategories, out string[] eventCategoryDescs)
        {
            LogWriter.LogInfo("AlarmEventServer.onQueryEventCategories");
            count = 0;
            eventCategories = null;
            eventCategoryDescs = null;
            return E_NOTIMPL;
        }

        /// <summary>
        /// Attribute queries for a category go to the hook; the static category table is not read
        /// by this wrapper.
        /// </summary>
        public int QueryEventAttributes(int eventCategory, out int count, out int[] attrIDs, out string[] attrDescs, out Type[] attrTypes)
        {
            LogWriter.LogInfo("AlarmEventServer.QueryEventAttributes");
            try
            {
                return onQueryEventAttributes(eventCategory, out count, out attrIDs, out attrDescs, out attrTypes);
            }
            catch (Exception e)
            {
                LogWriter.LogException("AlarmEventServer.QueryEventAttributes", e);
                throw;
            }
        }

        /// <summary>
        /// The base hook nulls all three arrays, sets a zero count and returns E_NOTIMPL.
        /// </summary>
        public virtual int onQueryEventAttributes(int eventCategory, out int count, out int[] attrIDs, out string[] attrDescs, out Type[] attrTypes)
        {
            LogWriter.LogInfo("AlarmEventServer.onQueryEventAttributes");
            count = 0;
            attrIDs = null;
            attrDescs = null;
            attrTypes = null;
            return E_NOTIMPL;
        }

        /// <summary>
        /// Validates the source, category, condition and optional subcondition in that order, then
        /// fills one output entry per requested attribute ID. Only CV gets an item ID and CLSID;
        /// other accepted IDs keep a null item ID, a null node name and an empty Guid. Example: a
        /// source with DAItemIndex 7, category 21 and IDs {4} gives the name of the item with
        /// handle 7, a null node and the DA server CLSID.
        /// </summary>
        public int TranslateToItemIDs(
            string source,
            int eventCategory,
            string conditionName,
            string subconditionName,
            int[] assocAttrIDs,
            out string[] attrItemIDs,
            out string[] nodeNames,
            out Guid[] CLSIDs)
        {
            LogWriter.LogInfo("AlarmEventServer.TranslateToItemIDs");
            try
            {
                // Outputs are sized before any check, so every return path, including the early
                // errors, hands back arrays of the right length. A null assocAttrIDs throws here
                // and is logged and rethrown.
                attrItemIDs = new string[assocAttrIDs.Length];
                nodeNames = new string[assocAttrIDs.Length];
                CLSIDs = new Guid[assocAttrIDs.Length];

                // Needs InitStaticDefs to have set RootEventArea; an unknown source string returns
                // E_INVALIDARG.
                EventSource es = RootEventArea.FindSource(source);
                if (es == null) return E_INVALIDARG;

                EventCategoryDef catDef = null;
                // Linear scan without a break, so with duplicate IDs the last match would win; the
                // IDs in the table above are all different.
                foreach (EventCategoryDef def in AlarmEventServer.EventCategories)
                {
                    if (def.ID == eventCategory)
                        catDef = def;
                }
                if (catDef == null) return E_INVALIDARG;

                // A source with no conditions is rejected with its own code before any condition
                // name is compared.
                if (es.Conditions.Length == 0)
                    return unchecked((int)0xC0040206);

                ConditionDef condDef = null;
                // Names are compared with ==, which is ordinal and case-sensitive, and again the
                // last match wins.
                foreach (ConditionDef def in es.Conditions)
                {
                    if (def.Name == conditionName)
                        condDef = def;
                }
                if (condDef == null) return E_INVALIDARG;

                SubConditionDef subcondDef = null;
                // A null or empty subcondition name skips this check entirely; a non-empty name
                // must exist in the condition's list.
                if (subconditionName != null && subconditionName != string.Empty)
                {
                    foreach (SubConditionDef def in condDef.SubConditions)
                    {
                        if (def.Name == subconditionName)
                            subcondDef = def;
                    }
                    if (subcondDef == null) return E_INVALIDARG;
                }

                for (int i = 0; i < assocAttrIDs.Length; i++)
                {
                    // Each ID must belong to the category. A bad ID partway through returns
                    // E_INVALIDARG with the earlier entries already filled.
                    if (catDef.GetAttributeDef(assocAttrIDs[i]) == null)
                        return E_INVALIDARG;

                    int attrid = assocAttrIDs[i];
                    switch (attrid)
                    {
                        case 4: // CV
                            // Every item with the matching handle overwrites the entry, so the
                            // last one wins; with none, the item ID stays null.
                            foreach (ConfigBuilder.ItemData dp in AppPlugin.IxrivioEventSource.Items)
                            {
                                if (dp != null && dp.handle == es.DAItemIndex)
                                {
                                    attrItemIDs[i] = dp.name ;
                                    nodeNames[i] = null;
                                }
                            }
                            // The CLSID is set for CV even when no item matched.
                            CLSIDs[i] = new Guid(GenericServer.DAServerDef.ClsidServer);
                            break;
                    }
                }

                return S_OK;
            }
            catch (Exception e)
            {
                LogWriter.LogException("AlarmEventServer.TranslateToItemIDs", e);
                throw;
            }
        }

        /// <summary>
        /// Not routed through a hook and not virtual, so it always returns E_NOTIMPL with a null
        /// state.
        /// </summary>
        public int GetConditionState(string source, string conditionName, int[] attributeIDs, out AEConditionState conditionState)
        {
            LogWriter.LogInfo("AlarmEventServer.GetConditionState source:" + source);
            try
            {
                conditionState = null;
                return E_NOTIMPL;
            }
            catch (Exception e)
            {
                LogWriter.LogException("AlarmEventServer.GetConditionState", e);
                throw;
            }
        }

        /// <summary>
        /// Same wrapper pattern as the other requests: log, call the hook, then log and rethrow any
        /// failure.
        /// </summary>
        public int EnableConditionByArea(string[] areas)
        {
            LogWriter.LogInfo("AlarmEventServer.EnableConditionByArea");
            try
            {
                return onEnableConditionByArea(areas);
            }
            catch (Exception e)
            {
                LogWriter.LogException("AlarmEventServer.EnableConditionByArea", e);
                throw;
            }
        }

        /// <summary>
        /// The base enable and disable hooks, by area or by source, only log and return E_NOTIMPL.
        /// </summary>
        public virtual int onEnableConditionByArea(string[] areas)
        {
            LogWriter.LogInfo("AlarmEventServer.onEnableConditionByArea");
            return E_NOTIMPL;
        }

        public int EnableConditionBySource(string[] sources)
        {
            LogWriter.LogInfo("AlarmEventServer.EnableConditionBySource");
            try
            {
                return onEnableConditionBySource(sources);
            }
            catch (Exception e)
            {
                LogWriter.LogException("AlarmEventServer.EnableConditionBySource", e);
                throw;
            }
        }

        public virtual int onEnableConditionBySource(string[] sources)
        {
            LogWriter.LogInfo("AlarmEventServer.onEnableConditionBySource");
            return E_NOTIMPL;
        }

        public int DisableConditionByArea(string[] areas)
        {
            LogWriter.LogInfo("AlarmEventServer.DisableConditionByArea");
            try
            {
                return onDisableConditionByArea(areas);
            }
            catch (Exception e)
            {
                LogWriter.LogException("AlarmEventServer.DisableConditionByArea", e);
                throw;
            }
        }

        public virtual int onDisableConditionByArea(string[] areas)
        {
            LogWriter.LogInfo("AlarmEventServer.onDisableConditionByArea");
            return E_NOTIMPL;
        }

        public int DisableConditionBySource(string[] sources)
        {
            LogWriter.LogInfo("AlarmEventServer.DisableConditionBySource");
            try
            {
                return onDisableConditionBySource(sources);
            }
            catch (Exception e)
            {
                LogWriter.LogException("AlarmEventServer.DisableConditionBySource", e);
                throw;
            }
        }

        public virtual int onDisableConditionBySource(string[] sources)
        {
            LogWriter.LogInfo("AlarmEventServer.onDisableConditionBySource");
            return E_NOTIMPL;
        }

        /// <summary>
        /// Passes the source, condition-name, active-time and cookie arrays through untouched; any
        /// length check or matching is left to the hook, which also fills the error array.
        /// </summary>
        public int AckCondition(
            string acknowledgerID,
            string comment,
            string[] sources,
            string[] conditionName,
            DateTime[] activeTime,
            int[] cookie,
            out int[] errors)
        {
            LogWriter.LogInfo("AlarmEventServer.AckCondition");
            try
            {
                return onAckCondition(
                    acknowledgerID,
                    comment,
                    sources,
                    conditionName,
                    activeTime,
                    cookie,
                    out errors);
            }
            catch (Exception e)
            {
                LogWriter.LogException("AlarmEventServer.AckCondition", e);
                throw;
            }
        }

        /// <summary>
        /// The base hook returns a null error array with E_NOTIMPL.
        /// </summary>
        public virtual int onAckCondition(
            string acknowledgerID,
            string comment,
            string[] sources,
            string[] conditionName,
            DateTime[] activeTime,
            int[] cookie,
            out int[] errors)
        {
            LogWriter.LogInfo("AlarmEventServer.onAckCondition");
            errors = null;
            return E_NOTIMPL;
        }

        /// <summary>
        /// Condition names per category come from the hook; CatLevel and the other condition
        /// definitions above are not consulted here.
        /// </summary>
        public int QueryConditionNames(int eventCategory, out int count, out string[] conditionNames)
        {
            LogWriter.LogInfo("AlarmEventServer.QueryConditionNames");
            try
            {
                return onQueryConditionNames(eventCategory, out count, out conditionNames);
            }
            catch (Exception e)
            {
                LogWriter.LogException("AlarmEventServer.QueryConditionNames", e);
                throw;
            }
        }

        public virtual int onQueryConditionNames(int eventCategory, out int count, out string[] conditionNames)
        {
            LogWriter.LogInfo("AlarmEventServer.onQueryConditionNames");
            count = 0;
            conditionNames = null;
            return E_NOTIMPL;
        }

        /// <summary>
        /// Subcondition lookup by condition name is left to the hook as well.
        /// </summary>
        public int QuerySubConditionNames(string conditionName, out int count, out string[] subConditionNames)
        {
            LogWriter.LogInfo("AlarmEventServer.QuerySubConditionNames");
            try
            {
                return onQuerySubConditionNames(conditionName, out count, out subConditionNames);
            }
            catch (Exception e)
            {
                LogWriter.LogException("AlarmEventServer.QuerySubConditionNames", e);
                throw;
            }
        }

        public virtual int onQuerySubConditionNames(string conditionName, out int count, out string[] subConditionNames)
        {
            LogWriter.LogInfo("AlarmEventServer.onQuerySubConditionNames");
            count = 0;
            subConditionNames = null;
            return E_NOTIMPL;
        }

        /// <summary>
        /// Source conditions are resolved by the hook, not through RootEventArea as
        /// TranslateToItemIDs does.
        /// </summary>
        public int QuerySourceConditions(string source, out int count, out string[] conditionNames)
        {
            LogWriter.LogInfo("AlarmEventServer.QuerySourceConditions");
            try
            {
                return onQuerySourceConditions(source, out count, out conditionNames);
            }
            catch (Exception e)
            {
                LogWriter.LogException("AlarmEventServer.QuerySourceConditions", e);
                throw;
            }
        }

        public virtual int onQuerySourceConditions(string source, out int count, out string[] conditionNames)
        {
            LogWriter.LogInfo("AlarmEventServer.onQuerySourceConditions");
            count = 0;
            conditionNames = null;
            return E_NOTIMPL;
        }

        /// <summary>
        /// The variants ending in 2 differ by returning per-entry errors through an out array; the
        /// base hooks leave that array null.
        /// </summary>
        public int EnableConditionByArea2(string[] areas, out int[] errors)
        {
            LogWriter.LogInfo("AlarmEventServer.EnableConditionByArea2");
            try
            {
                return onEnableConditionByArea2(areas, out errors);
            }
            catch (Exception e)
            {
                LogWriter.LogException("AlarmEventServer.EnableConditionByArea2", e);
                throw;
            }
        }

        public virtual int onEnableConditionByArea2(string[] areas, out int[] errors)
        {
            LogWriter.LogInfo("AlarmEventServer.onEnableConditionByArea2");
            errors = null;
            return E_NOTIMPL;
        }

        public int EnableConditionBySource2(string[] sources, out int[] errors)
        {
            LogWriter.LogInfo("AlarmEventServer.EnableConditionBySource2");
            try
            {
                return onEnableConditionBySource2(sources, out errors);
            }
            catch (Exception e)
            {
                LogWriter.LogException("AlarmEventServer.EnableConditionBySource2", e);
                throw;
            }
        }

        public virtual int onEnableConditionBySource2(string[] sources, out int[] errors)
        {
            LogWriter.LogInfo("AlarmEventServer.onEnableConditionBySource2");
            errors = null;
            return E_NOTIMPL;
        }

        public int DisableConditionByArea2(string[] areas, out int[] errors)
        {
            LogWriter.LogInfo("AlarmEventServer.DisableConditionByArea2");
            try
            {
                return onDisableConditionByArea2(areas, out errors);
            }
            catch (Exception e)
            {
                LogWriter.LogException("AlarmEventServer.DisableConditionByArea2", e);
                throw;
            }
        }

        public virtual int onDisableConditionByArea2(string[] areas, out int[] errors)
        {
            LogWriter.LogInfo("AlarmEventServer.onDisableConditionByArea2");
            errors = null;
            return E_NOTIMPL;
        }

        public int DisableConditionBySource2(string[] sources, out int[] errors)
        {
            LogWriter.LogInfo("AlarmEventServer.DisableConditionBySource2");
            try
            {
                return onDisableConditionBySource2(sources, out errors);
            }
            catch (Exception e)
            {
                LogWriter.LogException("AlarmEventServer.DisableConditionBySource2", e);
                throw;
            }
        }

        public virtual int onDisableConditionBySource2(string[] sources, out int[] errors)
        {
            LogWriter.LogInfo("AlarmEventServer.onDisableConditionBySource2");
            errors = null;
            return E_NOTIMPL;
        }

        /// <summary>
        /// The enabled flags, effectively-enabled flags and errors all come from the hook; the base
        /// hook leaves all three null.
        /// </summary>
        public int GetEnableStateByArea(string[] areas, out bool[] enabled, out bool[] effectivelyEnabled, out int[] errors)
        {
            LogWriter.LogInfo("AlarmEventServer.GetEnableStateByArea");
            try
            {
                return onGetEnableStateByArea(areas, out enabled, out effectivelyEnabled, out errors);
            }
            catch (Exception e)
            {
                LogWriter.LogException("AlarmEventServer.GetEnableStateByArea", e);
                throw;
            }
        }

        public virtual int onGetEnableStateByArea(string[] areas, out bool[] enabled, out bool[] effectivelyEnabled, out int[] errors)
        {
            LogWriter.LogInfo("AlarmEventServer.onGetEnableStateByArea");
            enabled = null;
            effectivelyEnabled = null;
            errors = null;
            return E_NOTIMPL;
        }

        public int GetEnableStateBySource(string[] sources, out bool[] enabled, out bool[] effectivelyEnabled, out int[] errors)
        {
            LogWriter.LogInfo("AlarmEventServer.GetEnableStateBySource");
            try
            {
                return onGetEnableStateBySource(sources, out enabled, out effectivelyEnabled, out errors);
            }
            catch (Exception e)
            {
                LogWriter.LogException("AlarmEventServer.GetEnableStateBySource", e);
                throw;
            }
        }

        public virtual int onGetEnableStateBySource(string[] sources, out bool[] enabled, out bool[] effectivelyEnabled, out int[] errors)
        {
            LogWriter.LogInfo("AlarmEventServer.onGetEnableStateBySource");
            enabled = null;
            effectivelyEnabled = null;
            errors = null;
            return E_NOTIMPL;
        }

        /// <summary>
        /// Sets the shared static state and must run before Create and TranslateToItemIDs. On any
        /// reflection failure the root area falls back to a plain EventArea. miCreateServer stays
        /// null if the failure came before it was found, and Create then builds this base class.
        /// </summary>
        internal static void InitStaticDefs(AppPlugin daPlugin, char sepChar)
        {
            DAPlugin = daPlugin;
            AreaTreeSeparatorChar = sepChar;
            StartTime = DateTime.UtcNow;
            try
            {
                // The assembly is loaded from the host's application folder (on Windows the folder
                // of the host process executable), not from this plug-in's own directory.
                aeImpl = Assembly.LoadFile(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "QuaveToAEbase.dll"));
                // Area.CreateArea is looked up by name and invoked with "Root"; a missing type or
                // method surfaces as an exception caught below.
                RootEventArea = (EventArea)aeImpl.GetType("QuaveTo.Area").GetMethod("CreateArea").Invoke(aeImpl, new object[] { "Root" });
                // The factory is only located here, not called; Create invokes it each time a
                // server is made.
                miCreateServer = aeImpl.GetType("QuaveTo.EventServer").GetMethod("CreateEventServer");
            }
            catch (Exception e)
            {
                LogWriter.LogException("AlarmEventServer.InitStaticDefs", e);
                // If only the factory lookup failed, this still replaces the area already built
                // from the assembly with a plain one.
                RootEventArea = new EventArea("Root");

            }
        }

        /// <summary>
        /// Called internally when a subscription goes away; forwards to the overridable hook and
        /// rethrows after logging.
        /// </summary>
        internal void RemoveSubscription(EventSubscription es)
        {
            LogWriter.LogInfo("AlarmEventServer.RemoveSubscription");
            try
            {
                onRemoveSubscription(es);
            }
            catch (Exception e)
            {
                LogWriter.LogException("AlarmEventServer.RemoveSubscription", e);
                throw;
            }
        }

        /// <summary>
        /// Returns the first category with the given ID, or null; unlike the scan in
        /// TranslateToItemIDs, it stops at the first match.
        /// </summary>
        internal EventCategoryDef GetCategoryDefinition(int eventCategory)
        {
            foreach (EventCategoryDef def in AlarmEventServer.EventCategories)
            {
                if (def.ID == eventCategory)
                    return def;
            }
            return null;
        }

        /// <summary>
        /// Sends the event to each subscription this server holds; subscribers of other server
        /// instances do not receive it from this call.
        /// </summary>
        internal void SendSimpleEvent(
            EventSource es, DateTime eventTime, string message, object[] attributes)
        {
            LogWriter.LogInfo("AlarmEventServer.SendSimpleEvent");
            foreach (EventSubscription s in Subscriptions.GetAll())
            {
                s.onSendSimpleEvent(es, eventTime, message, attributes);
            }
        }

        /// <summary>
        /// Dispatches, then logs, once per subscription, so nothing is logged when there are no
        /// subscribers. The log line reads es, its Category and its Parent, so es must be non-null
        /// whenever a subscriber exists.
        /// </summary>
        internal void SendTrackingEvent(
            EventSource es, DateTime eventTime, string message, string actorID, object[] attributes)
        {
            LogWriter.LogInfo("AlarmEventServer.SendTrackingEvent");
            foreach (EventSubscription s in Subscriptions.GetAll())
            {
                s.onSendTrackingEvent(es, eventTime, message, actorID, attributes);
                LogWriter.LogInfo("AlarmEventServer.SendTrackingEvent (FULLNAME " + es.FullName + " : NAME " + es.Name + " : ETYPE " + es.EType.ToString() + " : SEVER " + es.Severity.ToString() + " : CATGRY " + es.Category.ToString() + " : PARENT " + (es.Parent != null ? es.Parent.FullName : "") + " : INDEX " + es.DAItemIndex.ToString() + " : TIME " + eventTime.ToString() + " : ACTOR " + actorID + " : MESSAGE " + message + ")");
            }
        }

        /// <summary>
        /// Conditions are matched by reference on Def, which the constructor assigned, and on
        /// their source, so only es's condition receives the change even where other sources
        /// share the ConditionDef. Conditions must already exist, so at least one
        /// AlarmEventServer must have been constructed before this runs.
        /// </summary>
        internal void HandleConditionStateChange(
            EventSource es, DateTime eventTime,
            ConditionDef activeCond, string activeSubCondName,
            object[] attributes)
        {
            LogWriter.LogInfo("AlarmEventServer.HandleConditionStateChange");
            // Conditions is static, so any server instance reaches the same list, and every
            // matching entry gets the change, not just the first.
            foreach (EventCondition cond in Conditions)
            {
                if (cond.Def == activeCond && cond.Source == es)
                {
                    cond.onHandleStateChange(eventTime, activeCond, activeSubCondName, attributes);
                }
            }
        }
    }
}
