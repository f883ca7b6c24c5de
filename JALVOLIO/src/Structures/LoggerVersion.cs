using System;
using System.Collections.Generic;
using JALVOLIO.GPS;

namespace JALVOLIO.Structures
{
    /// <summary>
    /// The versions of the logger families, read from a file's logger type table.
    /// </summary>
    public static class LoggerVersion
    {
        /// <summary>
        /// Type from the device code's first character, version from its digits, features from
        /// the table's feature bits; a missing table gives '\0', 0, "" and no features.
        /// </summary>
        public class GPS_LoggerVersion : ILoggerVersion
        {
            readonly GPS_LoggerTypeTable loggerType;

            public GPS_LoggerVersion(GPS_LoggerTypeTable loggerType)
            {
                this.loggerType = loggerType;
            }

            public char DeviceType
            {
                get { return loggerType == null || loggerType.DeviceCode.Length == 0 ? '\0' : loggerType.DeviceCode[0]; }
            }

            public int Version
            {
                get
                {
                    int version = 0;
                    if (loggerType != null && loggerType.DeviceCode.Length > 1)
                        int.TryParse(loggerType.DeviceCode.Substring(1), out version);
                    return version;
                }
            }

            public string DeviceName
            {
                get { return loggerType == null ? string.Empty : loggerType.DeviceName; }
            }

            public IEnumerable<LoggerFeature> Features
            {
                get
                {
                    if (loggerType == null)
                        yield break;
                    foreach (LoggerFeature feature in Enum.GetValues(typeof(LoggerFeature)))
                        if (((ulong)feature & loggerType.Features) != 0)
                            yield return feature;
                }
            }
        }

        /// <summary>The Cello6 family, whose type table reads as the GPS family's.</summary>
        public class C6_LoggerVersion : GPS_LoggerVersion
        {
            public C6_LoggerVersion(GPS_LoggerTypeTable loggerType) : base(loggerType)
            {
            }
        }
    }
}
