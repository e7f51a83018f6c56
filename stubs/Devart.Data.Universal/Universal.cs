// Stand-in for the Devart.Data.Universal library, which no registry serves here. It holds only
// the members that Wavebase and WavebaseData call, and hands the work on by provider: "MySQL" to
// MySqlConnector, "PostgreSQL" to Npgsql and "SQL Server" to System.Data.SqlClient. No Oracle
// client package is served, so an Oracle connection cannot be opened.
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Data.SqlClient;
using System.Text.RegularExpressions;
using MySqlConnector;
using Npgsql;

namespace Devart.Data.Universal
{
    public class UniConnection : IDisposable
    {
        private string connectionString = "";
        private string dataSource = "";
        private bool fromProperties;
        internal DbConnection Inner;

        public string Provider { get; set; } = "";
        public string UserId { get; set; } = "";
        public string Password { get; set; } = "";
        public string Database { get; set; } = "";

        /// <summary>
        /// Setting a data source makes Open build the connection from the properties, as the
        /// SQL Server branch does; setting ConnectionString goes back to the string.
        /// </summary>
        public string DataSource
        {
            get { return dataSource; }
            set { dataSource = value; fromProperties = true; }
        }

        /// <summary>
        /// "Provider=...;" picks the client; the rest is handed on as written.
        /// </summary>
        public string ConnectionString
        {
            get { return connectionString; }
            set
            {
                connectionString = value ?? "";
                fromProperties = false;
                DbConnectionStringBuilder builder = new DbConnectionStringBuilder { ConnectionString = connectionString };
                object provider;
                Provider = builder.TryGetValue("Provider", out provider) ? provider.ToString() : "";
            }
        }

        public ConnectionState State
        {
            get { return Inner == null ? ConnectionState.Closed : Inner.State; }
        }

        /// <summary>
        /// Opens a new client connection, releasing any that this one held before.
        /// </summary>
        public void Open()
        {
            Dispose();
            string clientString;
            if (fromProperties)
            {
                SqlConnectionStringBuilder sql = new SqlConnectionStringBuilder { DataSource = dataSource, UserID = UserId, Password = Password };
                if (Database.Length > 0)
                {
                    sql.InitialCatalog = Database;
                }
                clientString = sql.ConnectionString;
            }
            else
            {
                DbConnectionStringBuilder builder = new DbConnectionStringBuilder { ConnectionString = connectionString };
                builder.Remove("Provider");
                clientString = builder.ConnectionString;
            }

            if (Provider == "MySQL")
            {
                Inner = new MySqlConnection(clientString);
            }
            else if (Provider == "PostgreSQL")
            {
                Inner = new NpgsqlConnection(clientString);
            }
            else if (Provider == "SQL Server")
            {
                Inner = new SqlConnection(clientString);
            }
            else if (Provider == "Oracle")
            {
                throw new NotSupportedException("No Oracle client package is served here, so an Oracle connection cannot be opened");
            }
            else
            {
                throw new ArgumentException("Unknown provider: " + Provider);
            }
            Inner.Open();
        }

        public void Close()
        {
            if (Inner != null)
            {
                Inner.Close();
            }
        }

        public void Dispose()
        {
            if (Inner != null)
            {
                Inner.Dispose();
                Inner = null;
            }
        }
    }

    public class UniParameterCollection
    {
        internal readonly List<KeyValuePair<string, object>> Values = new List<KeyValuePair<string, object>>();

        public void AddWithValue(string name, object value)
        {
            Values.Add(new KeyValuePair<string, object>(name.TrimStart(':', '@'), value));
        }
    }

    public class UniCommand
    {
        private readonly string commandText;
        private readonly UniConnection connection;

        public UniCommand(string commandText, UniConnection connection)
        {
            this.commandText = commandText;
            this.connection = connection;
        }

        public UniParameterCollection Parameters { get; } = new UniParameterCollection();

        /// <summary>
        /// Parameters are written ":Name" in the text; every client here takes "@Name".
        /// </summary>
        private DbCommand Build()
        {
            if (connection.State != ConnectionState.Open)
            {
                throw new InvalidOperationException("The connection is not open");
            }
            DbCommand command = connection.Inner.CreateCommand();
            string text = commandText;
            foreach (KeyValuePair<string, object> value in Parameters.Values)
            {
                text = Regex.Replace(text, ":" + Regex.Escape(value.Key) + @"\b", "@" + value.Key);
                DbParameter parameter = command.CreateParameter();
                parameter.ParameterName = "@" + value.Key;
                parameter.Value = value.Value ?? DBNull.Value;
                command.Parameters.Add(parameter);
            }
            command.CommandText = text;
            return command;
        }

        public UniDataReader ExecuteReader()
        {
            return new UniDataReader(Build().ExecuteReader());
        }

        public int ExecuteNonQuery()
        {
            using (DbCommand command = Build())
            {
                return command.ExecuteNonQuery();
            }
        }
    }

    public class UniDataReader
    {
        private readonly DbDataReader reader;

        internal UniDataReader(DbDataReader reader)
        {
            this.reader = reader;
        }

        public object this[int index]
        {
            get { return reader[index]; }
        }

        public bool Read()
        {
            return reader.Read();
        }

        public void Close()
        {
            reader.Close();
        }
    }

    /// <summary>
    /// Runs a script of statements separated by ';'; the clients here take them as one batch.
    /// </summary>
    public class UniScript
    {
        private readonly UniCommand command;

        public UniScript(string script, UniConnection connection)
        {
            command = new UniCommand(script, connection);
        }

        public void Execute()
        {
            command.ExecuteNonQuery();
        }
    }
}
