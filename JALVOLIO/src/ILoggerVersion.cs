/*
 * Exposes a logger's device type character, version number, display name and supported features.
 */
using System;
using System.Collections.Generic;

namespace JALVOLIO {
    public interface ILoggerVersion {
		char DeviceType { get; }
		int Version { get; }

		string DeviceName { get; }

		IEnumerable<LoggerFeature> Features { get; }
    }
}
