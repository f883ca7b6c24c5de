using System;
using System.Linq;
using QuaveTo;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The DA plug-in as its host starts it: mciInit, the callbacks, CreateServerItems; each test
    /// runs in its own application domain with its own settings.
    /// </summary>
    public class DaTests
    {
        static void Start()
        {
            AppWrapper.mciInit();
            AppWrapper.mciCreateDelegates();
            AppWrapper.createDlg2(new AppCallback());
            AppWrapper.m_drv.CreateServerItems(string.Empty);
        }

        static object Cached(string name)
        {
            lock (AppCallback.Items)
                return AppCallback.Items.Values.Single(i => i.Name == name).Value;
        }

        [Fact]
        public void StartPublishesTheItemsOfEachFamily()
        {
            TestFiles.RunWithSettings(PrintItems, DaSample.Settings(DaSample.Create()));
        }

        static void PrintItems()
        {
            Start();
            try
            {
                lock (AppCallback.Items)
                    foreach (var i in AppCallback.Items.Values.OrderBy(i => i.Handle))
                        Console.WriteLine(i.Handle + " " + i.Name + " = " + i.Value);
            }
            finally
            {
                AppWrapper.mciShutdownSignal();
            }
        }
    }
}
