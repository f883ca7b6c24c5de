/*
 * Parses a logger-identity table whose first 31 body bytes hold a protocol byte, a flag byte, a
 * five-character device code, a twenty-character device name and a four-byte feature word at byte
 * 27, followed by optional description text. All parsing happens once in the constructor, and the
 * properties only return what it stored. parseDevice then derives the major and minor version and
 * a Device kind from the device code. GPS_LGR.Build uses DeviceCode[0] and MajorVersion to choose
 * the logger class, and the GPS_LGR constructor copies DeviceType and both versions onto the
 * logger.
 */
using JALVOLIO.Utils;
using System;
using System.Text;
using Tellano;

namespace JALVOLIO.GPS
{
    public class GPS_LoggerTypeTable : GPS_Table
    {
        /// <summary>
        /// Sum of the fixed fields: 1 + 1 + 5 + 20 + 4 = 31, which matches the feature word ending
        /// at byte 27 + 4.
        /// </summary>
        const int structureLength = 31;

        byte protocolID;
        byte usesDialog377;
        string deviceCode;
        string deviceName;
        uint features;
        string descriptions;
        int majorVersion;
        int minorVersion;
        /// <summary>
        /// Stays UNKNOWN when the code is empty or its first letter is not mapped in parseDevice.
        /// </summary>
        Device deviceType = Device.UNKNOWN;

        public byte ProtocolID
        {
            get
            {
                return protocolID;
            }
        }
        public byte UsesDialog377
        {
            get
            {
                return usesDialog377;
            }
        }
        public string DeviceCode
        {
            get
            {
                return deviceCode;
            }
        }
        public string DeviceName
        {
            get
            {
                return deviceName;
            }
        }
        public Device DeviceType
        {
            get
            {
                return deviceType;
            }
        }
        internal uint Features
        {
            get
            {
                return features;
            }
        }
        public int MajorVersion
        {
            get
            {
                return majorVersion;
            }
        }
        public int MinorVersion
        {
            get
            {
                return minorVersion;
            }
        }

        internal GPS_LoggerTypeTable(TableHeader header, byte[] tableBytes, long filePos):base(header,tableBytes,filePos)
        {
            TableByteEditor tbe = new TableByteEditor(this);
            protocolID = tbe.GetByte(0, 0, 0xff);
            usesDialog377 = tbe.GetByte(1, 0, 0xff);
            deviceCode = tbe.GetString(2, 5);
            deviceName = tbe.GetString(7, 20);
            features = tbe.GetDWORD(27);
            // Only bytes past the fixed 31 are description text; a body of 31 bytes or fewer
            // leaves descriptions null.
            if (TableBody.Length > structureLength)
            {
                descriptions = tbe.GetString(structureLength, TableBody.Length - structureLength);
            }
            parseDevice();
        }
        /// <summary>
        /// Versions come from the device code's digits after its first letter: the second character
        /// is the major version and everything after it is the minor, so "R215" gives major 2 and
        /// minor 15. If a conversion throws, the empty catch leaves that version and any later one
        /// at 0. For example, "R2x" gives major 2 and minor 0, while "Rx5" leaves both at 0 because
        /// the minor conversion is never reached.
        /// </summary>
        private void parseDevice()
        {
            if (deviceCode.Length > 0)
            {
                try
                {
                    if (deviceCode.Length > 1)
                    {
                        // Substring(1, 1) takes exactly one character, so the major version is
                        // always a single digit from 0 to 9.
                        majorVersion = Convert.ToInt32(deviceCode.Substring(1, 1));
                    }
                    if (deviceCode.Length > 2)
                    {
                        minorVersion = Convert.ToInt32(deviceCode.Substring(2));
                    }
                }
                catch
                {

                }
                // The device kind depends only on the first character, and it is set even when the
                // version parse above failed.
                switch (deviceCode[0])
                {
                    case 'R':
                        deviceType = Device.REGULO;
                        break;
                    case 'C':
                        // "6W" must be tested before "6", because any name containing "6W" also
                        // contains "6" and would otherwise be classed as C6.
                        if (deviceName.IndexOf("6W") > -1)
                        {
                            deviceType = Device.C6_W;
                        }
                        else if (deviceName.IndexOf("6") > -1)
                        {
                            deviceType = Device.C6;
                        }
                        else
                        {
                            deviceType = Device.CELLO;
                        }
                        break;
                    case 'D':
                        deviceType = Device.DELTA;
                        break;
                    case 'A':
                        deviceType = Device.All;
                        break;
                    // These letters, like any letter not listed here, leave deviceType at
                    // Device.UNKNOWN.
                    case 'B':
                    case 'E':
                    case 'O':
                    case 'P':
                    case 'Q':
                        break;
                    case 'F':
                        deviceType = Device.FAT;
                        break;
                    case 'M':
                        deviceType = Device.MODULO;
                        break;
                    case 'N':
                        deviceType = Device.GPS;
                        break;
                    case 'U':
                        deviceType = Device.USM;
                        break;
                    case 'L':
                        deviceType = Device.LunchBox;
                        break;
                }
            }
        }
    }
}
