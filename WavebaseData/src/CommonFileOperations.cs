/*
 * Reads a settings-and-tables listing file line by line and locates per-table configuration files
 * under the working directory. In GetTableList the connection values (server, provider,
 * authentication, user, password, port) are held in locals and overwritten whenever a matching
 * line appears. Each table line after the "[Tables]" marker takes whatever values were in effect
 * when it was reached. Each table's data path is registered with the DataPathCounts, and the table
 * is added to the TableList. GetTableConfigurationFile builds the expected config path from
 * cleaned server and database names and returns it only if the file exists.
 */
using System;
using System.Linq;
using System.IO;

namespace Wavebase_Data
{
    internal class CommonFileOperations
    {
        /// <summary>
        /// Used only by GetTableList, to turn the stored Password value into the password passed on
        /// with each table when authentication is SQL.
        /// </summary>
        private Security mySecurity = new Security();

        /// <summary>
        /// Removes the illegal chars.
        /// </summary>
        /// <param name="str">The STR.</param>
        /// <returns></returns>
        private string RemoveIllegalChars(string str) 
        {

            /*
             SQL will give server name errors when reading/writing to files if these characters are not replaced    
            */

            if(str.Contains("\\"))
            {
                // Backslash, asterisk, slash, angle brackets, colon, question mark and period each
                // become an underscore, so "host\inst.local" becomes "host_inst_local"; the
                // Contains checks only skip a Replace that would change nothing.
                str = str.Replace("\\", "_");
            }

            if (str.Contains("*"))
            {
                str = str.Replace("*", "_");
            }

            if (str.Contains("/"))
            {
                str = str.Replace("/", "_");
            }

            if (str.Contains("<"))
            {
                str = str.Replace("<", "_");
            }

            if (str.Contains(">"))
            {
                str = str.Replace(">", "_");
            }

            if (str.Contains(":"))
            {
                str = str.Replace(":", "_");
            }

            if (str.Contains("?"))
            {
                str = str.Replace("?", "_");
            }

            if (str.Contains("."))
            {
                str = str.Replace(".", "_");
            }

            return str;
        }

        /// <summary>
        /// Gets the table list.
        /// </summary>
        /// <param name="filename">The filename.</param>
        /// <param name="myCounts">My counts.</param>
        /// <param name="myTables">My tables.</param>
        public void GetTableList(string filename, DataPathCounts myCounts, TableList myTables) 
        {
            // Flips to true at the "[Tables]" line and never back, so Database and Table lines
            // above the marker are ignored, while the connection keys are read anywhere in the
            // file.
            bool addTable = false;
            string serverName = "";
            string databaseName = "";
            string pwd = "";
            string userName = "";
            string authentication = "";
            string port = "";
            string provider = "";
            string[] fileContent = File.ReadAllLines(filename);
            foreach (string currentRow in fileContent) 
            {
                // Keys are found with Contains anywhere on the line, and the value is what follows
                // the last '=', so a value containing '=' keeps only its final segment.
                if(currentRow.Contains("ServerName=") == true) 
                {
                    serverName = currentRow.Substring(currentRow.LastIndexOf('=') + 1);
                }

                if (currentRow.Contains("Provider=") == true)
                {
                    provider = currentRow.Substring(currentRow.LastIndexOf('=') + 1);
                }

                if (currentRow.Contains("Authentication=") == true)
                {
                    authentication = currentRow.Substring(currentRow.LastIndexOf('=') + 1);
                }

                if (currentRow.Contains("Password=") == true)
                {
                    // Authentication must be read before Password: if the Password line comes
                    // first, authentication is still empty here and the password is set to "".
                    if (authentication == "SQL")
                    {
                        // IndexOf rather than LastIndexOf keeps every character after the first
                        // '=', so an encoded password that itself contains '=' survives intact.
                        pwd = currentRow.Substring(currentRow.IndexOf('=') + 1);
                        pwd = mySecurity.DecryptStringAES(pwd, "YOUR_AES_PASSPHRASE");
                    }
                    else 
                    {
                        pwd = "";
                    }
                }

                if (currentRow.Contains("UserID=") == true)
                {
                    userName = currentRow.Substring(currentRow.LastIndexOf('=') + 1);
                }

                if (currentRow.Contains("Port=") == true)
                {
                    port = currentRow.Substring(currentRow.LastIndexOf('=') + 1);
                }

                if (currentRow.Contains("[Tables]") == true) 
                {
                    addTable = true;
                }

                // The "[Tables]" line itself enters this block but has no '=', so it adds nothing.
                if(addTable == true) 
                {

                    if (currentRow.Contains("Database=") == true)
                    {
                        databaseName = currentRow.Substring(currentRow.LastIndexOf('=') + 1);
                    }

                    // The value after the last '=' must split into at least eight comma fields,
                    // with field 2 an integer; fewer fields throw an index exception and a
                    // non-integer throws a format exception.
                    if (currentRow.Contains("Table") && currentRow.Contains("=") == true)
                    {
                        string[] split = currentRow.Substring(currentRow.LastIndexOf('=') + 1).Split(',');
                        // Fields 3 and 5 are joined with a backslash, so fields "D:\in" and
                        // "f.csv" give "D:\IN\F.CSV" after upper-casing, and paths differing only
                        // in case count as one.
                        string path = split[3] + "\\" + split[5];
                        myCounts.EvaluateDataPath(path.ToUpper());

                        // Each table gets the settings in effect at this line, so a later
                        // ServerName or Database line changes only the tables listed after it.
                        myTables.AddTable(serverName, databaseName, split[1], split[3], split[5], split[6], authentication, userName, pwd, port, provider, split[7], int.Parse(split[2]));

                    }

                }

            }

        }

        /// <summary>
        /// Gets the table configuration file.
        /// </summary>
        /// <param name="serverName">Name of the server.</param>
        /// <param name="databaseName">Name of the database.</param>
        /// <param name="tableName">Name of the table.</param>
        /// <returns></returns>
        public string GetTableConfigurationFile(string serverName, string databaseName, string tableName) 
        {

            // Only server and database are cleaned; the table name is used as given.
            serverName = RemoveIllegalChars(serverName);
            databaseName = RemoveIllegalChars(databaseName);

            // Server "host\inst", database "db1" and table "T" give "<current
            // dir>\TableConfiguration\host_inst,db1,T.config".
            string myFile = Directory.GetCurrentDirectory() + "\\TableConfiguration\\" + 
                serverName + "," + databaseName + "," + tableName + ".config";

            if (File.Exists(myFile) == true)
            {
                return myFile;
            }
            else 
            {
                    // A missing file yields "" instead of an exception, so callers must test for
                    // an empty result.
                    return "";
            }
        }

    }

}
