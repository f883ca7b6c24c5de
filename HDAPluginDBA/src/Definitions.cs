/*
 * Holds the OPC HDA constants the plugin uses: quality codes as bit values, aggregate ids numbered
 * consecutively, and static tables that describe item attributes and aggregates. The static
 * constructor indexes the aggregate table by id and by name. DBAPlugin looks up its published
 * aggregates by AggregateType value and copies the attribute table into its own map.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace HDAPluginDBA
{
    /// <summary>
    /// Values from http://opcfoundation.org/foundation/6/AEDA10/2003/HDA10.html
    /// </summary>
    public enum OPCHDAQuality
    {
        /// <summary>
        /// The low byte holds the quality: its top two bits give the major state (0x00 bad, 0x40
        /// uncertain, 0xC0 good), and bits 2–5 hold a substatus.
        /// </summary>
        BAD = 0,
        UNCERTAIN = 0x000040,
        GOOD = 0x0000C0,

        /// <summary>
        /// These are BAD substatus codes: the major bits are zero and the substatus steps by 4,
        /// from 0x04 to 0x1C.
        /// </summary>
        CONFIG_ERROR = 0x000004,
        NOT_CONNECTED = 0x000008,
        DEVICE_FAILURE = 0x00000c,
        SENSOR_FAILURE = 0x000010,
        LAST_KNOWN = 0x000014,
        COMM_FAILURE = 0x000018,
        OUT_OF_SERVICE = 0x00001c,

        /// <summary>
        /// These are UNCERTAIN plus a substatus, for example 0x44 = 0x40 | 0x04.
        /// </summary>
        LAST_USABLE = 0x000044,
        SENSOR_CAL = 0x000050,
        EGU_EXCEEDED = 0x000054,
        SUB_NORMAL = 0x000058,

        /// <summary>
        /// This is GOOD with substatus 0x18: 0xC0 | 0x18 = 0xD8.
        /// </summary>
        LOCAL_OVERRIDE = 0x0000d8,

        /// <summary>
        /// Each HDA flag is a single bit from bit 16 upward, so it can be ORed with a low-byte
        /// quality without overlap, as RAW | GOOD is in DataRawDBA.
        /// </summary>
        EXTRADATA = 0x00010000,
        INTERPOLATED = 0x00020000,
        RAW = 0x00040000,
        CALCULATED = 0x00080000,
        NOBOUND = 0x00100000,
        NODATA = 0x00200000,
        DATALOST = 0x00400000,
        CONVERSION = 0x00800000,
        PARTIALDATA = 0x01000000,
    }

    #region OPC Member definitions
    /// <summary>
    /// Each id is the previous one plus 1, so INTERPOLATIVE is 1, AVERAGE 3, COUNT 5 and
    /// ANNOTATIONS 24. Inserting or reordering members changes the ids that ProcessDatapoint
    /// switches on and that the tables below store.
    /// </summary>
    public enum AggregateType
    {
        OPCHDA_NOAGGREGATE = 0, // not aggregate definition, used for not returning aggregate type in DefAggregate structure
        OPCHDA_INTERPOLATIVE = 1,
        OPCHDA_TOTAL = OPCHDA_INTERPOLATIVE + 1,
        OPCHDA_AVERAGE = OPCHDA_TOTAL + 1,
        OPCHDA_TIMEAVERAGE = OPCHDA_AVERAGE + 1,
        OPCHDA_COUNT = OPCHDA_TIMEAVERAGE + 1,
        OPCHDA_STDEV = OPCHDA_COUNT + 1,
        OPCHDA_MINIMUMACTUALTIME = OPCHDA_STDEV + 1,
        OPCHDA_MINIMUM = OPCHDA_MINIMUMACTUALTIME + 1,
        OPCHDA_MAXIMUMACTUALTIME = OPCHDA_MINIMUM + 1,
        OPCHDA_MAXIMUM = OPCHDA_MAXIMUMACTUALTIME + 1,
        OPCHDA_START = OPCHDA_MAXIMUM + 1,
        OPCHDA_END = OPCHDA_START + 1,
        OPCHDA_DELTA = OPCHDA_END + 1,
        OPCHDA_REGSLOPE = OPCHDA_DELTA + 1,
        OPCHDA_REGCONST = OPCHDA_REGSLOPE + 1,
        OPCHDA_REGDEV = OPCHDA_REGCONST + 1,
        OPCHDA_VARIANCE = OPCHDA_REGDEV + 1,
        OPCHDA_RANGE = OPCHDA_VARIANCE + 1,
        OPCHDA_DURATIONGOOD = OPCHDA_RANGE + 1,
        OPCHDA_DURATIONBAD = OPCHDA_DURATIONGOOD + 1,
        OPCHDA_PERCENTGOOD = OPCHDA_DURATIONBAD + 1,
        OPCHDA_PERCENTBAD = OPCHDA_PERCENTGOOD + 1,
        OPCHDA_WORSTQUALITY = OPCHDA_PERCENTBAD + 1,
        OPCHDA_ANNOTATIONS = OPCHDA_WORSTQUALITY + 1,
    }
    #endregion

    /// <summary>
    /// All members are static. The aggregate dictionaries become usable once the static constructor
    /// has run, which the runtime does before the first member access.
    /// </summary>
    public class Definitions
    {
        #region OPC Definitions

        // OPC Item Attribute mapping table - containing all supported attributes, regardless of their availability for a specific item
        // 
        // In: AttributeID, Attribute Name, Attribute Description, Attribute Type
        //
        public static Dictionary<int, DefItemAttribute> ItemAttributesOPCbyID = new Dictionary<int, DefItemAttribute>();
        public static Dictionary<string, DefItemAttribute> ItemAttributesOPCbyName = new Dictionary<string, DefItemAttribute>();

        /// <summary>
        /// Attribute ids are not contiguous (5, 6 and 10 are absent), so consumers key them by Id
        /// rather than by array position.
        /// </summary>
        public static DefItemAttribute[] ItemAttributesOPCdef = new DefItemAttribute[]
		    {
			    new DefItemAttribute(1, "OPCHDA_DATA_TYPE",   "Data type for the item",           typeof(short)),
			    new DefItemAttribute(2, "OPCHDA_DESCRIPTION", "Item Description.",                typeof(string)),
			    new DefItemAttribute(3, "OPCHDA_ENG_UNITS",   "Label to use in displays to define the units for the item.",              typeof(string)),
			    new DefItemAttribute(4, "OPCHDA_STEPPED",     "Specifies whether data from the history repository should be displayed as interpolated or stepped data.",  typeof(bool)),
			    new DefItemAttribute(7, "OPCHDA_NODE_NAME",   "Machine which is the source for the item.  This is intended to be the broadest category for defining sources.",                  typeof(string)),
			    new DefItemAttribute(8, "OPCHDA_PROCESS_NAME", "Process which is the source for the item.",                              typeof(string)),
			    new DefItemAttribute(9, "OPCHDA_SOURCE_NAME",  "Name of the item on the source.  For an OPC DA server, this is the ItemID.",                               typeof(string)),
			    new DefItemAttribute(11, "OPCHDA_NORMAL_MAXIMUM", "Upper limit for the normal value range for the item.",    typeof(double)),
			    new DefItemAttribute(12, "OPCHDA_NORMAL_MINIMUM", "Lower limit for the normal value range for the item.",    typeof(double)),
			    new DefItemAttribute(13, "OPCHDA_ITEMID",      "Item id. This is used to allow filtering in the CreateBrowse method.",               typeof(string))
		    };

        // OPC Aggregates Table 
        //
        // List of supported aggregates
        //
        // In: AgregateID, Agregate Name, Agregate Description
        //
        public static Dictionary<int, DefAggregate> AggregatesOPCbyID = new Dictionary<int, DefAggregate>();
        /// <summary>
        /// Name lookups use the default comparer, so they are case-sensitive and must match the
        /// table's names exactly.
        /// </summary>
        public static Dictionary<string, DefAggregate> AggregatesOPCbyName = new Dictionary<string, DefAggregate>();
        /// <summary>
        /// The table has 24 entries, one for each id from INTERPOLATIVE to ANNOTATIONS. NOAGGREGATE
        /// is not in it, so looking up id 0 in AggregatesOPCbyID throws KeyNotFoundException.
        /// </summary>
        public static DefAggregate[] AggregatesOPCdef = new DefAggregate[]
	    {
		    new DefAggregate((int)AggregateType.OPCHDA_INTERPOLATIVE, "OPCHDA_INTERPOLATIVE", "Do not retrieve an AggregateType.  This is used for retrieving interpolated values."),
		    new DefAggregate((int)AggregateType.OPCHDA_TOTAL, "OPCHDA_TOTAL", "Retrieve the totalized  value (time integral) of the data over the resample interval."),
		    new DefAggregate((int)AggregateType.OPCHDA_AVERAGE, "OPCHDA_AVERAGE", "Retrieve the average data over the resample interval."),
		    new DefAggregate((int)AggregateType.OPCHDA_TIMEAVERAGE, "OPCHDA_TIMEAVERAGE", "Retrieve the time weighted average data over the resample interval."),
		    new DefAggregate((int)AggregateType.OPCHDA_COUNT, "OPCHDA_COUNT", "Retrieve the number of raw values over the resample interval."),
		    new DefAggregate((int)AggregateType.OPCHDA_STDEV, "OPCHDA_STDEV", "Retrieve the standard deviation over the resample interval."),
		    new DefAggregate((int)AggregateType.OPCHDA_MINIMUMACTUALTIME, "OPCHDA_MINIMUMACTUALTIME", "Retrieve the minimum value in the resample interval and the timestamp of the minimum value."),
		    new DefAggregate((int)AggregateType.OPCHDA_MINIMUM, "OPCHDA_MINIMUM", "Retrieve the minimum value in the resample interval."),
		    new DefAggregate((int)AggregateType.OPCHDA_MAXIMUMACTUALTIME, "OPCHDA_MAXIMUMACTUALTIME", "Retrieve the maximum value in the resample interval and the timestamp of the maximum value."),
		    new DefAggregate((int)AggregateType.OPCHDA_MAXIMUM, "OPCHDA_MAXIMUM", "Retrieve the maximum value in the resample interval."),
		    new DefAggregate((int)AggregateType.OPCHDA_START, "OPCHDA_START", "Retrieve the value at the beginning of the resample interval. The time stamp is the time stamp of the beginning of the interval."),
		    new DefAggregate((int)AggregateType.OPCHDA_END, "OPCHDA_END", "Retrieve the value at the end of the resample interval. The time stamp is the time stamp of the end of the interval."),
		    new DefAggregate((int)AggregateType.OPCHDA_DELTA, "OPCHDA_DELTA", "Retrieve the difference between the first and last value in the resample interval."),
		    new DefAggregate((int)AggregateType.OPCHDA_REGSLOPE, "OPCHDA_REGSLOPE", "Retrieve the slope of the regression line over the resample interval."),
		    new DefAggregate((int)AggregateType.OPCHDA_REGCONST, "OPCHDA_REGCONST", "Retrieve the intercept of the regression line over the resample interval. This is the value of the regression line at the start of the interval."),
		    new DefAggregate((int)AggregateType.OPCHDA_REGDEV, "OPCHDA_REGDEV", "Retrieve the standard deviation of the regression line over the resample interval."),
		    new DefAggregate((int)AggregateType.OPCHDA_VARIANCE, "OPCHDA_VARIANCE", "Retrieve the variance over the sample interval ."),
		    new DefAggregate((int)AggregateType.OPCHDA_RANGE, "OPCHDA_RANGE", "Retrieve the difference between the minimum and maximum value over the sample interval."),
		    new DefAggregate((int)AggregateType.OPCHDA_DURATIONGOOD, "OPCHDA_DURATIONGOOD", "Retrieve the duration (in seconds) of time in the interval during which the data is good."),
		    new DefAggregate((int)AggregateType.OPCHDA_DURATIONBAD, "OPCHDA_DURATIONBAD", "Retrieve the duration (in seconds) of time in the interval during which the data is bad."),
		    new DefAggregate((int)AggregateType.OPCHDA_PERCENTGOOD, "OPCHDA_PERCENTGOOD", "Retrieve the percent of data (1 equals 100 percent) in the interval which has good quality."),
		    new DefAggregate((int)AggregateType.OPCHDA_PERCENTBAD, "OPCHDA_PERCENTBAD", "Retrieve the percent of data (1 equals 100 percent) in the interval which has bad quality."),
		    new DefAggregate((int)AggregateType.OPCHDA_WORSTQUALITY, "OPCHDA_WORSTQUALITY", "Retrieve the worst quality of data in the interval."),
		    new DefAggregate((int)AggregateType.OPCHDA_ANNOTATIONS, "OPCHDA_ANNOTATIONS", "Retrieve the number of annotations in the interval.")
	    };
        #endregion

        /// <summary>
        /// Static field initializers run before this body, so AggregatesOPCdef is already filled.
        /// Dictionary.Add throws on a repeated id or name; that error surfaces as a
        /// TypeInitializationException and leaves the class unusable. Entries in the two tables
        /// must therefore stay unique.
        /// </summary>
        static Definitions()
        {
            foreach (DefAggregate def in AggregatesOPCdef)
            {
                AggregatesOPCbyID.Add(def.Id, def);
                AggregatesOPCbyName.Add(def.Name, def);
            }
        }
    }
}
