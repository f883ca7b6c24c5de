using System;
using System.Configuration;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using IxrivioLogManager;

namespace ConfigurationManager
{
    /// <summary>
    ///     A class that contains relevant information relating to the configuration of the application.
    ///     Information about this process can be found in the application's App.config file.
    /// </summary>
    public static class Configuration
    {
        /// <summary>
        ///     Determines where the data will be written. Valid values are IXRIVIO, Local and Cloud.
        ///     If IxrivioType = Local, the data will be written to the INI files which can be processed with IvtFtpUp.exe.
        /// </summary>
        public static string IxrivioType
        {
            // Every getter creates a new AppSettingsReader and reads App.config on each access, so
            // a value is never cached here. GetValue throws InvalidOperationException when the key
            // is missing or its value cannot be converted to the requested type. The message is
            // logged and the exception is rethrown to the caller.
            get
            {
                try
                {
                    var appSettingsReader = new AppSettingsReader();
                    return (string) appSettingsReader.GetValue("IxrivioType", typeof (string));
                }
                catch (InvalidOperationException e)
                {
                    LogWriter.LogException("IxrivioType could not be found in the config file.", e);
                    throw;
                }
            }
        }

        /// <summary>
        ///     This field is the connectionstring that is used to connect to the SQL Server database.
        /// </summary>
        public static string IxrivioDatabase
        {
            get
            {
                try
                {
                    var appSettingsReader = new AppSettingsReader();
                    return (string) appSettingsReader.GetValue("IxrivioDatabase", typeof (string));
                }
                catch (InvalidOperationException e)
                {
                    LogWriter.LogException("IxrivioDatabase could not be found in the config file.", e);
                    throw;
                }
            }
        }

        /// <summary>
        ///     Location of the directory containing all of the site information.
        ///     This includes the meterDir.txt, ixrivio6.ini, and the site name directories containing DAT and LGR files.
        /// </summary>
        public static string IxrivioDataLocation
        {
            get
            {
                try
                {
                    var appSettingsReader = new AppSettingsReader();
                    return (string) appSettingsReader.GetValue("IxrivioDataFolder", typeof (string));
                }
                catch (InvalidOperationException e)
                {
                    LogWriter.LogException("IxrivioDataFolder could not be found in the config file.", e);
                    throw;
                }
            }
        }

        /// <summary>
        ///     Location of the directory containing all of the site LGR files.
        ///     This directory is written to after the LGR file has been converted into the relevant INI files.
        /// </summary>
        public static string JalvoLioLocation
        {
            get
            {
                try
                {
                    var appSettingsReader = new AppSettingsReader();
                    return (string) appSettingsReader.GetValue("JalvoLioFolder", typeof (string));
                }
                catch (InvalidOperationException e)
                {
                    LogWriter.LogException("JalvoLioFolder could not be found in the config file.", e);
                    throw;
                }
            }
        }

        /// <summary>
        ///     If IxrivioType = Cloud, this field is the username of the account to be used to write to the web service.
        /// </summary>
        public static string WebUsername
        {
            get
            {
                try
                {
                    var appSettingsReader = new AppSettingsReader();
                    return (string) appSettingsReader.GetValue("webUsername", typeof (string));
                }
                catch (InvalidOperationException e)
                {
                    LogWriter.LogException("webUsername could not be found in the config file.", e);
                    throw;
                }
            }
        }

        /// <summary>
        ///     If IxrivioType = Cloud, this field is the password of the account to be used to write to the web service.
        /// </summary>
        public static string WebPassword
        {
            get
            {
                try
                {
                    var appSettingsReader = new AppSettingsReader();
                    return (string) appSettingsReader.GetValue("webPassword", typeof (string));
                }
                catch (InvalidOperationException e)
                {
                    LogWriter.LogException("webPassword could not be found in the config file.", e);
                    throw;
                }
            }
        }

        /// <summary>
        ///     If the system time of the system running this application should be converted into standardized
        ///     time (6 hours from GMT). For example, Halifax, Nova Scotia follows GMT-4. This means that the system time
        ///     will be converted to 4 hours later, as long as the system has not already been manually changed.
        ///     Convert Local to true: GMT-3 to GMT-6.
        ///     Convert Local to false: GMT-5 to GMT-6.
        /// </summary>
        public static string ConvertLocalSystemTime
        {
            get
            {
                try
                {
                    var appSettingsReader = new AppSettingsReader();
                    return (string) appSettingsReader.GetValue("convertLocalSystemTime", typeof (string));
                }
                catch (InvalidOperationException e)
                {
                    LogWriter.LogException("convertLocalSystemTime could not be found in the config file.", e);
                    throw;
                }
            }
        }

        /// <summary>
        ///     If the system time of the system running this application should be converted into GMT time.
        ///     For example, Halifax, Nova Scotia operates on GMT-4 normally. With this set to true, the time
        ///     will be converted to GMT-6.
        /// </summary>
        public static string ConvertBaseSystemTime
        {
            get
            {
                try
                {
                    var appSettingsReader = new AppSettingsReader();
                    return (string) appSettingsReader.GetValue("convertBaseSystemTime", typeof (string));
                }
                catch (InvalidOperationException e)
                {
                    LogWriter.LogException("convertBaseSystemTime could not be found in the config file.", e);
                    throw;
                }
            }
        }

        /// <summary>
        /// This setting is not read from App.config and always returns the string "false".
        /// </summary>
        public static string AddDaylightSavingsOffset
        {
            get { return "false"; }
        }

        /// <summary>
        ///     If IxrivioType = Cloud, this field is the boolean that determines if the webservice calls will utilize
        ///     SSL encryption to submit data to the web service.
        /// </summary>
        public static bool WebUseSSL
        {
            get
            {
                try
                {
                    var appSettingsReader = new AppSettingsReader();
                    // The value is converted by AppSettingsReader, so text that is not a boolean
                    // raises InvalidOperationException, which is logged as "could not be found"
                    // and rethrown.
                    return (bool) appSettingsReader.GetValue("webUseSSL", typeof (bool));
                }
                catch (InvalidOperationException e)
                {
                    LogWriter.LogException("webUseSSL could not be found in the config file.", e);
                    throw;
                }
            }
        }

        /// <summary>
        ///     This field is the connection string required to connect to the database that will receive
        ///     the output when WriteToDatabase is set to true in the configuration file.
        /// </summary>
        public static string OutputConnectionString
        {
            get
            {
                try
                {
                    var appSettingsReader = new AppSettingsReader();
                    return (string) appSettingsReader.GetValue("OPCDAOutput_ConnectionString", typeof (string));
                }
                catch (InvalidOperationException e)
                {
                    LogWriter.LogException("OPCDAOutput_ConnectionString could not be found in the config file.", e);
                    throw;
                }
            }
        }

        /// <summary>
        ///     This field is the table name required to write to the database if the OutputConnectionString
        ///     value is a SQL Database.
        /// </summary>
        public static string OutputTable
        {
            get
            {
                try
                {
                    var appSettingsReader = new AppSettingsReader();
                    return (string) appSettingsReader.GetValue("OPCDAOutput_Table", typeof (string));
                }
                catch (InvalidOperationException e)
                {
                    LogWriter.LogException("OPCDAOutput_Table could not be found in the config file.", e);
                    throw;
                }
            }
        }

        /// <summary>
        ///     This field indicates the directory of the application, which contains the logs directory.
        /// </summary>
        public static string CurrentDirectory
        {
            get
            {
                try
                {
                    var appSettingsReader = new AppSettingsReader();
                    return (string) appSettingsReader.GetValue("CurrentDirectory", typeof (string));
                }
                catch (InvalidOperationException e)
                {
                    LogWriter.LogException("CurrentDirectory could not be found in the config file.", e);
                    throw;
                }
            }
        }

        /// <summary>
        ///     This field determines how many days log files should be kept for.
        ///     This value has no relevance to crash dump files.
        /// </summary>
        public static string LogFileDays
        {
            get
            {
                try
                {
                    var appSettingsReader = new AppSettingsReader();
                    return (string) appSettingsReader.GetValue("LogFileDays", typeof (string));
                }
                catch (InvalidOperationException e)
                {
                    LogWriter.LogException("LogFileDays could not be found in the config file.", e);
                    throw;
                }
            }
        }

        /// <summary>
        ///     RefreshRate determines how quickly the application to pick up new files. Value is in milliseconds.
        /// </summary>
        public static int RefreshRate
        {
            get
            {
                try
                {
                    var appSettingsReader = new AppSettingsReader();
                    // GetValue already converts to int, and Convert.ToInt32 only unboxes that
                    // result. Text such as "abc" fails inside GetValue with
                    // InvalidOperationException. Negative numbers and zero are returned as they
                    // are.
                    return Convert.ToInt32(appSettingsReader.GetValue("RefreshRate", typeof (int)));
                }
                catch (InvalidOperationException e)
                {
                    LogWriter.LogException("RefreshRate could not be found in the config file.", e);
                    throw;
                }
            }
        }

        /// <summary>
        ///     Whether to write the output to the Database.
        /// </summary>
        public static bool WriteToDatabase
        {
            get
            {
                try
                {
                    var appSettingsReader = new AppSettingsReader();
                    // Text that is not a boolean fails here with InvalidOperationException.
                    // CheckWriteToDatabase turns that failure into a false result.
                    return (bool) appSettingsReader.GetValue("WriteToDatabase", typeof (bool));
                }
                catch (InvalidOperationException e)
                {
                    LogWriter.LogException("WriteToDatabase could not be found in the config file.", e);
                    throw;
                }
            }
        }

        /// <summary>
        ///     This is the path of the ixrivio6.ini file.
        /// </summary>
        public static string IniDirectory
        {
            get
            {
                try
                {
                    var appSettingsReader = new AppSettingsReader();
                    // The setting is treated as the full path of the ixrivio6.ini file, and
                    // CheckIniDirectory tests it with File.Exists rather than Directory.Exists.
                    return appSettingsReader.GetValue("IniDirectory", typeof (string)).ToString();
                }
                catch (InvalidOperationException e)
                {
                    LogWriter.LogException("IniDirectory could not be found in the config file.", e);
                    throw;
                }
            }
        }

        /// <summary>
        ///     The user has the option to use Unix time, or a DateTime string.
        ///     They have the option to change the format of this string.
        ///     For example, "MM/dd/yyyy hh:mm:ss" is a valid DateTime format.
        ///     Unix time is used if set to 'Unix'.
        /// </summary>
        public static string TimeStampFormat
        {
            get
            {
                try
                {
                    var appSettingsReader = new AppSettingsReader();
                    return appSettingsReader.GetValue("TimeStampFormat", typeof (string)).ToString();
                }
                catch (InvalidOperationException e)
                {
                    LogWriter.LogException("TimeStampFormat could not be found in the config file.", e);
                    throw;
                }
            }
        }

        /// <summary>
        ///     This function checks all of the configuration fields and returns and error if there are any inconsistencies.
        /// </summary>
        public static void CheckConfigFileFields()
        {
            // Runs every applicable check before deciding, so one pass logs every invalid field
            // rather than stopping at the first one. Any false result leads to
            // ConfigurationErrorsException. A getter whose key is missing throws
            // InvalidOperationException straight out of this method, before the summary check.
            LogWriter.LogInfo("CheckConfigFileFields()");
            // one result for each checked field
            var fieldsAreCorrect = new[]
            {
                true, true, true, true, true, true, true, true, true,
                true, true, true, true, true, true, true, true
            };
            string ixrivioType;

            // When the type is invalid, index 0 is false and none of the cases below match, so no
            // type-specific setting is checked.
            fieldsAreCorrect[0] = CheckIxrivioType(out ixrivioType);
            // This switch reads IxrivioType from the config again instead of using the out value.
            // Each case checks only the settings that the chosen destination needs, so unused
            // settings may be absent for the other types.
            switch (IxrivioType)
            {
                case "IXRIVIO":
                    fieldsAreCorrect[1] = CheckJalvoLioLocation();
                    fieldsAreCorrect[2] = CheckIxrivioDataLocation();
                    break;
                case "Local":
                    fieldsAreCorrect[3] = CheckIniDirectory();
                    break;
                case "Cloud":
                    fieldsAreCorrect[4] = CheckIxrivioDatabase();
                    fieldsAreCorrect[5] = CheckWebUsername();
                    fieldsAreCorrect[6] = CheckWebPassword();
                    fieldsAreCorrect[7] = CheckWebUseSsl();
                    break;
            }
            //WriteToDatabase
            bool? writeToDatabase;
            // writeToDatabase stays null when the value cannot be read. The output database checks
            // below then run only for a value that parsed as true.
            fieldsAreCorrect[8] = CheckWriteToDatabase(out writeToDatabase);
            // Equals(true) on a bool? is false for both null and false, so the connection string
            // and table are checked only when the value is true.
            if (writeToDatabase.Equals(true))
            {
                fieldsAreCorrect[9] = CheckOutputConnectionString();
                fieldsAreCorrect[10] = CheckOutputTable();
            }

            // The checks from here on apply to every IxrivioType.
            fieldsAreCorrect[11] = CheckCurrentDirectory();
            fieldsAreCorrect[12] = CheckLogFileDays();
            fieldsAreCorrect[13] = CheckRefreshRate();
            fieldsAreCorrect[14] = CheckConvertLocalSystemTime();
            fieldsAreCorrect[15] = CheckConvertBaseSystemTime();
            fieldsAreCorrect[16] = CheckTimeStampFormat();

            // loop through check each boolean variable
            // if any return false then throw exception
            foreach (var correct in fieldsAreCorrect)
            {
                if (!correct)
                {
                    throw new ConfigurationErrorsException("Invalid values detected in configuration file.");
                }
            }
        }

        /// <summary>
        ///     Determines if the IxrivioType field is set correctly.
        /// </summary>
        /// <param name="ixrivioType">
        ///     An output variable that contains the configuration field results from the call to
        ///     “Configuration.IxrivioType”.
        /// </param>
        /// <returns>
        ///     Returns true if the configuration field is set correctly, and false if not.
        /// </returns>
        private static bool CheckIxrivioType(out string ixrivioType)
        {
            LogWriter.LogInfo("CheckIxrivioType()");
            var foundType = false;
            var validTypes = new[] {"IXRIVIO", "Local", "Cloud"};
            // The comparison is ordinal and case-sensitive, so "ixrivio" or "local" is rejected. A
            // missing key throws from the IxrivioType getter instead of returning false.
            ixrivioType = IxrivioType;
            foreach (var type in validTypes)
            {
                if (ixrivioType.Equals(type))
                {
                    foundType = true;
                    break;
                }
            }
            if (foundType)
            {
                LogWriter.LogInfo("IxrivioType field is valid: " + ixrivioType);
            }
            else
            {
                LogWriter.LogWarning("IxrivioType field is not valid: " + ixrivioType);
            }
            return foundType;
        }

        /// <summary>
        ///     Determines if the JalvoLioLocation field is set correctly.
        /// </summary>
        /// <returns>
        ///     Returns true if the configuration field is set correctly, and false if not.
        /// </returns>
        private static bool CheckJalvoLioLocation()
        {
            LogWriter.LogInfo("CheckJalvoLioLocation()");
            if (Directory.Exists(JalvoLioLocation))
            {
                LogWriter.LogInfo("JalvoLioLocation directory exists.");
                return true;
            }
            LogWriter.LogWarning("JalvoLioLocation directory does not exist or is not accessible.");
            return false;
        }

        /// <summary>
        ///     Determines if the IxrivioDataLocation field is set correctly.
        /// </summary>
        /// <returns>
        ///     Returns true if the configuration field is set correctly, and false if not.
        /// </returns>
        private static bool CheckIxrivioDataLocation()
        {
            LogWriter.LogInfo("CheckIxrivioDataLocation()");
            if (Directory.Exists(IxrivioDataLocation))
            {
                LogWriter.LogInfo("IxrivioDataLocation directory exists.");
                return true;
            }
            LogWriter.LogWarning("IxrivioDataLocation directory does not exist or is not accessible.");
            return false;
        }

        /// <summary>
        ///     Determines if the IniDirectory field is set correctly.
        /// </summary>
        /// <returns>
        ///     Returns true if the configuration field is set correctly, and false if not.
        /// </returns>
        private static bool CheckIniDirectory()
        {
            LogWriter.LogInfo("CheckIniDirectory()");
            // File.Exists returns false for a directory path, an empty value or a path that cannot
            // be accessed, so the value must name the file itself.
            if (File.Exists(IniDirectory))
            {
                LogWriter.LogInfo("IniDirectory ixrivio6.ini file exists.");
                return true;
            }
            LogWriter.LogWarning("IniDirectory ixrivio6.ini file does not exist or is not accessible.");
            return false;
        }

        /// <summary>
        ///     Determines if the IxrivioDatabase field is set correctly.
        /// </summary>
        /// <returns>
        ///     Returns true if the configuration field is set correctly, and false if not.
        /// </returns>
        private static bool CheckIxrivioDatabase()
        {
            LogWriter.LogInfo("CheckIxrivioDatabase()");
            // The value is read only so that a missing key surfaces as an exception. Any value
            // that is present is accepted without a connection attempt.
            var ixrivioDatabase = IxrivioDatabase;
            return true;
        }

        /// <summary>
        ///     Determines if the WebUsername field is set correctly.
        /// </summary>
        /// <returns>
        ///     Returns true if the configuration field is set correctly, and false if not.
        /// </returns>
        private static bool CheckWebUsername()
        {
            LogWriter.LogInfo("CheckWebUsername()");
            // Only the key's presence is tested. An empty username is accepted.
            var webUsername = WebUsername;
            return true;
        }

        /// <summary>
        ///     Determines if the WebPassword field is set correctly.
        /// </summary>
        /// <returns>
        ///     Returns true if the configuration field is set correctly, and false if not.
        /// </returns>
        private static bool CheckWebPassword()
        {
            LogWriter.LogInfo("CheckWebPassword()");
            // Only the key's presence is tested. An empty password is accepted.
            var webPassword = WebPassword;
            return true;
        }

        /// <summary>
        ///     Determines if the WebUseSSL field is set correctly.
        /// </summary>
        /// <returns>
        ///     Returns true if the configuration field is set correctly, and false if not.
        /// </returns>
        private static bool CheckWebUseSsl()
        {
            LogWriter.LogInfo("CheckWebUseSsl()");
            try
            {
                // Reading the property performs the boolean conversion. Both exception types count
                // as an invalid value and return false instead of propagating.
                var webUseSsl = WebUseSSL;
            }
            catch (InvalidCastException)
            {
                LogWriter.LogWarning("WebUseSSL does not contain a boolean value.");
                return false;
            }
            catch (InvalidOperationException)
            {
                LogWriter.LogWarning("WebUseSSL does not contain a boolean value.");
                return false;
            }
            LogWriter.LogInfo("WebUseSSL is a valid boolean value.");
            return true;
        }

        /// <summary>
        ///     Determines if the WriteToDatabase field is set correctly.
        /// </summary>
        /// <returns>
        ///     Returns true if the configuration field is set correctly, and false if not.
        /// </returns>
        private static bool CheckWriteToDatabase(out bool? writeToDatabase)
        {
            LogWriter.LogInfo("CheckWriteToDatabase()");
            // The out parameter must be set on every path, so it starts as null and stays null
            // when the read fails.
            writeToDatabase = null;
            try
            {
                writeToDatabase = WriteToDatabase;
            }
            catch (InvalidCastException)
            {
                LogWriter.LogWarning("WriteToDatabase does not contain a boolean value.");
                return false;
            }
            catch (InvalidOperationException)
            {
                LogWriter.LogWarning("WriteToDatabase does not contain a boolean value.");
                return false;
            }
            LogWriter.LogInfo("WriteToDatabase is a valid boolean value.");
            return true;
        }

        /// <summary>
        ///     Determines if the OutputConnectionString field is set correctly.
        /// </summary>
        /// <returns>
        ///     Returns true if the configuration field is set correctly, and false if not.
        /// </returns>
        private static bool CheckOutputConnectionString()
        {
            // The setting is validated by actually opening a connection, so the check needs the
            // database to be reachable when it runs. Only SqlException is turned into false. A
            // malformed connection string raises ArgumentException when it is assigned, and that
            // exception propagates.
            LogWriter.LogInfo("CheckOutputConnectionString()");
            var connectionString = OutputConnectionString;
            try
            {
                using (var sqlConnection = new SqlConnection())
                {
                    sqlConnection.ConnectionString = connectionString;
                    sqlConnection.Open();
                    sqlConnection.Close();
                    LogWriter.LogInfo("OutputConnectionString is valid.");
                    return true;
                }
            }
            catch (SqlException)
            {
                LogWriter.LogInfo("OutputConnectionString is not valid. Could not establish a connection.");
                return false;
            }
        }

        /// <summary>
        ///     Determines if the OutputTable field is set correctly.
        /// </summary>
        /// <returns>
        ///     Returns true if the configuration field is set correctly, and false if not.
        /// </returns>
        private static bool CheckOutputTable()
        {
            LogWriter.LogInfo("CheckOutputTable()");
            var outputTable = OutputTable;
            var commandBuilder = new SqlCommandBuilder();
            // Each dotted part is trimmed, stripped of its surrounding brackets, and quoted again.
            // For example, "dbo. [Readings]" becomes "[dbo].[Readings]". QuoteIdentifier doubles
            // any "]" inside a name, which keeps each part as a single identifier in the SQL text.
            // A null setting becomes "", which produces "[]".
            var quotedTable = string.Join(".",
                (outputTable ?? string.Empty).Split('.')
                    .Select(part => commandBuilder.QuoteIdentifier(part.Trim().Trim('[', ']'))));
            try
            {
                using (var sqlConnection = new SqlConnection())
                {
                    // A second connection is opened with the same OutputConnectionString.
                    // CheckConfigFileFields runs this check only after the connection check, and
                    // both run only when WriteToDatabase is true.
                    sqlConnection.ConnectionString = OutputConnectionString;
                    sqlConnection.Open();
                    // The reader is disposed without reading any rows. A table or schema that does
                    // not exist makes ExecuteReader throw SqlException, which returns false.
                    var sqlCommand = new SqlCommand("SELECT * FROM " + quotedTable, sqlConnection);
                    using (sqlCommand.ExecuteReader())
                    {
                    }
                    sqlConnection.Close();
                    LogWriter.LogInfo("OutputTable is valid.");
                    return true;
                }
            }
            catch (SqlException)
            {
                LogWriter.LogInfo("OutputTable is not valid. Could not connect to the table name provided.");
                return false;
            }
        }

        /// <summary>
        ///     Determines if the CurrentDirectory field is set correctly.
        /// </summary>
        /// <returns>
        ///     Returns true if the configuration field is set correctly, and false if not.
        /// </returns>
        private static bool CheckCurrentDirectory()
        {
            LogWriter.LogInfo("CheckCurrentDirectory()");
            // The check requires a logs folder under the setting, not just the folder itself. For
            // example, "C:\App" becomes "C:\App//logs//". Windows accepts the repeated separators,
            // so this resolves to C:\App\logs.
            if (Directory.Exists(CurrentDirectory + "//logs//"))
            {
                LogWriter.LogInfo("CurrentDirectory directory exists.");
                return true;
            }
            LogWriter.LogWarning("CurrentDirectory directory does not exist or is not accessible.");
            return false;
        }

        /// <summary>
        ///     Determines if the LogFileDays field is set correctly.
        /// </summary>
        /// <returns>
        ///     Returns true if the configuration field is set correctly, and false if not.
        /// </returns>
        private static bool CheckLogFileDays()
        {
            LogWriter.LogInfo("CheckLogFileDays()");
            // Only the key's presence is tested. Text that is not a number, such as "ten", is
            // accepted.
            var logFileDays = LogFileDays;
            return true;
        }

        /// <summary>
        ///     Determines if the RefreshRate field is set correctly.
        /// </summary>
        /// <returns>
        ///     Returns true if the configuration field is set correctly, and false if not.
        /// </returns>
        private static bool CheckRefreshRate()
        {
            LogWriter.LogInfo("CheckRefreshRate()");
            try
            {
                var refreshRate = RefreshRate;
            }
            catch (InvalidCastException)
            {
                LogWriter.LogWarning("RefreshRate does not contain an integer value.");
                return false;
            }
            catch (InvalidOperationException)
            {
                LogWriter.LogWarning("RefreshRate does not contain an integer value.");
                return false;
            }
            LogWriter.LogInfo("RefreshRate is a valid integer value.");
            return true;
        }

        /// <summary>
        ///     Determines if the ConvertLocalSystemTime field is set correctly.
        /// </summary>
        /// <returns>
        ///     Returns true if the configuration field is set correctly, and false if not.
        /// </returns>
        private static bool CheckConvertLocalSystemTime()
        {
            LogWriter.LogInfo("CheckConvertLocalSystemTime()");
            var convertSystemTime = ConvertLocalSystemTime;
            // The match is exact and case-sensitive, so "True" or "FALSE" fails. A missing key
            // throws from the getter instead of returning false.
            if (convertSystemTime.Equals("true") || convertSystemTime.Equals("false"))
            {
                LogWriter.LogInfo("ConvertLocalSystemTime contains a valid boolean value.");
                return true;
            }
            LogWriter.LogWarning("ConvertLocalSystemTime does not contain a valid boolean value.");
            return false;
        }

        /// <summary>
        ///     Determines if the ConvertBaseSystemTime field is set correctly.
        /// </summary>
        /// <returns>
        ///     Returns true if the configuration field is set correctly, and false if not.
        /// </returns>
        private static bool CheckConvertBaseSystemTime()
        {
            LogWriter.LogInfo("CheckConvertBaseSystemTime()");
            var convertSystemTime = ConvertBaseSystemTime;
            // The same exact lowercase "true" or "false" rule applies here as for
            // ConvertLocalSystemTime.
            if (convertSystemTime.Equals("true") || convertSystemTime.Equals("false"))
            {
                LogWriter.LogInfo("ConvertBaseSystemTime contains a valid boolean value.");
                return true;
            }
            LogWriter.LogWarning("ConvertBaseSystemTime does not contain a valid boolean value.");
            return false;
        }

        /// <summary>
        ///     Determines if the TimeStampFormat field is set correctly.
        /// </summary>
        /// <returns>
        ///     Returns true if the configuration field is set correctly, and false if not.
        /// </returns>
        private static bool CheckTimeStampFormat()
        {
            LogWriter.LogInfo("CheckTimeStampFormat()");
            var dateTimeString = TimeStampFormat;
            // "Unix" is matched case-sensitively, so "unix" goes on to be tried as a DateTime
            // format string.
            if (dateTimeString.Equals("Unix"))
            {
                LogWriter.LogInfo("TimeStampFormat contains a valid format.");
                return true;
            }
            try
            {
                // Formatting the current time is used as the test. Only patterns that DateTime
                // rejects, such as an unknown single-letter standard specifier or an unclosed
                // quote, throw FormatException. Most other text formats without error, which is
                // why success still logs a warning. An empty string uses the default format and
                // passes.
                DateTime.Now.ToString(dateTimeString);
            }
            catch (FormatException e)
            {
                LogWriter.LogException("TimeStampFormat does not contain a valid format.", e);
                return false;
            }
            LogWriter.LogWarning(
                "TimeStampFormat contains a valid format. Results may not be as expected if not using a standard format.");
            return true;
        }
    }
}
