/*
 * An ArrayList of ItemInfo whose index serves as the server handle, with a Mutex guarding Add and
 * Find.
 */
using System.Collections;
using System.Threading;

namespace HDAPluginDBA
{
	/// <summary>
	/// Summary description for ItemList.
	/// </summary>
	public class HandleList : ArrayList
	{
		private Mutex mtx = new Mutex();

		/// <summary>
		/// Mutex ownership is per thread, so Unlock must run on the thread that called Lock.
		/// </summary>
		public void Lock()
		{
			mtx.WaitOne();
		}

		public void Unlock()
		{
			mtx.ReleaseMutex();
		}

		public int Add (ItemInfo def)
		{
			Lock();
			int retVal = base.Add(def);
			Unlock();
			return retVal;
		}

        /// <summary>
        /// Returns the index of the first entry whose name and client handle both match, or -1.
        /// </summary>
        public int Find(string id, int hnd)
        {
            int retVal = -1;
            Lock();
            for (int ii = 0; ii < Count; ii++)
            {
                ItemInfo item = (ItemInfo)base[ii];
                if (item.Name == id && item.ClientHandle == hnd)
                {
                    retVal = ii;
                    break;
                }
            }
            Unlock();
            return retVal;
        }
	}
}
