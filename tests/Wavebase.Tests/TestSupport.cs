/*
 * Gives tests two helpers. WorkFolder makes a temporary folder with the layout Wavebase reads,
 * makes it the working directory, and restores and deletes it on Dispose. Servers reads the host,
 * login and ports from environment variables with local defaults and opens raw MySqlConnector or
 * Npgsql connections. Register writes a table's server INI entry and configuration through
 * CommonOperations, so a WorkFolder should be current before it is called. RunWavebaseData then
 * starts the program in that same folder.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Diagnostics;
using System.IO;
using System.Linq;
using MySqlConnector;
using Npgsql;
using Wavebase;
using Wavebase_Data;
using Xunit;

// Both parts resolve their folders against the working directory, so tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Wavebase.Tests
{
    /// <summary>
    /// A new working folder holding SQL_Servers, TableConfiguration and Logs, made current while
    /// the test runs.
    /// </summary>
    public sealed class WorkFolder : IDisposable
    {
        /// <summary>
        /// Captured when the folder is made, so Dispose can put the working directory back.
        /// </summary>
        private readonly string previous = Directory.GetCurrentDirectory();
        /// <summary>
        /// A new GUID keeps each test's folder apart under the system temp folder.
        /// </summary>
        public readonly string Root = Path.Combine(Path.GetTempPath(), "wavebase-" + Guid.NewGuid().ToString("N"));

        public WorkFolder()
        {
            foreach (string folder in new[] { "SQL_Servers", "TableConfiguration", "Logs", "data" })
            {
                Directory.CreateDirectory(Path.Combine(Root, folder));
            }
            // Relative paths now resolve inside Root until Dispose.
            Directory.SetCurrentDirectory(Root);
        }

        public string Data
        {
            get { return Path.Combine(Root, "data"); }
        }

        /// <summary>
        /// Writes the lines under Root, making any missing parent folders, and returns the full
        /// path; an existing file is overwritten.
        /// </summary>
        public string Write(string relativePath, params string[] lines)
        {
            string path = Path.Combine(Root, relativePath);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllLines(path, lines);
            return path;
        }

        public string[] Logs()
        {
            return Directory.GetFiles(Path.Combine(Root, "Logs"));
        }

        /// <summary>
        /// Starts WavebaseData as its users do: mono in this folder, with MONO_IOMAP=all, and in
        /// the given locale when one is named.
        /// </summary>
        public string RunWavebaseData(string locale = null)
        {
            // WavebaseData.exe is looked for next to the test assembly.
            string exe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "WavebaseData.exe");
            ProcessStartInfo info = new ProcessStartInfo("mono", "\"" + exe + "\"")
            {
                WorkingDirectory = Root,
                UseShellExecute = false,
                RedirectStandardOutput = true,
                RedirectStandardError = true
            };
            info.EnvironmentVariables["MONO_IOMAP"] = "all";
            if (locale != null)
            {
                // LC_ALL overrides every locale category for the child, so its number and date
                // formatting follow the named locale.
                info.EnvironmentVariables["LC_ALL"] = locale;
            }
            using (Process process = Process.Start(info))
            {
                // Both streams go into one string so that a failing exit shows everything the
                // program printed.
                string output = process.StandardOutput.ReadToEnd() + process.StandardError.ReadToEnd();
                process.WaitForExit();
                Assert.True(process.ExitCode == 0, output);
                return output;
            }
        }

        public void Dispose()
        {
            // The working directory is moved off Root before the recursive delete removes Root and
            // everything in it.
            Directory.SetCurrentDirectory(previous);
            Directory.Delete(Root, true);
        }
    }

    /// <summary>
    /// The MariaDB and PostgreSQL servers that .ci/run starts, with its test login.
    /// </summary>
    public static class Servers
    {
        public const string TestDatabase = "wavebase_tests";

        /// <summary>
        /// An environment variable wins when it is set; otherwise the local default is used.
        /// </summary>
        private static string Setting(string name, string fallback)
        {
            return Environment.GetEnvironmentVariable(name) ?? fallback;
        }

        public static string Host
        {
            get { return Setting("WAVEBASE_DB_HOST", "localhost"); }
        }

        /// <summary>
        /// Another name of the same machine, for a second server INI.
        /// </summary>
        public static string OtherHost
        {
            get { return Setting("WAVEBASE_DB_HOST_ALIAS", "127.0.0.1"); }
        }

        public static string User
        {
            get { return Setting("WAVEBASE_DB_USER", "wavebase"); }
        }

        public static string Password
        {
            get { return Setting("WAVEBASE_DB_PASSWORD", "wavebase_pw"); }
        }

        public static string Port(string provider)
        {
            return provider == "MySQL" ? Setting("WAVEBASE_MYSQL_PORT", "3306") : Setting("WAVEBASE_PG_PORT", "5432");
        }

        private static DbConnection Open(string provider, string database)
        {
            string settings = "Host=" + Host + ";Port=" + Port(provider) + ";User Id=" + User + ";Password=" + Password + ";Database=" + database;
            // Npgsql pooling is off, so disposing the connection closes the server session at once
            // rather than leaving it idle on the database.
            DbConnection connection = provider == "MySQL" ? (DbConnection)new MySqlConnection(settings) : new NpgsqlConnection(settings + ";Pooling=false");
            connection.Open();
            return connection;
        }

        /// <summary>
        /// Runs the statements in order on one connection; the first that fails throws, and the
        /// rest are not run.
        /// </summary>
        public static void Execute(string provider, string database, params string[] statements)
        {
            using (DbConnection connection = Open(provider, database))
            {
                foreach (string statement in statements)
                {
                    using (DbCommand command = connection.CreateCommand())
                    {
                        command.CommandText = statement;
                        command.ExecuteNonQuery();
                    }
                }
            }
        }

        /// <summary>
        /// Each row's fields joined with '|'.
        /// </summary>
        public static List<string> Rows(string provider, string database, string query)
        {
            List<string> rows = new List<string>();
            using (DbConnection connection = Open(provider, database))
            using (DbCommand command = connection.CreateCommand())
            {
                command.CommandText = query;
                using (DbDataReader reader = command.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        // Fields are read by position and turned to text, so a row (1, 'a') gives
                        // "1|a"; a NULL becomes an empty field.
                        rows.Add(string.Join("|", Enumerable.Range(0, reader.FieldCount).Select(i => reader[i].ToString())));
                    }
                }
            }
            return rows;
        }

        /// <summary>
        /// Makes the shared test database if it is missing, and a new empty table in it.
        /// </summary>
        public static void NewTable(string provider, string table, string columns)
        {
            // MySQL can create the database only if it is missing in one statement. PostgreSQL's
            // CREATE DATABASE has no IF NOT EXISTS, so it first looks in pg_database while
            // connected to the database named after the user.
            if (provider == "MySQL")
            {
                Execute(provider, "", "CREATE DATABASE IF NOT EXISTS " + TestDatabase);
            }
            else if (Rows(provider, User, "SELECT 1 FROM pg_database WHERE datname = '" + TestDatabase + "'").Count == 0)
            {
                Execute(provider, User, "CREATE DATABASE " + TestDatabase);
            }
            // Dropping and recreating leaves the table empty and in the given column layout,
            // whatever a past test left.
            Execute(provider, TestDatabase, "DROP TABLE IF EXISTS " + table, "CREATE TABLE " + table + " (" + columns + ")");
        }

        /// <summary>
        /// Registers a table the way Wavebase does: the server INI with a SQL login, the table's
        /// entry and its configuration file, each column written name,type,size,nulls,key,include.
        /// </summary>
        public static void Register(string provider, string table, string dataPath, string dataFile, string delimiter, string dispose, params string[] columns)
        {
            CommonOperations operations = new CommonOperations();
            // The server file is created only when DoesFileExist reports none for Host; later
            // calls only add tables to it.
            if (!operations.DoesFileExist(Host))
            {
                operations.CreateServerFile(Host, TestDatabase, "SQL", User, Password, Port(provider), provider);
            }
            // For table t, two columns, dataPath /d, dataFile f.csv, delimiter ';' and dispose No,
            // the entry is ",t,2,/d,,f.csv,;,No".
            operations.AddTable(Host, TestDatabase, table, "," + table + "," + columns.Length + "," + dataPath + ",," + dataFile + "," + delimiter + "," + dispose);
            operations.CreateTableConfigFile(Host, TestDatabase, table, Columns(columns));
        }

        public static List<ColumnConfiguration> Columns(params string[] lines)
        {
            // Each line is split on commas, and the last three fields are true only when they are
            // exactly "Yes"; a line with fewer than six fields throws. "id,integer,0,No,Yes,Yes"
            // gives nulls false, key true and include true.
            return lines.Select(line => line.Split(','))
                .Select(f => new ColumnConfiguration(f[0], f[1], f[2], f[3] == "Yes", f[4] == "Yes", f[5] == "Yes")).ToList();
        }
    }
}
