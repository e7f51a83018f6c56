/*
 * Registers one database server and one table from twelve command-line arguments, in the folder
 * layout read by a separate data loader. It records the server, connects to create the database
 * and table when they are missing, then writes the table's configuration and registration entry.
 * Any exception stops the remaining steps and is logged with the current time.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Wavebase;
using Wavebase_Data;

namespace Setup
{
    /// <summary>
    /// Registers a server and one table the way Wavebase does, so that WavebaseData, started in the
    /// same folder, loads the table's data files.
    /// </summary>
    class Program
    {
        static void Main(string[] args)
        {
            // Arguments are positional, so fewer than twelve prints the expected order and returns
            // before any folder or file is created.
            if (args.Length < 12)
            {
                Console.WriteLine("Arguments: provider server port user password database table configFile dataPath dataFile delimiter archive|delete");
                return;
            }

            string provider = args[0], server = args[1], port = args[2], user = args[3], password = args[4];
            string database = args[5], table = args[6], configFile = args[7];

            Directory.CreateDirectory("SQL_Servers");
            Directory.CreateDirectory("TableConfiguration");
            Directory.CreateDirectory("Logs");

            ErrorLogging myLog = new ErrorLogging();
            myLog.CreateErrorLog();
            try
            {
                CommonOperations myOperations = new CommonOperations();
                myOperations.CreateServerFile(server, database, "SQL", user, password, port, provider);
                myOperations.AddServer(server);

                DataLayer myData = new DataLayer();
                myData.SetProvider(provider);
                myData.ServerConnect(server, "SQL", user, password, port, "");
                if (!myData.DoesDatabaseExist(database))
                {
                    myData.CreateDatabase(database);
                }

                myData.ServerConnectDB(server, "SQL", user, password, port, database, "");
                // The same column list feeds table creation, the configuration file and the column
                // count in the registration entry.
                List<ColumnConfiguration> columns = myOperations.ReadTableConfigFile(configFile);
                if (!myData.DoesTableExist(table))
                {
                    myData.CreateTable(table, columns);
                }
                // The disconnect is inside the try, so it is skipped if any earlier step throws.
                myData.ServerDisconnect();

                myOperations.CreateTableConfigFile(server, database, table, columns);
                // Entry fields: (unread), table, column count, data path, (unread), data file, delimiter, archive or delete
                myOperations.AddTable(server, database, table, "," + table + "," + columns.Count + "," + args[8] + ",," + args[9] + "," + args[10] + "," + args[11]);
            }
            catch (Exception ex)
            {
                myLog.AddError(DateTime.Now.ToString(), ex.Message);
                Console.WriteLine(ex.Message);
            }
            // Runs whether or not an error was logged.
            myLog.CheckIfErrorFileEmpty();
        }
    }
}
