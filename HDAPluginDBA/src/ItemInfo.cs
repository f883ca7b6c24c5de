/*
 * Per-item record kept in HandleList: item name, client handle, FileName, a Tag, and a Mutex that
 * callers can hold through Lock and Unlock.
 */
using System.Threading;

namespace HDAPluginDBA
{
	/// <summary>
	/// Summary description for ItemInfo.
	/// </summary>
	public class ItemInfo 
	{
        public string Name;
		public int ClientHandle;
        public string FileName;
		public object Tag;

		#region public methods
		private Mutex mtx = new Mutex();

		public void Lock()
		{
			mtx.WaitOne();
		}

		public void Unlock()
		{
			mtx.ReleaseMutex();
		}
		#endregion
	}
}
