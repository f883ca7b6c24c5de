/*
 * Builds a browsable tree of sites, channels and lines, loading it lazily from the IIxrivio
 * connection, and keeps item handles on a HandleList passed in by the caller. CreateBrowser builds
 * the shared root once, resets this instance's position to it and records the filter settings.
 * ChangeBrowsePosition then moves that position, and GetEnum loads and lists the children found
 * there. GetBranchPosition and GetItemID turn the position and relative names into dot-separated
 * item IDs. The tree is held in a static field, so every Browser instance sees the same nodes and
 * every child any instance has loaded, while each instance keeps its own current branch.
 */
using System;
using System.Collections;

using Tellano.IxrivioOPC.IxrivioConnection;
using Tellano.IxrivioOPC.IxrivioConnection.Interfaces;
using IxrivioLogManager;

namespace HDAPluginDBA
{
    /// <summary> Summary for Browser.
    /// </summary>
    public class Browser
    {
        /// <summary>
        /// Values are numbered from 1, so BROWSE_UP is 1, BROWSE_DOWN is 2 and BROWSE_DIRECT is 3;
        /// the other two enums follow the same scheme.
        /// </summary>
        public enum BrowseDirection { OPCHDA_BROWSE_UP = 1, OPCHDA_BROWSE_DOWN, OPCHDA_BROWSE_DIRECT } ;
        public enum BrowseType { OPCHDA_BRANCH = 1, OPCHDA_LEAF, OPCHDA_FLAT, OPCHDA_ITEMS } ;
        public enum OperatorCodes { OPCHDA_EQUAL = 1, OPCHDA_LESS, OPCHDA_LESSEQUAL, OPCHDA_GREATER, OPCHDA_GREATEREQUAL, OPCHDA_NOTEQUAL } ;

        /// <summary>
        /// Splits and joins the parts of browse paths and item IDs, as in "Sites.S1.C1".
        /// </summary>
        private const char Separator = '.';
        /// <summary>
        /// Shared by all Browser instances and built only once, when the first CreateBrowser call
        /// finds it null; nodes that PopulateCurrentBranch loads under it stay there for later
        /// calls.
        /// </summary>
        private static Node root = null;
        /// <summary>
        /// This instance's browse position; GetEnum, GetItemID and GetBranchPosition dereference
        /// it, so they need CreateBrowser to have set it first.
        /// </summary>
        private Node currentBranch = null;
        /// <summary>
        /// The attrID, branchOperators and filter arrays from CreateBrowser are kept index-aligned,
        /// so entry i of each belongs to the same filter.
        /// </summary>
        private int[] attributeIDs = null;
        private OperatorCodes[] operatorCodes  = null;
        private object[] filters = null;
        /// <summary>
        /// One connection object, shared by all instances and created by the static field
        /// initializer; PopulateCurrentBranch asks it for sites, channels and lines.
        /// </summary>
        private static IIxrivio ixrivio = IxrivioFactory.Create();
        #region interface implementations
        /// <summary> Method IOPCBrowseServerAddressSpace.CreateBrowser </summary>
        /// <param name="attrID">Numbers representing the attributes by which client wishes to filter</param>
        /// <param name="branchOperators">The operators to be applied to the filters</param>
        /// <param name="filter">Array of filter values </param>
        /// <param name="errors">Error code for invalid filters </param>
        /// <returns> The return code </returns>
        public int CreateBrowser(int[] attrID, OperatorCodes[] branchOperators, object[] filter, out int[] errors)
        {
            try
            {
                errors = null;
                int rtc = HRESULTS.Ok;
                // The first call in the process builds the tree skeleton, and later calls from any
                // instance reuse it.
                if (root == null)
                {
                    rtc = CreateRootNode();   
                }
                if (rtc == HRESULTS.Ok)
                {
                    // CreateRootNode always returns Ok, so every call resets this instance's
                    // position to the root, even if it had browsed elsewhere.
                    currentBranch = root;
                }
                // filter[ii] is read for each attribute ID, so attrID and filter need the same
                // length.
                for (int ii = 0; ii < attrID.Length; ii++)
                {
                    DefItemAttribute def;
                    if (!DBAPlugin.ItemAttributes.TryGetValue(attrID[ii], out def))
                    {
                        // The errors array is created only on the first rejected filter, so it
                        // stays null when all filters pass; entries for accepted filters keep 0,
                        // which is Ok.
                        if (errors == null)
                        {
                            errors = new int[attrID.Length];
                        }
                        errors[ii] = HRESULTS.OpcUnknownAttribute;
                        // Returns the False code (not a failure code) when some filters are
                        // rejected; valid filters are still kept.
                        rtc = HRESULTS.False;
                    }
                    else if (filter[ii] != null && filter[ii].GetType() != def.DataType)
                    {
                        // Reached when the attribute is known but the filter value's runtime type
                        // is not exactly its DataType, for example an Int32 value for a Double
                        // attribute; a null filter value passes this check.
                        if (errors == null)
                        {
                            errors = new int[attrID.Length];
                        }
                        errors[ii] = HRESULTS.OpcInvalidDataType;
                        rtc = HRESULTS.False;
                        // The mistyped value is cleared in the caller's own array, so the stored
                        // filters keep its slot but hold no value for it.
                        filter[ii] = null;
                    }
                }
                // The arrays are stored by reference, not copied, so later changes the caller
                // makes to them show through.
                attributeIDs = attrID;
                operatorCodes = branchOperators;
                filters = filter;
                LogWriter.LogDebug("Browser.CreateBrowser: attrID=" + (attrID == null ? "null" : attrID.Length.ToString()) + " bOperator=" + (branchOperators == null ? "null" : branchOperators.Length.ToString()) + " filter=" + (filter == null ? "null" : filter.Length.ToString() + (filter.Length == 0 ? string.Empty : " filter1:" + Convert.ToString(filter[0]))) + " errors=" + (errors == null ? "null" : errors.Length.ToString()) + " = "+ rtc);

                // Writes the whole shared tree, with every site, channel and line loaded so far,
                // to the debug log.
                string nodes = "Nodes:";
                nodes = WriteNode(root, nodes, 1);
                LogWriter.LogDebug(nodes);
                return rtc;
            }
            catch (Exception exc)
            {
                LogWriter.LogException("Browser.CreateBrowser failed:" + exc.Message, exc);
                throw;
            }
        }
        
        /// <summary> Method IOPCBrowseServerAddressSpace.GetEnum </summary>
        /// <param name="brwType">Type of enum. OPCNAMESPACETYPE in OPCDA </param>
        /// <param name="count">Number of elements in the array </param>
        /// <param name="nodes">The name of the nodes </param>
        /// <returns> The return code </returns>
        public int GetEnum(BrowseType brwType, out int count, out string[] nodes)
        {
            try
            {
                // Loads the children of the current branch on its first visit, so the listing
                // below sees them.
                PopulateCurrentBranch();
                nodes = null;
                count = 0;
                int rtc = 0;
                switch (brwType)
                {
                    case BrowseType.OPCHDA_BRANCH:
                        // Returns child branch names only, without a path prefix.
                        count = currentBranch.Branches.Count;
                        nodes = new string[count];
                        for (int ii = 0; ii < count; ii++)
                        {
                            Node branch = (Node)currentBranch.Branches[ii];
                            nodes[ii] = branch.Name;
                        }
                        break;
                    case BrowseType.OPCHDA_LEAF:
                    // Leaf and item browsing both return the plain line names stored at this
                    // branch; PopulateCurrentBranch loads items only for channel nodes.
                    case BrowseType.OPCHDA_ITEMS:
                        nodes = (string[])currentBranch.Items.ToArray(typeof(string));
                        count = nodes.Length;
                        break;
                    case BrowseType.OPCHDA_FLAT:
                        // Flat browsing walks the loaded subtree and prefixes each item with its
                        // path relative to here: at site S1, with channel C1 holding L1 and L2, it
                        // yields "C1.L1" and "C1.L2". Channels not yet visited have no items
                        // loaded, so they add nothing.
                        nodes = GetSubBranchItems(currentBranch, string.Empty);
                        count = nodes.Length;
                        break;
                    default:
                        LogWriter.LogWarning("Browser.GetEnum - fail");
                        rtc = HRESULTS.Fail;
                        break;
                }

                // An empty but valid listing returns False rather than Ok, while the default case
                // keeps Fail.
                if (rtc == HRESULTS.Ok && count == 0)
                {
                    rtc = HRESULTS.False;
                }

                string nodesValues = string.Empty;
                if (nodes != null)
                {
                    foreach (string s in nodes)
                    {
                        nodesValues += (nodesValues.Length == 0 ? " Nodes" : ",") + s;
                    }
                }

                LogWriter.LogDebug("Browser.GetEnum BrowseType:" + brwType.ToString() + " count:" + count.ToString() + nodesValues + " returns " + rtc);
                
                return rtc;   
            }
            catch (Exception exc)
            {
                LogWriter.LogException("Browser.GetEnum failed:" + exc.Message, exc);
                throw;
            }
        }

        /// <summary> Method IOPCBrowseServerAddressSpace.ChangeBrowsePosition </summary>
        /// <param name="browseDirection">OPC_BROWSE_UP, OPC_BROWSE_DOWN, OPC_BROWSE_TO </param>
        /// <param name="branchPos">Item ID of the specified element to move to </param>
        /// <returns> The return code </returns>
        public int ChangeBrowsePosition(BrowseDirection browseDirection, string branchPos)
        {
            try
            {
                switch (browseDirection)
                {
                    case BrowseDirection.OPCHDA_BROWSE_DIRECT:
                        // A null or empty path jumps back to the root.
                        if (branchPos == null || branchPos == string.Empty)
                        {
                            currentBranch = root;
                        }
                        else
                        {
                            // The path is absolute from the root, so "Sites.S1.C1" walks root,
                            // Sites, S1 and C1 in turn; this step loads nothing, so each part must
                            // already be a loaded child.
                            string[] names = branchPos.Split(Separator);
                            Node branch = root;
                            for (int ii = 0; ii < names.Length; ii++)
                            {
                                Node node = branch.Find(names[ii]);
                                if (node == null)
                                {
                                    LogWriter.LogWarning("Browser.ChangeBrowsePosition - direct browse failed");
                                    // Returning here leaves currentBranch as it was.
                                    return HRESULTS.Fail;
                                }
                                else
                                {
                                    branch = node;
                                }
                            }
                            currentBranch = branch;
                        }
                        break;
                    
                    case BrowseDirection.OPCHDA_BROWSE_DOWN:
                         // Moves one level down into a direct child found by exact name; the name
                         // is not split, so "S1.C1" fails unless a child carries that whole name.
                         Node subbranch = currentBranch.Find(branchPos);
                        if (subbranch == null)
                        {
                            LogWriter.LogWarning("Browser.ChangeBrowsePosition - browse down failed");
                            return HRESULTS.Fail;
                        }
                        else
                        {
                            currentBranch = subbranch;
                        }
                        break;
                    
                    case BrowseDirection.OPCHDA_BROWSE_UP:
                        // Going up from the root does nothing and still returns Ok.
                        if (currentBranch != root)
                        {
                            currentBranch = currentBranch.Parent;
                        }
                        break;
                }

                // Every path that reaches this point reports Ok, including a direction value
                // outside the enum.
                int rtc = HRESULTS.Ok;
                LogWriter.LogDebug("Browser.ChangeBrowsePosition BranchPosition:" + branchPos + " Browse direction: " + browseDirection.ToString() + " returns:" + rtc);   
                return rtc;
            }
            catch (Exception exc)
            {
                LogWriter.LogException("Browser.ChangeBrowsePosition failed:" + exc.Message, exc);
                throw;
            }
        }

        /// <summary> Method IOPCBrowseServerAddressSpace.GetItemID </summary>
        /// <param name="node">Name of the browse element </param>
        /// <param name="itemID">Fully qualified item ID of the element </param>
        /// <returns> The return code </returns>
        public int GetItemID(string node, out string itemID)
        {
            try
            {
                itemID = null;
                int rtc = HRESULTS.Ok;
                // An empty name maps to an empty item ID, with Ok.
                if (node.Equals(string.Empty))
                {
                    itemID = string.Empty;
                    return rtc;
                }

                char[] separator = { Separator };
                string[] subnodes = node.Split(separator);
                // Names are resolved relative to the current branch and only against nodes already
                // loaded; nothing is fetched here.
                Node subbranch = currentBranch;
                string branchPosition;
                // The ID starts with the current absolute position, which is empty at the root.
                GetBranchPosition(out branchPosition);

                // Every part except the last must be a branch, and each branch found extends the
                // position. For example, at Sites.S1 the name "C1.L1" walks C1, and the position
                // becomes "Sites.S1.C1".
                for (int ii = 0; ii < subnodes.Length - 1; ii++)
                {
                    subbranch = GetSubBranch(subbranch, subnodes[ii]);
                    if (subbranch == null)
                    {
                        LogWriter.LogWarning("Browser.GetItemID - GetSubBranch did not return a branch");
                        return HRESULTS.Fail;
                    }
                    if (branchPosition == string.Empty)
                    {
                        branchPosition = subbranch.Name;
                    }
                    else
                    {
                        branchPosition += Separator + subbranch.Name;
                    }
                }

                // The last part may name either an item (a line) or a child branch of the branch
                // reached.
                string[] items = (string[])subbranch.Items.ToArray(typeof(string));
                bool found = false;
                foreach (string item in items)
                {
                    if (item.Equals(subnodes[subnodes.Length - 1]))
                    {
                        found = true;
                        break;
                    }
                }

                if (!found)
                {
                    foreach (Node item in subbranch.Branches)
                    {
                        if (item.Name.Equals(subnodes[subnodes.Length - 1]))
                        {
                            found = true;
                            break;
                        }
                    }

                    if (!found)
                    {
                        LogWriter.LogWarning("Browser.GetItemID - node not found in branch.Branches");
                        // On this failure itemID stays null.
                        rtc = HRESULTS.Fail;
                    }
                }
                
                // Continuing the example, finding L1 gives "Sites.S1.C1.L1"; at the root, a
                // single-part name comes back unchanged.
                if (found)
                {
                    if (branchPosition == string.Empty)
                    {
                        itemID = subnodes[subnodes.Length - 1];
                    }
                    else
                    {
                        itemID = branchPosition + Separator + subnodes[subnodes.Length - 1];
                    }
                }
                
                LogWriter.LogDebug("Browser.GetItemID Node:" + node + " ItemID:" + itemID + " returns " + rtc);   
                return rtc;
            }
            catch (Exception exc)
            {
                LogWriter.LogException("Browser.GetItemID failed:" + exc.Message, exc);
                throw;
            }
        }

        /// <summary> Method IOPCBrowseServerAddressSpace.GetBranchPosition </summary>
        /// <param name="branchPosition">The current position </param>
        /// <returns> The return code </returns>
        public int GetBranchPosition(out string branchPosition)
        {
            try
            {
                // Builds the absolute path by putting parent names in front: channel C1 under site
                // S1 gives "Sites.S1.C1".
                branchPosition = currentBranch.Name;
                // The root's name is empty, so the walk stops before it and no leading separator
                // appears; at the root itself the result is empty.
                for (Node parent = currentBranch.Parent; parent != null && parent.Name != string.Empty; parent = parent.Parent)
                {
                    branchPosition = parent.Name + '.' + branchPosition;
                }

                int rtc = HRESULTS.Ok;
                LogWriter.LogDebug("Browser.GetBranchPosition BranchPosition:" + branchPosition + " returns " + rtc);   
                return rtc;     
            }
            catch (Exception exc)
            {
                LogWriter.LogException("Browser.GetBranchPosition failed:" + exc.Message, exc);
                throw;
            }
        }

        /// <summary> Method IOPCBrowseServerAddressSpace.GetItemHandles </summary>
        /// <param name="itemID">Array containing item names to be checked </param>
        /// <param name="clientHnd">Handle assigned by the client </param>
        /// <param name="serverHnd">Server assigned item handle </param>
        /// <param name="errors">Validation error code </param>
        /// <returns> The return code </returns>
        public int GetItemHandles(HandleList itemHandles, string[] itemID, int[] clientHnd, out int[] serverHnd, out int[] errors)
        {
            try
            {
                int rtc = HRESULTS.Ok;
                // Each server handle is the ArrayList index at which the new entry was added, so
                // the same item ID requested twice gets two separate handles.
                serverHnd = new int[itemID.Length];
                errors = null;

                for (int ii = 0; ii < itemID.Length; ii++)
                {
                    ItemInfo def = new ItemInfo();
                    def.Name = itemID[ii];
                    def.ClientHandle = clientHnd[ii];
                    // FileName starts out as the item ID, and ReleaseItemHandles clears it.
                    def.FileName = itemID[ii];
                    serverHnd[ii] = itemHandles.Add(def);
                }

                // From here on the method only builds one debug line that lists the whole handle
                // list and the input and output arrays.
                string logMessage = "Browser.GetItemHandles HandleList:";
                bool firstItem = true;
                foreach (object o in itemHandles)
                {
                    ItemInfo def = (ItemInfo)o;
                    logMessage += (firstItem ? string.Empty : ";") + def.Name + "," + def.Tag + "," + def.ClientHandle.ToString();
                    firstItem = false;
                }

                logMessage += " ItemId:";
                firstItem = true;
                foreach (string item in itemID)
                {
                    logMessage += (firstItem ? string.Empty : ";") + item;
                    firstItem = false;
                }

                logMessage += " ClientHandles:";
                firstItem = true;
                foreach (int hand in clientHnd)
                {
                    logMessage += (firstItem ? string.Empty : ";") + hand.ToString();
                    firstItem = false;
                }

                logMessage += " ServerHandles:";
                firstItem = true;
                foreach (int hand in serverHnd)
                {
                    logMessage += (firstItem ? string.Empty : ";") + hand.ToString();
                    firstItem = false;
                }
                
                logMessage += " Errors:";
                firstItem = true;
                if (errors != null)
                {
                    foreach (int hand in errors)
                    {
                        logMessage += (firstItem ? string.Empty : ";") + hand.ToString();
                        firstItem = false;
                    }
                }
                
                logMessage += " returns " + rtc.ToString();                
                LogWriter.LogDebug(logMessage);   
                return rtc;     
            }
            catch (Exception exc)
            {
                LogWriter.LogException("Browser.GetItemHandles failed:" + exc.Message, exc);
                throw;
            }
        }

        /// <summary> Method IOPCBrowseServerAddressSpace.ReleaseItemHandles </summary>
        /// <param name="serverHnd">Item handles to free up </param>
        /// <param name="errors">Release error code for each item </param>
        /// <returns> The return code </returns>
        public int ReleaseItemHandles(HandleList itemHandles, int[] serverHnd, out int[] errors)
        {
            try
            {
                int rtc = HRESULTS.Ok;
                errors = null;

                for (int ii = 0; ii < serverHnd.Length; ii++)
                {
                    // A handle at or above the list count is rejected with InvalidArgument,
                    // recorded in the errors array, which is created lazily.
                    if (serverHnd[ii] >= itemHandles.Count)
                    {
                        if (errors == null)
                        {
                            errors = new int[serverHnd.Length];
                        }
                        errors[ii] = HRESULTS.InvalidArgument;
                        // Some bad handles give False with per-item errors; the valid ones in
                        // the same call are still released.
                        rtc = HRESULTS.False;
                        continue;
                    }
                    else
                    {
                        // Releasing only clears the entry's FileName; the entry stays in the list,
                        // so the indices that serve as other items' server handles do not shift.
                        ItemInfo def = (ItemInfo)itemHandles[serverHnd[ii]];
                        if (def.FileName != null)
                        {
                            def.FileName = null;
                        }
                    }
                }

                string logMessage = "Browser.ReleaseItemHandles HandleList:";
                bool firstItem = true;
                foreach (object o in itemHandles)
                {
                    ItemInfo def = (ItemInfo)o;
                    logMessage += (firstItem ? string.Empty : ";") + def.Name + "," + def.Tag + "," + def.ClientHandle.ToString();
                    firstItem = false;
                }

                logMessage += " ServerHandles:";
                firstItem = true;
                foreach (int hand in serverHnd)
                {
                    logMessage += (firstItem ? string.Empty : ";") + hand.ToString();
                    firstItem = false;
                }
                
                logMessage += " Errors:";
                firstItem = true;
                if (errors != null)
                {
                    foreach (int hand in errors)
                    {
                        logMessage += (firstItem ? string.Empty : ";") + hand.ToString();
                        firstItem = false;
                    }
                }
                
                logMessage += " returns " + rtc.ToString();                
                LogWriter.LogDebug(logMessage);   
                return rtc;
            }
            catch (Exception exc)
            {
                LogWriter.LogException("Browser.ReleaseItemHandles failed:" + exc.Message, exc);
                throw;
            }   
        }
        
        /// <summary> Method IOPCBrowseServerAddressSpace.ValidateItemIDs </summary>
        /// <param name="itemHandles">Item handles to check valid </param>
        /// <param name="itemID">Array of item ID's to check </param>
        /// <param name="errors">OPC error code for each item </param>
        /// <returns> The return code </returns>
        public int ValidateItemIDs(HandleList itemHandles, string[] itemID, out int[] errors)
        {
            try
            {
                int rtc = HRESULTS.Ok;
                errors = null;
                
                string logMessage = "Browser.ValidateItemIDs HandleList:";
                bool firstItem = true;
                foreach (object o in itemHandles)
                {
                    ItemInfo def = (ItemInfo)o;
                    logMessage += (firstItem ? string.Empty : ";") + def.Name + "," + def.Tag + "," + def.ClientHandle.ToString();
                    firstItem = false;
                }

                logMessage += " ItemHandles:";
                firstItem = true;
                foreach (object o in itemHandles)
                {
                    logMessage += (firstItem ? string.Empty : ";") + o.ToString();
                    firstItem = false;
                }

                logMessage += " ItemId:";
                firstItem = true;
                foreach (string item in itemID)
                {
                    logMessage += (firstItem ? string.Empty : ";") + item;
                    firstItem = false;
                }

                logMessage += " Errors:";
                firstItem = true;
                if (errors != null)
                {
                    foreach (int hand in errors)
                    {
                        logMessage += (firstItem ? string.Empty : ";") + hand.ToString();
                        firstItem = false;
                    }
                }
                
                logMessage += " returns " + rtc.ToString();                
                LogWriter.LogDebug(logMessage);   
                return rtc;
            }
            catch (Exception exc)
            {
                LogWriter.LogException("Browser.ValidateItemIDs failed:" + exc.Message, exc);
                throw;
            }   
        }        
        #endregion

        #region private methods
        /// <summary>
        /// Builds the fixed skeleton: an unnamed root tagged IXRIVIO with a single child, Sites.
        /// PopulateCurrentBranch treats root.Branches[0] as that Sites node, so Sites must stay the
        /// first child.
        /// </summary>
        private int CreateRootNode()
        {
            root = new Node(string.Empty);
            root.Tag = "IXRIVIO";

            Node sitesNode = new Node("Sites");
            sitesNode.Tag = "Sites";
            root.Branches.Add(sitesNode);
            // Parent has to be set along with adding the node to Branches, because browsing up and
            // GetBranchPosition follow Parent.
            sitesNode.Parent = root;

            return HRESULTS.Ok;
        }

        /// <summary>
        /// Appends one indented line per node, three spaces for each depth level, followed by its
        /// items, then recurses into the child branches; the growing text is passed down and
        /// returned.
        /// </summary>
        private string WriteNode(Node node, string nodes, int level)
        {
            nodes += "\r\n        ";
            for (int ii = 0; ii < level; ii++)
            {
                nodes += "   ";
            }
            nodes += "Name:" + node.Name + " Tag:" + node.Tag;
            if (node.Items != null)
            {
                nodes += "Items:";
                foreach (object item in node.Items)
                {
                    nodes += (string)item + ";";
                }
            }
            if (node.Branches != null)
            {
                foreach (object branch in node.Branches)
                {
                    nodes = WriteNode((Node)branch, nodes, level+1);
                }
            }
            return nodes;
        }
        
        /// <summary>
        /// Fills the current branch from the connection on its first visit, choosing what to ask
        /// for by its distance from Sites: Sites itself gets sites, a site gets channels, and a
        /// channel gets lines as items. The empty-collection checks make each node load once, and
        /// since the tree is shared and built only once, later calls reuse those first results. A
        /// query that returns nothing leaves the collection empty, so it is asked again on the next
        /// visit.
        /// </summary>
        private void PopulateCurrentBranch()
        {
            // The root is skipped because its only child, Sites, is created up front.
            if (currentBranch != root)
            {
                //Enumerating the sites branch - Asking for the site list
                if (currentBranch == root.Branches[0] && currentBranch.Branches.Count == 0)
                {
                    foreach (string site in ixrivio.GetSiteList())
                    {
                        Node newSite = new Node(site);
                        newSite.Tag = site;
                        currentBranch.Branches.Add(newSite);
                        newSite.Parent = currentBranch;
                    }
                } //Enumerating a site - Asking for its channel list
                else if (currentBranch.Parent != null && currentBranch.Parent == root.Branches[0] && currentBranch.Branches.Count == 0)
                {
                    foreach (string channel in ixrivio.GetChannels(currentBranch.Name))
                    {
                        Node newChannel = new Node(channel);
                        newChannel.Tag = channel;
                        currentBranch.Branches.Add(newChannel);
                        newChannel.Parent = currentBranch;
                    }
                }//Enumerating a channel - Asking for the lines of that channel
                else if (currentBranch.Parent != null && currentBranch.Parent.Parent != null && currentBranch.Parent.Parent == root.Branches[0] && currentBranch.Items.Count == 0)
                {
                    foreach (string item in ixrivio.GetChannelLines(currentBranch.Parent.Name, currentBranch.Name))
                    {
                        currentBranch.Items.Add(item);
                    }
                }
            }
        }


        /// <summary>
        /// Collects the items of this branch and of every loaded branch below it, each prefixed
        /// with basePath plus the names of the branches passed on the way, joined by the separator.
        /// </summary>
        private string[] GetSubBranchItems(Node branch, string basePath)
        {
            ArrayList items = new ArrayList();

            for (int ii = 0; ii < branch.Items.Count; ii++)
            {
                items.Add(basePath + (string)branch.Items[ii]);
            }

            foreach (Node node in branch.Branches)
            {
                items.AddRange(GetSubBranchItems(node, basePath + node.Name + Separator));
            }
            return (string[])items.ToArray(typeof(string));
        }

        /// <summary>
        /// Finds a direct child branch by exact, case-sensitive name, or returns null; it behaves
        /// like Node.Find.
        /// </summary>
        private Node GetSubBranch(Node branch, string name)
        {
            foreach (Node item in branch.Branches)
            {
                if (item.Name.Equals(name))
                {
                    return item;
                }
            }
            return null;
        }
        #endregion
    }
}
