/*
 * Seeds and inspects the test database without going through the code under test. Each call opens
 * its own connection through the MySqlConnector provider factory, binds the given values as @p0,
 * @p1 and so on, and disposes everything before returning. Sample builds on Run to empty and
 * refill the tables that the data-layer and HDA tests read.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;

namespace Tests
{
    /// <summary>
    /// Direct access to the MariaDB database that .ci/run creates, for setting up rows and reading
    /// back what the code wrote.
    /// </summary>
    static class TestDatabase
    {
        /// <summary>
        /// Points at a database on the local machine; Open uses it as it stands for every call.
        /// </summary>
        public const string ConnectionString = "Data Source=localhost;Initial Catalog=ixrivio;User Id=ixrivio;Password=ixrivio;";

        static DbConnection Open()
        {
            // The provider is looked up by its invariant name, so that name must be registered
            // with DbProviderFactories before the first call, or GetFactory throws.
            DbConnection connection = DbProviderFactories.GetFactory("MySqlConnector").CreateConnection();
            connection.ConnectionString = ConnectionString;
            connection.Open();
            return connection;
        }

        static DbCommand Command(DbConnection connection, string sql, object[] values)
        {
            DbCommand command = connection.CreateCommand();
            command.CommandText = sql;
            for (int i = 0; i < values.Length; i++)
            {
                DbParameter p = command.CreateParameter();
                // Value i binds to "@p" + i, so values[0] fills @p0 in the SQL.
                p.ParameterName = "@p" + i;
                p.Value = values[i];
                command.Parameters.Add(p);
            }
            return command;
        }

        /// <summary>Runs sql with its values as @p0, @p1, ...</summary>
        public static void Run(string sql, params object[] values)
        {
            // Connection and command are disposed after the one statement, and nothing is held
            // between calls, so each Run stands alone with no shared transaction.
            using (DbConnection connection = Open())
            using (DbCommand command = Command(connection, sql, values))
                command.ExecuteNonQuery();
        }

        public static List<object[]> Rows(string sql, params object[] values)
        {
            var rows = new List<object[]>();
            using (DbConnection connection = Open())
            using (DbCommand command = Command(connection, sql, values))
            using (DbDataReader reader = command.ExecuteReader())
                while (reader.Read())
                {
                    // A fresh array per row, sized to the column count. GetValues fills it with
                    // the provider's own types, DBNull.Value for NULL, and the tests compare
                    // against those types.
                    var row = new object[reader.FieldCount];
                    reader.GetValues(row);
                    rows.Add(row);
                }
            return rows;
        }

        /// <summary>
        /// Empties every table, then lays site 12 (channels 1 and 2) and site 13 (channel 1) with
        /// lines, readings every 15 minutes from `start`, attributes and alarms.
        /// </summary>
        public static void Sample(DateTime start)
        {
            // Table names are joined into the SQL because identifiers cannot be parameters. Every
            // row goes, so each test starts from the same data.
            foreach (string table in new[] { "Sites", "Channels", "ChannelLines", "ChannelData", "ChannelAttributes", "Alarms", "Requests", "RequestItems", "OutputData" })
                Run("DELETE FROM " + table);
            Run("INSERT INTO Sites (SiteId, SiteName) VALUES (12, 'North Reservoir'), (13, 'South Pump')");
            Run("INSERT INTO Channels (SiteId, Channel) VALUES (12, 1), (12, 2), (13, 1)");
            Run("INSERT INTO ChannelLines (SiteId, Channel, Line) VALUES (12, 1, 'Mean'), (12, 1, 'Level-Max'), (12, 2, 'Mean'), (13, 1, 'Mean')");
            // Four readings per line at 0, 15, 30 and 45 minutes: Mean runs from 1.5 to 4.5 and
            // Level-Max from 0 to 30.
            for (int i = 0; i < 4; i++)
            {
                Run("INSERT INTO ChannelData (SiteId, Channel, Line, ReadTime, Reading) VALUES (12, 1, 'Mean', @p0, @p1)", start.AddMinutes(15 * i), 1.5 + i);
                Run("INSERT INTO ChannelData (SiteId, Channel, Line, ReadTime, Reading) VALUES (12, 1, 'Level-Max', @p0, @p1)", start.AddMinutes(15 * i), 10.0 * i);
            }
            Run("INSERT INTO ChannelData (SiteId, Channel, Line, ReadTime, Reading) VALUES (12, 2, 'Mean', @p0, 7)", start);
            // @p0 is start and @p1 an hour later, so attribute 3 gets 'm' at start and 'mm' after.
            // All values are stored as text.
            Run("INSERT INTO ChannelAttributes (SiteId, Channel, Attribute, AttributeTime, AttributeId, AttributeValue) VALUES " +
                "(12, 1, 'Max', @p0, 2, 'Reservoir level'), (12, 1, 'Max', @p0, 3, 'm'), (12, 1, 'Max', @p0, 4, 'False'), " +
                "(12, 1, 'Max', @p0, 11, '5'), (12, 1, 'Max', @p0, 12, '0'), (12, 1, 'Max', @p0, 15, '900'), (12, 1, 'Max', @p1, 3, 'mm')", start, start.AddHours(1));
            // Alarms at 0, 30 and 45 minutes; the last belongs to site 13.
            Run("INSERT INTO Alarms (SiteId, Channel, AlarmTime, Description) VALUES (12, 1, @p0, 'Channel 1 high alarm'), (12, 1, @p1, 'Channel 1 ok'), (13, 1, @p2, 'Channel 1 low alarm')",
                start, start.AddMinutes(30), start.AddMinutes(45));
        }
    }
}
