/*
 * Reads a settings file into static fields when the configuration reports a "Local" setup. Load
 * fills two folder paths and four database settings from lines that start with fixed keys. It then
 * joins the database settings into one SQL Server connection string. The three public properties
 * return the results, so their values are empty strings until Load has read a file.
 */
using System;
using System.Linq;
using System.Text;
using System.IO;

namespace IniHelper
{
    public static class IniReader
    {
        /// <summary>
        /// These are exposed read-only through the properties below and are replaced only by Load.
        /// </summary>
        private static string lgrDir = string.Empty;
        private static string datDir = string.Empty;
        private static string connStr = string.Empty;

        /// <summary>
        /// These are only used to build connStr. They are kept between calls, so a key missing on a
        /// later Load keeps the earlier value.
        /// </summary>
        private static string server = string.Empty;
        private static string db = string.Empty;
        private static string user = string.Empty;
        private static string pw = string.Empty;

        private static string iniDir = string.Empty;

        private const string lgrDirFinder = "LGRFiles=";
        private const string datDirFinder = "DataFiles=";

        private const string serverFinder = "MSSQLDataSource=";
        private const string dbFinder = "MSSQLCatalog=";
        private const string userFinder = "MSSQLUser=";
        private const string pwFinder = "MSSQLPassword=";

        public static string LgrDir
        {
            get
            {
                return lgrDir;
            }
        }

        public static string DatDir
        {
            get
            {
                return datDir;
            }
        }

        public static string ConnStr
        {
            get
            {
                return connStr;
            }
        }

        public static void Load()
        {
            // For any other type, Load returns at once and every field keeps its current value,
            // which is empty on first use.
            if (!ConfigurationManager.Configuration.IxrivioType.Equals("Local"))
                return;
  
            iniDir = ConfigurationManager.Configuration.IniDirectory;
            
            // FileMode.Open throws if no file exists at that path, so the setting must name an
            // existing file, not a folder.
            using (StreamReader sr = new StreamReader(new FileStream(iniDir, FileMode.Open, FileAccess.Read), Encoding.UTF8))
            {
                string line = string.Empty;
                bool dirLgrReadDone = false;
                bool dirDatReadDone = false;
                bool serverReadDone = false;
                bool dbReadDone = false;
                bool userReadDone = false;
                bool pwReadDone = false;

                while ((line = sr.ReadLine()) != null)
                {
                    // Each key is taken from its first line that begins with it, after any leading
                    // whitespace; later lines repeating the key, and lines with other text before
                    // it such as comments, are ignored. The value is everything after the key:
                    // "  MSSQLCatalog=Sales" gives "Sales".
                    line = line.TrimStart();
                    if (!dirLgrReadDone & line.StartsWith(lgrDirFinder))
                    {
                        // The value runs from just after the key to the end of the line, so
                        // trailing spaces are kept. "LGRFiles=" on its own gives an empty string.
                        lgrDir = line.Substring(lgrDirFinder.Length, line.Length - lgrDirFinder.Length);
                        dirLgrReadDone = true;
                    }
                    if (!dirDatReadDone & line.StartsWith(datDirFinder))
                    {
                        datDir = line.Substring(datDirFinder.Length, line.Length - datDirFinder.Length);
                        dirDatReadDone = true;
                    }

                    if (!serverReadDone & line.StartsWith(serverFinder))
                    {
                        server = line.Substring(serverFinder.Length, line.Length - serverFinder.Length);
                        serverReadDone = true;
                    } 
                    if (!dbReadDone & line.StartsWith(dbFinder))
                    {
                        db = line.Substring(dbFinder.Length, line.Length - dbFinder.Length);
                        dbReadDone = true;
                    } 
                    if (!userReadDone & line.StartsWith(userFinder))
                    {
                        user = line.Substring(userFinder.Length, line.Length - userFinder.Length);
                        userReadDone = true;
                    }
                    if (!pwReadDone & line.StartsWith(pwFinder))
                    {
                        pw = line.Substring(pwFinder.Length, line.Length - pwFinder.Length);
                        pwReadDone = true;
                    }

                    // Stops reading once all six keys are found, so the rest of the file is never
                    // scanned.
                    if (dirLgrReadDone & dirDatReadDone & serverReadDone & dbReadDone & userReadDone & pwReadDone)
                        break;

                }

                    // Built even when some keys were never found; those parts take the fields'
                    // current values. With "db1", "Sales", "app" and "x" this gives "Data
                    // Source=db1;Initial Catalog=Sales;User Id=app;Password=x;".
                    connStr = "Data Source=" + server + ";Initial Catalog=" + db + ";User Id=" + user + ";Password=" + pw + ";";
            }



        }

    }
}
