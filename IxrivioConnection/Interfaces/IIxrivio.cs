using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Tellano.IxrivioOPC.IxrivioConnection.Interfaces
{
    /// <summary>
    /// The Ixrivio database as the plug-ins see it: sites, their channels and lines, readings,
    /// attributes and alarms, and the tables that the plug-ins write.
    /// </summary>
    public interface IIxrivio
    {
        /// <summary>Site ids, as numeric text, in ascending order.</summary>
        ReadOnlyCollection<string> GetSiteList();

        /// <summary>The channels of a site.</summary>
        IEnumerable<string> GetChannels(string site);

        /// <summary>The line names of a site's channel, such as "Mean".</summary>
        IEnumerable<string> GetChannelLines(string site, string channel);

        /// <summary>The points of a line from start to end inclusive, in ascending time.</summary>
        ReadOnlyCollection<IxrivioDataPoint> GetData(string site, string channel, string line, DateTime start, DateTime end);

        /// <summary>Per timestamp, in ascending time, the attribute id and its text.</summary>
        Dictionary<DateTime, Dictionary<int, string>> GetAttributes(string site, string channel, string attribute, DateTime start, DateTime end);

        /// <summary>Every channel of every site as a row [siteId, channel].</summary>
        ReadOnlyCollection<string[]> GetChannelData();

        /// <summary>The alarms at or after startDate, in ascending time.</summary>
        ReadOnlyCollection<IxrivioAlarm> GetAlarms(DateTime startDate);

        /// <summary>Writes rows {siteId, channel, siteName, read time, reading} to the output table.</summary>
        void InsertNewOutputData(List<object[]> rows);

        /// <summary>Queues a device request and returns its new id.</summary>
        int InsertNewRequest(string siteId, string channel, DateTime requestDate, string deviceType);

        void InsertNewRequestItem(string channel, string type, int requestId, int value);

        void UpdateRequestStatus(int requestId, int status);
    }
}
