using System.Collections.Generic;

namespace Tellano.Utils
{
    /// <summary>
    /// Enumerates a fixed number of items, each asked for by index through OnGetItem.
    /// </summary>
    public class GenericEnumerator<T>
    {
        public delegate T GetItem(int index);

        public event GetItem OnGetItem;

        readonly int count;

        public GenericEnumerator(int count)
        {
            this.count = count;
        }

        public IEnumerator<T> GetEnumerator()
        {
            for (int i = 0; i < count; i++)
                yield return OnGetItem(i);
        }
    }
}
