using System;
using System.Runtime.InteropServices;
using IxrivioLogManager;
using QuaveTo;

public partial class AppWrapper
{
    /// <summary>Logs the host's text as an information line.</summary>
    public static unsafe int hlpLogEvent(int type, char* txt)
    {
        LogWriter.LogInfo("Server event " + type + ": " + new string(txt));
        return 0;
    }

    /// <summary>
    /// Hands the client's values to the plug-in and returns its per-item results in memory from
    /// OpcAlloc, which the native caller frees.
    /// </summary>
    public static unsafe int hlpWriteItems(int numItems, uint* appHandles, tagOPCITEMVQT* values, int** errors)
    {
        DeviceItemValue[] items = new DeviceItemValue[numItems];
        for (int i = 0; i < numItems; i++)
        {
            items[i] = new DeviceItemValue
            {
                Handle = (int)appHandles[i],
                Value = Marshal.GetObjectForNativeVariant((IntPtr)(&values[i].vDataValue)),
                QualitySpecified = values[i].bQualitySpecified != 0,
                Quality = (short)values[i].wQuality,
                TimestampSpecified = values[i].bTimeStampSpecified != 0,
                Timestamp = DateTime.FromFileTimeUtc(values[i].ftTimeStamp)
            };
        }

        int[] results;
        int rc = m_drv.WriteItems(items, out results);

        int* e = (int*)Module1.OpcAlloc((uint)(numItems * sizeof(int)));
        for (int i = 0; i < numItems; i++)
            e[i] = results[i];
        *errors = e;
        return rc;
    }
}

internal partial class EventCallback
{
    /// <summary>Hands the subscription's events to the native subscription's sink.</summary>
    public unsafe void mOnEvent(AEEvent[] events, bool refresh, bool lastRefresh)
    {
        COpcEventSubscription.OnEvent(m_ownerSubscription, events, refresh, lastRefresh);
    }
}
