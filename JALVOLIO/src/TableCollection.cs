/*
 * Keeps tables in the order they were added and looks them up by strategy by scanning each table's
 * header strategy byte. Strategy lookups are linear; the strategy indexer and Find stop at the
 * first match, while FindAll collects every match.
 */
using System.Collections;
using System.Collections.Generic;

namespace JALVOLIO
{
    public class TableCollection : IEnumerable<TableBase>
    {
        private List<TableBase> items;

        internal TableCollection()
        {
            items = new List<TableBase>();
        }

        /// <summary>
        /// With duplicate strategies this returns the earliest added table. Later ones are
        /// reachable only through FindAll or the int indexer.
        /// </summary>
        public TableBase this[StrategyType tableStrategy]
        {
            get
            {
                for (int i = 0; i < items.Count; i++)
                {
                    if (items[i].Header.TableStrategyByte == (byte)tableStrategy)
                    {
                        return items[i];
                    }
                }
                //  not found
                return null;
            }
        }

        /// <summary>
        /// Reports false both when the indexer returns null and when it throws, leaving table null
        /// in either case.
        /// </summary>
        public bool TryGetTable(StrategyType strategy, out TableBase table)
        {
            try
            {
                table = this[strategy];
                return table != null;
            }
            catch
            {
                table = null;
                return false;
            }
        }

        /// <summary>
        /// Positions follow Add order; an out-of-range index throws from the underlying list.
        /// </summary>
        public TableBase this[int index]
        {
            get
            {
                return items[index];
            }
        }

        public void Add(TableBase table)
        {
            // Null tables are dropped silently, so lookups never dereference a null entry.
            if (table == null)
            {
                return;
            }
            items.Add(table);
        }

        /// <summary>
        /// Returns the position of the first match, or -1 when none match.
        /// </summary>
        public int Find(StrategyType tableStrategy)
        {
            for (int i = 0; i < items.Count; i++)
            {
                if (items[i].Header.TableStrategyByte == tableStrategy.Strategy)
                {
                    return i;
                }
            }

            return -1;
        }

        public List<TableBase> FindAll(StrategyType tableStrategy)
        {
            // A new list is built on each call; it is empty when nothing matches.
            var table = new List<TableBase>();
            for (int i = 0; i < items.Count; i++)
            {
                if (items[i].Header.TableStrategyByte == (byte)tableStrategy)
                {
                    table.Add(items[i]);
                }
            }
            return table;
        }

        public int Count
        {
            get { return items.Count; }
        }

        public IEnumerator<TableBase> GetEnumerator()
        {
            return items.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
