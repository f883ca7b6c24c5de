// Stand-in for the OPC server toolkit's configuration item types (a third-party Windows product
// that is not available here): the fields the plug-in sets and reads, compiled into QuaveToNet4
// as the toolkit's own source files would be.
using System;
using System.Xml;

namespace ConfigBuilder
{
    public enum OPCQuality : short
    {
        BAD = 0,
        UNCERTAIN = 0x40,
        GOOD = 0xC0
    }

    public enum OPCAccess
    {
        READABLE = 1,
        WRITEABLE = 2,
        READWRITEABLE = 3
    }

    public enum SignalType
    {
        INTERN
    }

    /// <summary>How an item is defined: access, type, quality, scan rate, device.</summary>
    public class ConfigDefs
    {
        public bool activeDef;
        public OPCAccess accRight;
        public bool accRightSpecified;
        public XmlQualifiedName dataType;
        public bool dataTypeSpecified;
        public OPCQuality quality;
        public bool qualitySpecified;
        public SignalType signalType;
        public bool signalTypeSpecified;
        public int scanRate;
        public bool scanRateSpecified;
        public string deviceID;
        public bool deviceIDSpecified;
        public string deviceAddr;
        public bool deviceAddrSpecified;
    }

    /// <summary>One item of the server: its name, handle, definition and current state.</summary>
    public class ItemData
    {
        public string name;
        public int handle;
        public ConfigDefs itemDefs;
        public object Value;
        public OPCQuality Quality;
        public DateTime Timestamp;
        public int Error;
        public QuaveTo.EventSource AESource;
    }
}
