/*
 * Keeps the plugin's server status and its published aggregate and attribute lists as static state
 * shared by all instances. Constructing DBAPlugin fills the aggregate list with AVERAGE and COUNT,
 * the two aggregates ProcessDatapoint computes. It also copies every item attribute definition
 * into a map keyed by id.
 */
using System.Collections.Generic;

namespace HDAPluginDBA
{
    #region Helper definitions
    /// <summary>
    /// DataModifiedDBA stores the edit type as a raw integer from the file, so values outside 1–4
    /// are not rejected.
    /// </summary>
    public enum HDAEditType
    {
        OPCHDA_INSERT = 1,
        OPCHDA_REPLACE = 2,
        OPCHDA_INSERTREPLACE = 3,
        OPCHDA_DELETE = 4
    }

    public enum HDAServerStatus
    {
        Up = 1,
        Down,
        Indeterminate
    }
    #endregion

    public class DBAPlugin
    {
        public static HDAServerStatus ServerStatus = HDAServerStatus.Up;
        public static string ServerStatusString = "running";

        public static List<DefAggregate> Aggregates = new List<DefAggregate>();
        public static Dictionary<int, DefItemAttribute> ItemAttributes = new Dictionary<int, DefItemAttribute>();

        /// <summary>
        /// The lists are static and filled by the first construction; a later instance keeps them
        /// as they are.
        /// </summary>
        public DBAPlugin()
        {
            // Without this guard each new instance would add AVERAGE and COUNT again.
            if (Aggregates.Count == 0)
            {
                Aggregates.Add(Definitions.AggregatesOPCbyID[(int)AggregateType.OPCHDA_AVERAGE]);
                Aggregates.Add(Definitions.AggregatesOPCbyID[(int)AggregateType.OPCHDA_COUNT]);
            }

            foreach (var def in Definitions.ItemAttributesOPCdef)
            {
                // Assigning through the indexer instead of Add means a repeated construction
                // overwrites the same ids rather than throwing.
                ItemAttributes[def.Id] = def;
            }
        }
    }
}
