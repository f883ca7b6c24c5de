/*
 * Reads and writes the Ixrivio tables through ADO.NET with parameterised SQL. Every public read
 * goes through Query, which opens a connection with Open, builds the command with Command, and
 * hands each row of the reader to a callback that fills a list or dictionary. Writes pair Open
 * with Execute, inside a transaction where several statements must land together or a new id must
 * be read and used at once. Reads and request writes take their connection string from
 * IxrivioConnectionString. Output rows use the configured output connection string and table
 * instead.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Data.Common;
using IniHelper;
using IxrivioLogManager;
using Tellano.IxrivioOPC.IxrivioConnection.Interfaces;

namespace Tellano.IxrivioOPC.IxrivioConnection
{
    /// <summary>
    /// IIxrivio over ADO.NET. The provider is named by the app setting IxrivioDatabaseProvider
    /// (System.Data.SqlClient when absent); the connection string is the ixrivio6.ini one in Local
    /// mode (read once) and the IxrivioDatabase setting otherwise. Each call opens and closes its own
    /// connection.
    /// </summary>
    internal class IxrivioDatabase : IIxrivio
    {
        const string DefaultProvider = "System.Data.SqlClient";
        /// <summary>New requests of this process are numbered one at a time.</summary>
        static readonly object requestLock = new object();

        public ReadOnlyCollection<string> GetSiteList()
        {
            var sites = new List<string>();
            // Convert.ToString turns a DBNull id into an empty string rather than throwing.
            Query(IxrivioConnectionString(), "SELECT SiteId FROM Sites ORDER BY SiteId", r => sites.Add(Convert.ToString(r[0])));
            // AsReadOnly wraps the list, so callers cannot add to or remove from the result.
            return sites.AsReadOnly();
        }

        public IEnumerable<string> GetChannels(string site)
        {
            var channels = new List<string>();
            Query(IxrivioConnectionString(), "SELECT Channel FROM Channels WHERE SiteId = @site ORDER BY Channel",
                r => channels.Add(Convert.ToString(r[0])), "@site", site);
            // A site with no channels gives an empty list, not null.
            return channels;
        }

        public IEnumerable<string> GetChannelLines(string site, string channel)
        {
            var lines = new List<string>();
            Query(IxrivioConnectionString(), "SELECT Line FROM ChannelLines WHERE SiteId = @site AND Channel = @channel ORDER BY Line",
                r => lines.Add(Convert.ToString(r[0])), "@site", site, "@channel", channel);
            return lines;
        }

        public ReadOnlyCollection<IxrivioDataPoint> GetData(string site, string channel, string line, DateTime start, DateTime end)
        {
            var points = new List<IxrivioDataPoint>();
            Query(IxrivioConnectionString(),
                "SELECT ReadTime, Reading FROM ChannelData WHERE SiteId = @site AND Channel = @channel AND Line = @line AND ReadTime >= @start AND ReadTime <= @end ORDER BY ReadTime",
                r => points.Add(new IxrivioDataPoint { Timestamp = Convert.ToDateTime(r[0]), Value = Convert.ToDouble(r[1]) }),
                "@site", site, "@channel", channel, "@line", line, "@start", start, "@end", end);
            return points.AsReadOnly();
        }

        public Dictionary<DateTime, Dictionary<int, string>> GetAttributes(string site, string channel, string attribute, DateTime start, DateTime end)
        {
            var attributes = new Dictionary<DateTime, Dictionary<int, string>>();
            Query(IxrivioConnectionString(),
                "SELECT AttributeTime, AttributeId, AttributeValue FROM ChannelAttributes WHERE SiteId = @site AND Channel = @channel AND Attribute = @attribute AND AttributeTime >= @start AND AttributeTime <= @end ORDER BY AttributeTime, AttributeId",
                r =>
                {
                    // Rows are grouped by time. For example, rows (10:00, 1, "a"), (10:00, 2, "b")
                    // and (10:05, 1, "c") give 10:00 → {1: "a", 2: "b"} and 10:05 → {1: "c"}.
                    DateTime time = Convert.ToDateTime(r[0]);
                    if (!attributes.ContainsKey(time))
                        attributes.Add(time, new Dictionary<int, string>());
                    // The indexer assigns rather than adds, so a second row with the same time and
                    // id replaces the first instead of throwing.
                    attributes[time][Convert.ToInt32(r[1])] = Convert.ToString(r[2]);
                },
                "@site", site, "@channel", channel, "@attribute", attribute, "@start", start, "@end", end);
            return attributes;
        }

        public ReadOnlyCollection<string[]> GetChannelData()
        {
            var rows = new List<string[]>();
            // Each row is a two-element array, site id then channel, both converted to text.
            Query(IxrivioConnectionString(), "SELECT SiteId, Channel FROM Channels ORDER BY SiteId, Channel",
                r => rows.Add(new[] { Convert.ToString(r[0]), Convert.ToString(r[1]) }));
            return rows.AsReadOnly();
        }

        public ReadOnlyCollection<IxrivioAlarm> GetAlarms(DateTime startDate)
        {
            var alarms = new List<IxrivioAlarm>();
            // SiteId and Channel go through Convert.ToInt32, so a non-numeric value throws inside
            // the row callback and is logged and rethrown by Query.
            Query(IxrivioConnectionString(),
                "SELECT SiteId, Channel, AlarmTime, Description FROM Alarms WHERE AlarmTime >= @start ORDER BY AlarmTime",
                r => alarms.Add(new IxrivioAlarm { IxrivioId = Convert.ToInt32(r[0]), Channel = Convert.ToInt32(r[1]), AlarmTime = Convert.ToDateTime(r[2]), Description = Convert.ToString(r[3]) }),
                "@start", startDate);
            return alarms.AsReadOnly();
        }

        public void InsertNewOutputData(List<object[]> rows)
        {
            // Output rows go to the configured output connection, not to the one from
            // IxrivioConnectionString. Failures here do not pass through Query, so they reach the
            // caller without being logged by this class.
            using (DbConnection connection = Open(ConfigurationManager.Configuration.OutputConnectionString))
            using (DbTransaction transaction = connection.BeginTransaction())
            {
                // Each row must hold at least five values, in the order site, channel, site name,
                // read time, reading. If any insert throws, Commit is never reached and disposing
                // the uncommitted transaction rolls all rows back. An empty list commits an empty
                // transaction.
                foreach (object[] row in rows)
                    Execute(connection, transaction,
                        "INSERT INTO " + ConfigurationManager.Configuration.OutputTable + " (SiteId, Channel, SiteName, ReadTime, Reading) VALUES (@site, @channel, @siteName, @readTime, @reading)",
                        "@site", row[0], "@channel", row[1], "@siteName", row[2], "@readTime", row[3], "@reading", row[4]);
                transaction.Commit();
            }
        }

        public int InsertNewRequest(string siteId, string channel, DateTime requestDate, string deviceType)
        {
            // Two serializable MAX + 1 reads at once would deadlock on their inserts.
            lock (requestLock)
            using (DbConnection connection = Open(IxrivioConnectionString()))
            using (DbTransaction transaction = connection.BeginTransaction(IsolationLevel.Serializable))
            {
                int requestId;
                // COALESCE makes the first request 1 when the table is empty. Otherwise the new id
                // is one past the highest: a maximum of 41 gives 42.
                using (DbCommand command = Command(connection, transaction, "SELECT COALESCE(MAX(RequestId), 0) + 1 FROM Requests"))
                    requestId = Convert.ToInt32(command.ExecuteScalar());
                // A new request always starts with Status 0. UpdateRequestStatus changes it later.
                Execute(connection, transaction,
                    "INSERT INTO Requests (RequestId, SiteId, Channel, RequestDate, DeviceType, Status) VALUES (@id, @site, @channel, @date, @deviceType, 0)",
                    "@id", requestId, "@site", siteId, "@channel", channel, "@date", requestDate, "@deviceType", deviceType);
                // The commit happens before the id is returned, so the row is stored by the time
                // the caller adds items under it.
                transaction.Commit();
                return requestId;
            }
        }

        public void InsertNewRequestItem(string channel, string type, int requestId, int value)
        {
            // This is a single statement with no transaction. The request id is inserted as given
            // and is not checked against Requests here.
            using (DbConnection connection = Open(IxrivioConnectionString()))
                Execute(connection, null,
                    "INSERT INTO RequestItems (RequestId, Channel, ItemType, ItemValue) VALUES (@id, @channel, @type, @value)",
                    "@id", requestId, "@channel", channel, "@type", type, "@value", value);
        }

        public void UpdateRequestStatus(int requestId, int status)
        {
            // An id that matches no request updates no rows, and this code raises nothing in that
            // case.
            using (DbConnection connection = Open(IxrivioConnectionString()))
                Execute(connection, null, "UPDATE Requests SET Status = @status WHERE RequestId = @id", "@status", status, "@id", requestId);
        }

        static string IxrivioConnectionString()
        {
            // The mode test is an exact, case-sensitive comparison with "Local". Any other value
            // uses the IxrivioDatabase setting.
            if (ConfigurationManager.Configuration.IxrivioType == "Local")
            {
                // The ini is read once, here or by the plug-in's start, not on every query.
                if (IniReader.ConnStr == string.Empty)
                    IniReader.Load();
                return IniReader.ConnStr;
            }
            return ConfigurationManager.Configuration.IxrivioDatabase;
        }

        static DbConnection Open(string connectionString)
        {
            // The provider setting is read on every Open, so a changed app setting applies to the
            // next connection.
            string provider = System.Configuration.ConfigurationManager.AppSettings["IxrivioDatabaseProvider"] ?? DefaultProvider;
            // GetFactory throws when the provider invariant name is not registered.
            DbConnection connection = DbProviderFactories.GetFactory(provider).CreateConnection();
            connection.ConnectionString = connectionString;
            // The connection is returned open. The caller owns it and disposes it, which closes
            // it.
            connection.Open();
            return connection;
        }

        /// <summary>
        /// namesAndValues alternates parameter name and value, so it must have an even count. An
        /// odd count makes i + 1 run past the end and throw.
        /// </summary>
        static DbCommand Command(DbConnection connection, DbTransaction transaction, string sql, params object[] namesAndValues)
        {
            DbCommand command = connection.CreateCommand();
            command.CommandText = sql;
            command.Transaction = transaction;
            for (int i = 0; i < namesAndValues.Length; i += 2)
            {
                DbParameter parameter = command.CreateParameter();
                parameter.ParameterName = (string)namesAndValues[i];
                // A null value is sent as DBNull.Value, because ADO.NET does not send a parameter
                // whose Value is null as SQL NULL.
                parameter.Value = namesAndValues[i + 1] ?? DBNull.Value;
                command.Parameters.Add(parameter);
            }
            return command;
        }

        static void Execute(DbConnection connection, DbTransaction transaction, string sql, params object[] namesAndValues)
        {
            using (DbCommand command = Command(connection, transaction, sql, namesAndValues))
                command.ExecuteNonQuery();
        }

        /// <summary>
        /// The row callback runs once per row while the reader and connection are still open. All
        /// three are disposed when the loop ends or throws.
        /// </summary>
        static void Query(string connectionString, string sql, Action<IDataRecord> row, params object[] namesAndValues)
        {
            try
            {
                using (DbConnection connection = Open(connectionString))
                using (DbCommand command = Command(connection, null, sql, namesAndValues))
                using (DbDataReader reader = command.ExecuteReader())
                    while (reader.Read())
                        row(reader);
            }
            catch (Exception e)
            {
                // The failing SQL text is logged before the error is rethrown. This also covers
                // exceptions raised by the row callback. The bare throw keeps the original stack
                // trace.
                LogWriter.LogException("IxrivioDatabase: " + sql, e);
                throw;
            }
        }
    }
}
