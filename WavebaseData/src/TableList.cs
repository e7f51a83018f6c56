/*
 * Keeps every configured table as an entry in a list, in the order added, and gives read access to
 * each setting by position. AddTable appends an entry with its settings fixed, and SetTableConfig
 * is the only later change, filling in the configuration file path. Each indexed method passes
 * straight through to the entry at that position, so an index outside 0 to GetCount() - 1 throws
 * from List<T>.
 */
using System.Collections.Generic;

namespace Wavebase_Data
{
    class TableList
    {
        /// <summary>
        /// One table entry. The constructor sets every setting except tableConfig, which starts
        /// empty and is filled only through SetTableConfig.
        /// </summary>
        private class Node
        {
            string serverName = "";
            string databaseName = "";
            string tableName = "";
            string dataPath = "";
            string data = "";
            string dataDelimiter = "";
            int columnCount;
            /// <summary>
            /// Stays empty until SetTableConfig is called for this entry.
            /// </summary>
            string tableConfig = "";

            string authMethod = "";
            string username = "";
            string password = "";
            string portNumber = "";
            string provider = "";
            string archiveOrDelete = "";

            /// <summary>
            /// Arguments are stored as given, without checks; null arguments replace the
            /// empty-string defaults with null.
            /// </summary>
            public Node(string serverName, string databaseName, string tableName, string dataPath, string data, string dataDelimiter, string authMethod, string username, string password, string portNumber, string provider, string archiveOrDelete, int columnCount)
            {
                this.serverName = serverName;
                this.databaseName = databaseName;
                this.tableName = tableName;
                this.dataPath = dataPath;
                this.data = data;
                this.dataDelimiter = dataDelimiter;
                this.authMethod = authMethod;
                this.username = username;
                this.password = password;
                this.portNumber = portNumber;
                this.provider = provider;
                this.archiveOrDelete = archiveOrDelete;
                this.columnCount = columnCount;
            }

            /// <summary>
            /// Replaces any earlier path; a second call overwrites the first rather than adding to
            /// it.
            /// </summary>
            public void SetTableConfig(string tableConfig)
            {
                this.tableConfig = tableConfig;
            }

            public string GetServerName()
            {
                return serverName;
            }

            public string GetDatabaseName()
            {
                return databaseName;
            }

            public string GetTableName()
            {
                return tableName;
            }

            public string GetDataPath()
            {
                return dataPath;
            }

            public string GetData()
            {
                return data;
            }

            public string GetDataDelimiter()
            {
                return dataDelimiter;
            }

            public string GetAuthMethod()
            {
                return authMethod;
            }

            public string GetUsername()
            {
                return username;
            }

            public string GetPassword()
            {
                return password;
            }

            public string GetPortNumber()
            {
                return portNumber;
            }

            public string GetTableConfig()
            {
                return tableConfig;
            }

            public string GetProvider()
            {
                return provider;
            }

            public string GetArchiveOrDelete()
            {
                return archiveOrDelete;
            }

            public int GetColumnCount()
            {
                return columnCount;
            }
        }

        /// <summary>
        /// Backing list; positions follow the order of AddTable calls and are the indexes every
        /// other method takes.
        /// </summary>
        private List<Node> myTables = new List<Node>();

        /// <summary>
        /// Appends without checking for duplicates, so the same server, database and table can
        /// appear at several indexes.
        /// </summary>
        public void AddTable(string serverName, string databaseName, string tableName, string dataPath, string data, string dataDelimiter, string authMethod, string username, string password, string portNumber, string provider, string archiveOrDelete, int columnCount)
        {
            Node newTable = new Node(serverName, databaseName, tableName, dataPath, data, dataDelimiter, authMethod, username, password, portNumber, provider, archiveOrDelete, columnCount);
            myTables.Add(newTable);
        }

        /// <summary>
        /// The only change allowed after creation; an entry must already exist at index.
        /// </summary>
        public void SetTableConfig(int index, string tableConfig)
        {
            myTables[index].SetTableConfig(tableConfig);
        }

        public string GetServerName(int index)
        {
            return myTables[index].GetServerName();
        }

        public string GetDatabaseName(int index)
        {
            return myTables[index].GetDatabaseName();
        }

        public string GetTableName(int index)
        {
            return myTables[index].GetTableName();
        }

        public string GetTableConfig(int index)
        {
            return myTables[index].GetTableConfig();
        }

        public string GetDataPath(int index)
        {
            return myTables[index].GetDataPath();
        }

        public string GetData(int index)
        {
            return myTables[index].GetData();
        }

        public string GetDataDelimiter(int index)
        {
            return myTables[index].GetDataDelimiter();
        }

        public string GetAuthMethod(int index)
        {
            return myTables[index].GetAuthMethod();
        }

        public string GetUsername(int index)
        {
            return myTables[index].GetUsername();
        }

        public string GetPassword(int index)
        {
            return myTables[index].GetPassword();
        }

        public string GetPortNumber(int index)
        {
            return myTables[index].GetPortNumber();
        }

        public string GetProvider(int index)
        {
            return myTables[index].GetProvider();
        }

        public string GetArchiveOrDelete(int index)
        {
            return myTables[index].GetArchiveOrDelete();
        }

        /// <summary>
        /// Upper bound for the index loops in Program; it grows only through AddTable.
        /// </summary>
        public int GetCount()
        {
            return myTables.Count;
        }
    }
}
