/*
 * Wraps one Devart UniConnection to connect to SQL Server, MySQL, PostgreSQL or Oracle, list
 * databases and tables, and create or drop them by building SQL text for each provider.
 * SetProvider must be called before ServerConnect or ServerConnectDB, because the connection
 * settings and the later queries both branch on the provider string. The query methods run only
 * while the shared connection is open; otherwise they return false or an empty list. Failures in
 * them are rethrown as plain exceptions whose message names the server and, for table work, the
 * database.
 */
using System;
using System.Data;
using Devart.Data.Universal;
using Wavebase_Data;

namespace Wavebase
{
    public class DataLayer
    {
        /// <summary>
        /// The single connection every method uses. ServerConnect and ServerConnectDB configure and
        /// open it, and ServerDisconnect closes and disposes it.
        /// </summary>
        private UniConnection myConn = new UniConnection();
        /// <summary>
        /// myServer and myDatabase are set by the connect methods and are read only to build error
        /// messages.
        /// </summary>
        private string myServer = "";
        private string myDatabase = "";
        /// <summary>
        /// Compared by exact string against "SQL Server", "MySQL", "PostgreSQL" and "Oracle". Any
        /// other value, including the empty default, matches no branch, so SQL-authentication
        /// settings are left untouched and the list queries stay empty.
        /// </summary>
        private string provider = "";

        public DataLayer() { }

        public void SetProvider(string provider)
        {
            this.provider = provider;
        }

        /// <summary>
        /// Opens the shared connection without choosing a database. SQL Server with SQL
        /// authentication is set through the Provider, DataSource, UserId and Password properties,
        /// while the other providers get a whole connection string. Windows authentication always
        /// builds a SQL Server integrated-security string, whatever the provider. Returns whether
        /// the state is Open after Open; any exception, including one from a null portNumber on the
        /// SQL Server paths, is replaced by a new one carrying only the original message.
        /// </summary>
        public bool ServerConnect(string serverName, string authMethod, string username, string password, string portNumber, string serviceName)
        {
            try
            {
                myServer = serverName;

                if (authMethod == "SQL")
                {
                    if (provider == "SQL Server")
                    {
                        myConn.Provider = "SQL Server";
                        // SQL Server takes the port after a comma in the data source. Server
                        // "db01" with port "1433" gives "db01,1433", and an empty port leaves just
                        // "db01".
                        myConn.DataSource = serverName + (portNumber.Length > 0 ? "," + portNumber : "");
                        myConn.UserId = username;
                        myConn.Password = password;
                    }
                    else if (provider == "MySQL")
                    {
                        myConn.ConnectionString = "Provider=MySQL;Host=" + serverName + ";User Id=" + username + ";Password=" + password + ";Port=" + portNumber;
                    }
                    else if (provider == "PostgreSQL")
                    {
                        myConn.ConnectionString = "Provider=PostgreSQL;Host=" + serverName + ";User Id=" + username + ";Password=" + password + ";Port=" + portNumber;
                    }
                    else if (provider == "Oracle")
                    {
                        myConn.ConnectionString = "Provider=Oracle;Data Source=" + serverName + ";User Id=" + username + ";Password=" + password + ";Port=" + portNumber;
                    }
                } 
                
                // Checked separately from the SQL branch. An authMethod that is neither value
                // reaches Open with whatever settings the connection already holds.
                if (authMethod == "Windows")
                {
                    myConn.ConnectionString = "Provider=SQL Server;Data Source=" + serverName + (portNumber.Length > 0 ? "," + portNumber : "") + ";Integrated security=true";
                }

                myConn.Open();

                if (myConn.State == ConnectionState.Open)
                {
                    return true;
                }
                return false;
            }
            catch(Exception ex)
            {
                throw new Exception("Exception detected while attempting to connect to " + serverName + ", exception message: " + ex.Message);
            }
        }

        /// <summary>
        /// Works like ServerConnect but also selects a database. It records the name for error
        /// messages and passes it as the Database property or key, except on the Oracle path, whose
        /// string has no database entry.
        /// </summary>
        public bool ServerConnectDB(string serverName, string authMethod, string username, string password, string portNumber, string database, string serviceName)
        {
            try
            {
                myServer = serverName;
                myDatabase = database;

                if (authMethod == "SQL")
                {
                    if (provider == "SQL Server")
                    {
                        myConn.Provider = "SQL Server";
                        myConn.DataSource = serverName + (portNumber.Length > 0 ? "," + portNumber : "");
                        myConn.UserId = username;
                        myConn.Password = password;
                        myConn.Database = database;
                    }
                    else if (provider == "MySQL")
                    {
                        myConn.ConnectionString = "Provider=MySQL;Host=" + serverName + ";User Id=" + username + ";Password=" + password + ";Port=" + portNumber + ";Database=" + database;
                    }
                    else if (provider == "PostgreSQL")
                    {
                        myConn.ConnectionString = "Provider=PostgreSQL;Host=" + serverName + ";User Id=" + username + ";Password=" + password + ";Port=" + portNumber + ";Database=" + database;
                    }
                    else if (provider == "Oracle")
                    {
                        myConn.ConnectionString = "Provider=Oracle;Data Source=" + serverName + ";User Id=" + username + ";Password=" + password + ";Port=" + portNumber;
                    }
                }

                if (authMethod == "Windows")
                {
                    // The Windows path also appends the Database key, so this always targets SQL
                    // Server with the chosen database.
                    myConn.ConnectionString = "Provider=SQL Server;Data Source=" + serverName + (portNumber.Length > 0 ? "," + portNumber : "") + ";Integrated security=true;Database=" + database;
                }

                myConn.Open();

                if (myConn.State == ConnectionState.Open)
                {
                    return true;
                }
                return false;
            }
            catch (Exception ex)
            {
                throw new Exception("Exception detected while attempting to connect to " + serverName + ", exception message: " + ex.Message);
            }
        }

        /// <summary>
        /// Runs a catalog query for the provider and collects the first column of every row as
        /// text. On Oracle the query reads user names from ALL_USERS, and those are returned in the
        /// same list. Returns an empty list when the connection is not open.
        /// </summary>
        public System.Collections.Generic.List<string> GetDatabaseList()
        {
            try
            {
                string query = "";

                if(provider == "SQL Server")
                {
                    query = "SELECT name from sys.databases";
                } 
                else if(provider == "MySQL")
                {
                    query = "SHOW Databases";
                }
                else if(provider == "PostgreSQL")
                {
                    query = "SELECT datname FROM pg_database;";
                }
                else if(provider == "Oracle")
                {
                    query = "SELECT USERNAME FROM ALL_USERS ORDER BY USERNAME";
                }

                System.Collections.Generic.List<string> databaseList = new System.Collections.Generic.List<string>();

                if (myConn.State == ConnectionState.Open)
                {
                    // The reader is closed in the finally block, so it is released even when
                    // reading throws.
                    UniDataReader dr = new UniCommand(query, myConn).ExecuteReader();
                    try
                    {
                        while (dr.Read())
                        {
                            databaseList.Add(dr[0].ToString());
                        }
                    }
                    finally
                    {
                        // Always call Close when done reading.
                        dr.Close();
                    }
                }
                return databaseList;
            }
            catch (Exception ex)
            {
                throw new Exception("Exception detected while getting list of databases in " + myServer + ", exception message: " + ex.Message);
            }
        }

        /// <summary>
        /// Returns true when the name is present in the list and false when it is absent. The
        /// comparison is exact and case-sensitive.
        /// </summary>
        public bool DoesDatabaseExist(string database)
        {
            // Fetches the whole list on every call, so a closed connection gives false. Errors
            // from GetDatabaseList arrive already wrapped and are wrapped again, so both prefixes
            // appear in the message.
            try
            {
                if (GetDatabaseList().Contains(database))
                {
                    return true;
                }
                return false;
            } 
            catch(Exception ex)
            {
                throw new Exception("Exception detected while checking if database exists in " + myServer + ", exception message: " + ex.Message);
            }
        }

        /// <summary>
        /// Dispatches on provider. PostgreSQL shares the MySQL helper, where QuoteIdentifier
        /// switches to double quotes. Oracle and unknown providers create nothing and return false.
        /// </summary>
        public bool CreateDatabase(string database)
        {
            bool returnValue = false;
            if (provider == "SQL Server")
            {
               returnValue = CreateSQLServerDatabase(database);
            }
            else if (provider == "MySQL")
            {
                returnValue = CreateMySQLDatabase(database);
            }
            else if (provider == "PostgreSQL")
            {
                returnValue = CreateMySQLDatabase(database);
            }

            return returnValue;
        }

        /// <summary>
        /// Returns false when the connection is closed and nothing was executed.
        /// </summary>
        private bool CreateMySQLDatabase(string database)
        {
            try
            {
                // QuoteIdentifier gives `my db` on MySQL and "my db" on PostgreSQL. A backtick or
                // double quote inside the name is doubled.
                string query = "CREATE DATABASE " + QuoteIdentifier(database);

                if (myConn.State == ConnectionState.Open)
                {
                    UniCommand cmd = new UniCommand(query, myConn);
                    cmd.ExecuteNonQuery();
                    return true;
                }
                return false;
            }
            catch(Exception ex)
            {
                throw new Exception("Exception detected while creating database in " + myServer + ", exception message: " + ex.Message);
            }
        }

        /// <summary>
        /// Doubles closing brackets so a name can sit inside [ ]: "a]b" becomes "a]]b". It adds no
        /// brackets itself, and a null name becomes empty.
        /// </summary>
        private static string QuoteName(string name)
        {
            return (name ?? "").Replace("]", "]]");
        }

        /// <summary>
        /// Chooses the quote style from provider: backticks for MySQL, brackets for SQL Server, and
        /// double quotes for every other value. The closing quote character is doubled inside the
        /// name, so "odd`name" on MySQL becomes `odd``name`.
        /// </summary>
        private string QuoteIdentifier(string name)
        {
            name = name ?? "";
            if (provider == "MySQL")
            {
                return "`" + name.Replace("`", "``") + "`";
            }
            if (provider == "SQL Server")
            {
                return "[" + QuoteName(name) + "]";
            }
            return "\"" + name.Replace("\"", "\"\"") + "\"";
        }

        /// <summary>
        /// Creates the database, then applies fixed file sizes and options in four more commands,
        /// in this order: resize data file, resize log file, set options, set scoped configuration.
        /// Each step runs only after the previous one succeeded. A failure part way leaves the
        /// database created with only the earlier steps applied, and its exception is wrapped by
        /// the inner catch and again by the outer one.
        /// </summary>
        private bool CreateSQLServerDatabase(string database)
        {
            try
            {
                // fileName goes inside an N'...' literal, so single quotes are doubled; "a'b"
                // gives "a''b". It is taken from the raw name, before bracket escaping.
                string fileName = (database ?? "").Replace("'", "''");
                database = QuoteName(database);

                string query = "CREATE DATABASE [" + database + "];";

                if (myConn.State == ConnectionState.Open)
                {
                    UniCommand cmd = new UniCommand(query, myConn);

                    try
                    {
                        cmd.ExecuteNonQuery();

                        // The logical names used here, the database name and that name plus _log,
                        // match what SQL Server assigns when CREATE DATABASE has no file list.
                        // Data is set to 512 MB and the log to 256 MB, both growing in 65536 KB
                        // (64 MB) steps.
                        query = "ALTER DATABASE [" + database + "] MODIFY FILE ( NAME = N'" + fileName + "', SIZE = 512MB, MAXSIZE = UNLIMITED, FILEGROWTH = 65536KB )";
                        cmd = new UniCommand(query, myConn);
                        cmd.ExecuteNonQuery();

                        query = "ALTER DATABASE [" + database + "] MODIFY FILE ( NAME = N'" + fileName + "_log', SIZE = 256MB, MAXSIZE = UNLIMITED, FILEGROWTH = 65536KB )";
                        cmd = new UniCommand(query, myConn);
                        cmd.ExecuteNonQuery();

                        // All option statements are joined with spaces into one batch and sent as
                        // a single command.
                        query = "ALTER DATABASE [" + database + "]  SET COMPATIBILITY_LEVEL = 130 ";
                        query += "ALTER DATABASE [" + database + "]  SET ANSI_NULL_DEFAULT OFF ";
                        query += "ALTER DATABASE [" + database + "]  SET ANSI_NULLS OFF ";
                        query += "ALTER DATABASE [" + database + "]  SET ANSI_PADDING OFF ";
                        query += "ALTER DATABASE [" + database + "]  SET ANSI_WARNINGS OFF ";
                        query += "ALTER DATABASE [" + database + "]  SET ARITHABORT OFF ";
                        query += "ALTER DATABASE [" + database + "]  SET AUTO_CLOSE OFF ";
                        query += "ALTER DATABASE [" + database + "]  SET AUTO_SHRINK OFF ";
                        query += "ALTER DATABASE [" + database + "]  SET AUTO_CREATE_STATISTICS ON(INCREMENTAL = OFF) ";
                        query += "ALTER DATABASE [" + database + "]  SET AUTO_UPDATE_STATISTICS ON ";
                        query += "ALTER DATABASE [" + database + "]  SET CURSOR_CLOSE_ON_COMMIT OFF ";
                        query += "ALTER DATABASE [" + database + "]  SET CURSOR_DEFAULT  GLOBAL ";
                        query += "ALTER DATABASE [" + database + "]  SET CONCAT_NULL_YIELDS_NULL OFF ";
                        query += "ALTER DATABASE [" + database + "]  SET NUMERIC_ROUNDABORT OFF ";
                        query += "ALTER DATABASE [" + database + "]  SET QUOTED_IDENTIFIER OFF ";
                        query += "ALTER DATABASE [" + database + "]  SET RECURSIVE_TRIGGERS OFF ";
                        query += "ALTER DATABASE [" + database + "]  SET  DISABLE_BROKER ";
                        query += "ALTER DATABASE [" + database + "]  SET AUTO_UPDATE_STATISTICS_ASYNC OFF ";
                        query += "ALTER DATABASE [" + database + "]  SET DATE_CORRELATION_OPTIMIZATION OFF ";
                        query += "ALTER DATABASE [" + database + "]  SET PARAMETERIZATION SIMPLE ";
                        query += "ALTER DATABASE [" + database + "]  SET READ_COMMITTED_SNAPSHOT OFF ";
                        query += "ALTER DATABASE [" + database + "]  SET  READ_WRITE ";
                        query += "ALTER DATABASE [" + database + "]  SET RECOVERY SIMPLE ";
                        query += "ALTER DATABASE [" + database + "]  SET  MULTI_USER ";
                        query += "ALTER DATABASE [" + database + "]  SET PAGE_VERIFY CHECKSUM ";
                        query += "ALTER DATABASE [" + database + "]  SET TARGET_RECOVERY_TIME = 60 SECONDS ";
                        query += "ALTER DATABASE [" + database + "]  SET DELAYED_DURABILITY = DISABLED ";
                        cmd = new UniCommand(query, myConn);
                        cmd.ExecuteNonQuery();

                        // USE comes first because database scoped configuration applies to the
                        // current database. It also changes the session's database, so later
                        // commands on the shared connection, such as CreateTable or GetTablesList,
                        // run in the new database.
                        query = "USE [" + database + "] ";
                        query += "ALTER DATABASE SCOPED CONFIGURATION SET LEGACY_CARDINALITY_ESTIMATION = Off; ";
                        query += "ALTER DATABASE SCOPED CONFIGURATION FOR SECONDARY SET LEGACY_CARDINALITY_ESTIMATION = Primary; ";
                        query += "ALTER DATABASE SCOPED CONFIGURATION SET MAXDOP = 0; ";
                        query += "ALTER DATABASE SCOPED CONFIGURATION FOR SECONDARY SET MAXDOP = PRIMARY; ";
                        query += "ALTER DATABASE SCOPED CONFIGURATION SET PARAMETER_SNIFFING = On; ";
                        query += "ALTER DATABASE SCOPED CONFIGURATION FOR SECONDARY SET PARAMETER_SNIFFING = Primary; ";
                        query += "ALTER DATABASE SCOPED CONFIGURATION SET QUERY_OPTIMIZER_HOTFIXES = Off; ";
                        query += "ALTER DATABASE SCOPED CONFIGURATION FOR SECONDARY SET QUERY_OPTIMIZER_HOTFIXES = Primary; ";
                        cmd = new UniCommand(query, myConn);
                        cmd.ExecuteNonQuery();

                        return true;
                    }
                    catch(Exception ex)
                    {
                        throw new Exception("Exception detected while creating database in " + myServer + ", exception message: " + ex.Message);
                    }
                }
                // Reached when the connection is not open; nothing is created.
                return false;
            }
            catch (Exception ex)
            {
                throw new Exception("Exception detected while creating database in " + myServer + ", exception message: " + ex.Message);
            }          
        }

        /// <summary>
        /// Lists table names through the first column of a query chosen by provider, and returns an
        /// empty list when the connection is not open. Only the PostgreSQL query filters, keeping
        /// base tables of the public schema. The SQL Server query returns every entry of
        /// information_schema.tables in the current database, and Oracle's all_tables covers every
        /// table visible to the user, across schemas.
        /// </summary>
        private System.Collections.Generic.List<string> GetTablesList()
        {
            try
            {
                System.Collections.Generic.List<string> tableList = new System.Collections.Generic.List<string>();
                string query = "";

                if (provider == "SQL Server")
                {
                    query = "SELECT TABLE_NAME FROM information_schema.tables;";
                }
                else if(provider == "MySQL")
                {
                    query = "SHOW TABLES";
                }
                else if(provider == "PostgreSQL")
                {
                    query = "SELECT table_name FROM information_schema.tables WHERE table_schema = 'public' AND table_type = 'BASE TABLE';";
                }
                else if (provider == "Oracle")
                {
                    query = "SELECT table_name FROM all_tables";
                }

                if (myConn.State == ConnectionState.Open)
                {
                    UniDataReader dr = new UniCommand(query, myConn).ExecuteReader();
                    try
                    {
                        while (dr.Read())
                        {
                           tableList.Add(dr[0].ToString());
                        }
                    }
                    finally
                    {
                        dr.Close();
                    }
                }
                return tableList;
            }
            catch (Exception ex)
            {
                throw new Exception("Exception detected while getting table list in " + myServer + ", " + myDatabase + ", exception message: " + ex.Message);
            }
        }

        /// <summary>
        /// The result follows the same convention as DoesDatabaseExist: true means the
        /// name was found.
        /// </summary>
        public bool DoesTableExist(string tableName)
        {
            // Runs the full table listing on every call, so a closed connection yields false. The
            // comparison is exact and case-sensitive.
            try
            {
                if (GetTablesList().Contains(tableName))
                {
                    return true;
                }
                return false;
            }
            catch (Exception ex)
            {
                throw new Exception("Exception detected while checking if table exists in " + myServer + ", " + myDatabase + ", exception message: " + ex.Message);
            }
        }

        /// <summary>
        /// Dispatches like CreateDatabase. PostgreSQL reuses the MySQL builder with double-quoted
        /// identifiers, and Oracle or any other provider returns false without running anything.
        /// </summary>
        public bool CreateTable(string tableName, System.Collections.Generic.List<ColumnConfiguration> tableConfiguration)
        {
            bool returnValue = false;
            if (provider == "SQL Server")
            {
                returnValue = CreateSQLServerTable(tableName, tableConfiguration);
            }
            else if (provider == "MySQL")
            {
                returnValue = CreateMySQLTable(tableName, tableConfiguration);
            }
            else if (provider == "PostgreSQL")
            {
                returnValue = CreateMySQLTable(tableName, tableConfiguration);
            }

            return returnValue;
        }

        /// <summary>
        /// Builds one CREATE TABLE statement. Each column gets its quoted name and lowercased type,
        /// a length only when the type is exactly "Varchar", and NOT NULL when nulls are not
        /// allowed. Key columns then go into a constraint named PK_ plus the table name.
        /// </summary>
        private bool CreateMySQLTable(string tableName, System.Collections.Generic.List<ColumnConfiguration> tableConfiguration)
        {
            try
            {
                string query = "CREATE TABLE " + QuoteIdentifier(tableName) + " (";

                foreach (ColumnConfiguration column in tableConfiguration)
                {
                    if (column.GetColumnDataType() == "Varchar")
                    {
                        query += QuoteIdentifier(column.GetColumnName()) + " " + column.GetColumnDataType().ToLower() + "(" + column.GetColumnLength() + ")";
                    }
                    else
                    {
                        query += QuoteIdentifier(column.GetColumnName()) + " " + column.GetColumnDataType().ToLower();
                    }
                    if (!column.IsAllowNulls())
                    {
                        query += " NOT NULL, ";
                    }
                    else
                    {
                        query += ", ";
                    }
                }

                // With id int (key, not null) and name Varchar 50 (nullable) on MySQL, the text at
                // this point reads "CREATE TABLE `t` (`id` int NOT NULL, `name` varchar(50),
                // CONSTRAINT `PK_t` PRIMARY KEY (`id`," before the trim.
                query += "CONSTRAINT " + QuoteIdentifier("PK_" + tableName) + " PRIMARY KEY (";
                foreach (ColumnConfiguration column in tableConfiguration)
                {
                    if (column.IsPrimaryKey())
                    {
                        query += QuoteIdentifier(column.GetColumnName()) + ",";
                    }
                }
                // Drops the trailing comma after the last key column, or the constraint when no
                // column is a key.
                query = query.EndsWith(",") ? query.Remove(query.Length - 1, 1) + ")" : query.Remove(query.LastIndexOf(", CONSTRAINT"));
                // With a key the example ends "PRIMARY KEY (`id`));", and without one it ends
                // "`name` varchar(50));". An empty column list has no ", CONSTRAINT", so
                // LastIndexOf gives -1 and the Remove above throws, which the catch wraps.
                query += ");";

                if (myConn.State == ConnectionState.Open)
                {
                    UniCommand cmd = new UniCommand(query, myConn);
                    cmd.ExecuteNonQuery();
                    return true;
                }
            }
            catch (Exception ex)
            {
                throw new Exception("Exception detected while creating table in " + myServer + ", " + myDatabase + ", exception message: " + ex.Message);
            }
            // Reached only when the connection is not open.
            return false;
        }

        /// <summary>
        /// Builds a T-SQL CREATE TABLE in the dbo schema with names escaped by QuoteName inside
        /// brackets. Types are bracketed and lowercased, Varchar gets its length, and each column
        /// is marked NULL or NOT NULL explicitly. Key columns form a clustered constraint named PK_
        /// plus the table name.
        /// </summary>
        private bool CreateSQLServerTable(string tableName, System.Collections.Generic.List<ColumnConfiguration> tableConfiguration)
        {
            try
            {
                // Escaped once here and reused for both the table name and the constraint name.
                tableName = QuoteName(tableName);

                string query = "CREATE TABLE [dbo].[" + tableName + "](";

                foreach (ColumnConfiguration column in tableConfiguration)
                {
                    if (column.GetColumnDataType() == "Varchar")
                    {
                        query += "[" + QuoteName(column.GetColumnName()) + "] [" + column.GetColumnDataType().ToLower() + "] (" + column.GetColumnLength() + ") ";
                    }
                    else
                    {
                        query += "[" + QuoteName(column.GetColumnName()) + "] [" + column.GetColumnDataType().ToLower() + "] ";
                    }
                    if (column.IsAllowNulls())
                    {
                        query += "NULL, ";
                    }
                    else
                    {
                        query += "NOT NULL, ";
                    }
                }

                // With key column id of type int, the text at this point reads "CREATE TABLE
                // [dbo].[t]([id] [int] NOT NULL, CONSTRAINT [PK_t] PRIMARY KEY CLUSTERED ([id]
                // ASC, ".
                query += "CONSTRAINT [PK_" + tableName + "] PRIMARY KEY CLUSTERED (";
                foreach (ColumnConfiguration column in tableConfiguration)
                {
                    if (column.IsPrimaryKey())
                    {
                        query += "[" + QuoteName(column.GetColumnName()) + "] ASC, ";
                    }
                }
                // Each key column ends with ", ". Removing one character at Length-2 drops the
                // comma and keeps the space, for example "[id] ASC, " becomes "[id] ASC ". With no
                // key column the constraint is dropped.
                if (!query.EndsWith(", "))
                {
                    // Without a key column, "[id] [int] NOT NULL, CONSTRAINT [PK_t] PRIMARY KEY
                    // CLUSTERED (" is cut back to "[id] [int] NOT NULL" and closed with ")
                    // ON[PRIMARY]". With no columns at all LastIndexOf returns -1 and Remove
                    // throws.
                    query = query.Remove(query.LastIndexOf(", CONSTRAINT")) + ") ON[PRIMARY]";
                }
                else
                {
                    query = query.Remove(query.Length - 2, 1);

                    // The first ")" closes the key list, the ")" after ON [PRIMARY] closes the
                    // column list, and the final ON[PRIMARY] places the table.
                    query += ")WITH (PAD_INDEX = OFF, STATISTICS_NORECOMPUTE = OFF, IGNORE_DUP_KEY = OFF, ALLOW_ROW_LOCKS = ON, ALLOW_PAGE_LOCKS = ON) ON [PRIMARY]) ON[PRIMARY]";
                }

                if (myConn.State == ConnectionState.Open)
                {
                    UniCommand cmd = new UniCommand(query, myConn);
                    cmd.ExecuteNonQuery();
                    return true;
                }
                return false;
            }
            catch (Exception ex)
            {
                throw new Exception("Exception detected while creating table in " + myServer + ", " + myDatabase + ", exception message: " + ex.Message);
            }
        }

        /// <summary>
        /// Drops the named table in the current database using the provider's quoting. A missing
        /// table makes the command fail, and that error is wrapped. Returns false without running
        /// anything when the connection is closed.
        /// </summary>
        public bool RemoveSQLTable(string tableName)
        {
            try
            {
                string query = "drop table " + QuoteIdentifier(tableName);

                if (myConn.State == ConnectionState.Open)
                {
                    UniCommand cmd = new UniCommand(query, myConn);
                    cmd.ExecuteNonQuery();
                    return true;
                }
                return false;
            }
            catch (Exception ex)
            {
                throw new Exception("Exception detected while removing table in " + myServer + ", " + myDatabase + ", exception message: " + ex.Message);
            }
        }

        /// <summary>
        /// Has no catch, so an error from Close or Dispose reaches the caller unwrapped.
        /// </summary>
        public void ServerDisconnect()
        {
            myConn.Close();
            myConn.Dispose();
        }
    }
}
