/*
 * Exercises Wavebase's CommonOperations and ErrorLogging against the files they leave in a
 * WorkFolder: the per-server INI under SQL_Servers, SQL_Server_List.txt, the TableConfiguration
 * folder and the Logs folder. Each test writes through one call and reads back through another
 * call or straight from disk, so both the API and the on-disk format are pinned down. The
 * conversion test builds a legacy INI with OldEncode, the log test switches culture around log
 * creation, and the config-file test hands the written file to WavebaseData's DataLayer to show
 * both programs agree on it.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using Wavebase_Data;
using Xunit;

namespace Wavebase.Tests
{
    /// <summary>
    /// Wavebase's CommonOperations and ErrorLogging, used in a working folder as a caller does.
    /// </summary>
    public class LibraryTests
    {
        /// <summary>
        /// xUnit builds a new instance of the test class for each test, so this instance is never
        /// shared between tests.
        /// </summary>
        private readonly CommonOperations operations = new CommonOperations();

        /// <summary>
        /// Callers pass the INI name already flattened, for example "db.host\one" becomes
        /// db_host_one.ini with both '.' and '\' turned into '_'.
        /// </summary>
        private static string Ini(WorkFolder work, string file)
        {
            return Path.Combine(work.Root, "SQL_Servers", file);
        }

        [Fact]
        public void RegisterServer_KeepsSqlPasswordEncryptedAndListsServerOnce()
        {
            using (WorkFolder work = new WorkFolder())
            {
                operations.CreateServerFile("db.host\\one", "plant", "SQL", "loader", "s3cret", "3306", "MySQL");
                operations.AddServer("db.host\\one");
                // Adding the same server a second time leaves a single line in the list.
                operations.AddServer("db.host\\one");

                Assert.True(operations.DoesFileExist("db.host\\one"));
                // With SQL authentication the INI stores the password in a form that is not the
                // plain text; GetServerConnectionParams below hands back "s3cret" decoded.
                Assert.DoesNotContain("s3cret", File.ReadAllText(Ini(work, "db_host_one.ini")));
                Assert.Equal(new[] { "db.host\\one" }, File.ReadAllLines(Path.Combine(work.Root, "SQL_Server_List.txt")));
                Assert.Equal("SQL", operations.GetAuthType("db.host\\one"));

                string user = "", password = "", port = "", provider = "", auth = "";
                // All five ref arguments are overwritten, in the order user, password, port,
                // provider, authentication.
                operations.GetServerConnectionParams("db.host\\one", ref user, ref password, ref port, ref provider, ref auth);
                Assert.Equal(new[] { "loader", "s3cret", "3306", "MySQL", "SQL" }, new[] { user, password, port, provider, auth });

                // A Windows login keeps no password.
                operations.CreateServerFile("win", "plant", "Windows", "", "unused", "1433", "SQL Server");
                // For a Windows login the key is still written, with an empty value, so reading it
                // back gives "".
                Assert.Contains("Password=", File.ReadAllLines(Ini(work, "win.ini")));
                operations.GetServerConnectionParams("win", ref user, ref password, ref port, ref provider, ref auth);
                Assert.Equal("", password);
                Assert.False(operations.DoesFileExist("other"));
                // A server with no INI reports false and a null authentication type rather than
                // throwing.
                Assert.Null(operations.GetAuthType("other"));
            }
        }

        /// <summary>
        /// The old scheme: each character plus its position, XORed with every key character, as hex.
        /// </summary>
        private static string OldEncode(string plain)
        {
            StringBuilder hex = new StringBuilder();
            for (int i = 0; i < plain.Length; i++)
            {
                // Masking with 0xFF keeps the value in one byte, so "X2" always yields two hex
                // digits and "pw12" encodes to eight characters. For 'p' at position 0: 0x70 + 1 =
                // 0x71; XOR with all five key characters together is 0x3E, giving 0x4F, written
                // "4F".
                int value = (plain[i] + i + 1) & 0xFF;
                foreach (char key in "star*")
                {
                    value ^= key;
                }
                hex.Append(value.ToString("X2"));
            }
            return hex.ToString();
        }

        [Fact]
        public void ReadOldWavebaseINI_WritesNewIniAndRenamesTableConfigurations()
        {
            using (WorkFolder work = new WorkFolder())
            {
                // The legacy keys are mapped on conversion: SQLOLEDB becomes Provider=SQL Server,
                // auServer becomes Authentication=SQL, and the DatabaseTables section becomes
                // Tables with a Database line ahead of its entries.
                string[] old = { "[Server]", "keyProvider=SQLOLEDB", "ServerName=old.srv", "Authentication=auServer", "UserID=sa",
                    "Password=" + OldEncode("pw12"), "Database=plant", "Port=1433", "[DatabaseTables]",
                    "Table0=,readings,2,C:\\data,,r.csv,comma,archive", "[LastUpdate]", "Date=1/1/2019" };
                string oldFile = work.Write("old.ini", old);
                work.Write("TableConfiguration/readings.config", "id,integer,0,No,Yes,Yes");

                // Converts the legacy file into a new INI, lists the server, renames its table
                // configurations and deletes the legacy file.
                operations.ReadOldWavebaseINI(oldFile);

                Assert.False(File.Exists(oldFile));
                string[] ini = File.ReadAllLines(Ini(work, "old_srv.ini"));
                // The sixth line, the password, is left out of both comparisons because it is
                // re-encrypted; the decoded value is checked below. The LastUpdate section does
                // not survive, since the file ends with the table line.
                Assert.Equal(new[] { "[Server]", "Provider=SQL Server", "ServerName=old.srv", "Authentication=SQL", "UserID=sa" }, ini.Take(5));
                Assert.Equal(new[] { "Database=plant", "Port=1433", "[Tables]", "Database=plant", "Table0=,readings,2,C:\\data,,r.csv,comma,archive" }, ini.Skip(6));
                Assert.Contains("old.srv", File.ReadAllLines(Path.Combine(work.Root, "SQL_Server_List.txt")));
                // A configuration named only by table is renamed to the
                // "server,database,table.config" form the rest of the code looks up.
                Assert.True(File.Exists(Path.Combine(work.Root, "TableConfiguration", "old_srv,plant,readings.config")));
                string user = "", password = "", port = "", provider = "", auth = "";
                operations.GetServerConnectionParams("old.srv", ref user, ref password, ref port, ref provider, ref auth);
                Assert.Equal("pw12", password);

                // With an INI already there, the old file is only deleted.
                old[4] = "UserID=changed";
                work.Write("old.ini", old);
                operations.ReadOldWavebaseINI(oldFile);
                Assert.False(File.Exists(oldFile));
                Assert.Equal(ini, File.ReadAllLines(Ini(work, "old_srv.ini")));
                // The server is not listed a second time either.
                Assert.Single(File.ReadAllLines(Path.Combine(work.Root, "SQL_Server_List.txt")));
            }
        }

        [Fact]
        public void AddDatabase_ListsDatabasesOfServer()
        {
            using (WorkFolder work = new WorkFolder())
            {
                operations.CreateServerFile("srv", "plant", "SQL", "u", "p", "3306", "MySQL");
                // The new database line is appended at the end of the INI, and GetDatabaseList
                // returns databases in file order; a server without an INI gives null.
                operations.AddDatabase("srv", "lab");

                Assert.Equal(new[] { "plant", "lab" }, operations.GetDatabaseList("srv"));
                Assert.Equal("Database=lab", File.ReadAllLines(Ini(work, "srv.ini")).Last());
                Assert.Null(operations.GetDatabaseList("missing"));
            }
        }

        [Fact]
        public void TableEntries_AddUpdateRemoveAndRenumber()
        {
            using (WorkFolder work = new WorkFolder())
            {
                operations.CreateServerFile("srv", "plant", "SQL", "u", "p", "3306", "MySQL");
                operations.AddDatabase("srv", "lab");
                operations.AddTable("srv", "plant", "readings", ",readings,2,/data,,r.csv,comma,archive");
                operations.AddTable("srv", "lab", "samples", ",samples,4,/lab,,s.csv,pipe,delete");
                // This table is filed under plant even though lab was added after it, as the file
                // layout asserted below shows.
                operations.AddTable("srv", "plant", "events", ",events,3,/data,,e.csv,comma,archive");

                // Each entry is the table name and the spec's third field, in file order, limited
                // to the database asked for.
                Assert.Equal(new[] { "readings,2", "events,3" }, operations.GetTableList("srv", "plant"));
                Assert.Equal(new[] { "samples,4" }, operations.GetTableList("srv", "lab"));
                // The spec is split at commas, so index 5 is the file name; a table not under that
                // database gives null.
                Assert.Equal("e.csv", operations.GetTableSpecs("srv", "plant", "events")[5]);
                Assert.Null(operations.GetTableSpecs("srv", "lab", "events"));

                // Only the data path, file name and delimiter (indices 3, 5 and 6) are replaced;
                // the other fields are kept.
                operations.UpdateTableSpecs("srv", "plant", "readings", "/new", "*.txt", "pipe");
                Assert.Equal(new[] { "", "readings", "2", "/new", "", "*.txt", "pipe", "archive" }, operations.GetTableSpecs("srv", "plant", "readings"));

                // Removing readings renumbers plant's remaining entry, so events moves from Table1
                // to Table0.
                operations.RemoveTable("srv", "plant", "readings");
                string[] ini = File.ReadAllLines(Ini(work, "srv.ini"));
                Assert.Equal(new[] { "[Tables]", "Database=plant", "Table0=,events,3,/data,,e.csv,comma,archive", "Database=lab", "Table0=,samples,4,/lab,,s.csv,pipe,delete" },
                    ini.SkipWhile(line => line != "[Tables]"));

                // Appending Table7 leaves a gap after lab's Table0; ReNumberTables closes it,
                // making it Table1.
                File.AppendAllLines(Ini(work, "srv.ini"), new[] { "Table7=,extra,1,/lab,,x.csv,comma,delete" });
                operations.ReNumberTables("srv", "lab");
                Assert.Equal("Table1=,extra,1,/lab,,x.csv,comma,delete", File.ReadAllLines(Ini(work, "srv.ini")).Last());
            }
        }

        [Fact]
        public void GetTableTemplate_PairsNamesWithSpecsOrGivesNull()
        {
            using (WorkFolder work = new WorkFolder())
            {
                // The first line gives column names, the second their type letters. "Time
                // =->Stamp" yields the text after "->", " Volt" is trimmed, "<y: F >" yields "F",
                // and "<z>" with no colon falls back to "D".
                string template = work.Write("t.txt", "Time =->Stamp, Volt,Amp", "<x:T>,<y: F >,<z>");
                List<List<string>> pairs = operations.GetTableTemplate(template);
                Assert.Equal(new[] { "Stamp|T", "Volt|F", "Amp|D" }, pairs.Select(p => string.Join("|", p)));

                // More than two lines, unequal name and spec counts, and a missing file each give
                // null.
                Assert.Null(operations.GetTableTemplate(work.Write("three.txt", "a,b", "<x:T>,<y:F>", "more")));
                Assert.Null(operations.GetTableTemplate(work.Write("uneven.txt", "a,b", "<x:T>")));
                Assert.Null(operations.GetTableTemplate(Path.Combine(work.Root, "none.txt")));
            }
        }

        [Fact]
        public void TableConfigFile_IsTheFileThatWavebaseDataReads()
        {
            using (WorkFolder work = new WorkFolder())
            {
                List<ColumnConfiguration> columns = new List<ColumnConfiguration>
                {
                    new ColumnConfiguration("volt-a", "Varchar", "5", true, false, true),
                    new ColumnConfiguration("id", "integer", "0", false, true, true),
                    new ColumnConfiguration("note", "Varchar", "10", true, false, false)
                };
                operations.CreateTableConfigFile("srv.1", "plant", "readings", columns);

                string file = operations.FindTableConfigFile("srv.1", "plant", "readings");
                Assert.EndsWith("srv_1,plant,readings.config", file);
                List<ColumnConfiguration> back = operations.ReadTableConfigFile(file);
                // The six-property round trip shows the file keeps every column setting.
                Assert.Equal(columns.Select(Describe), back.Select(Describe));
                // The '-' is stored as '_'; since the round trip compares equal, the original
                // object reports "volt_a" as well.
                Assert.Equal("volt_a", back[0].GetColumnName());

                // WavebaseData checks data against the same file: column 1 holds at most 5 characters.
                string data = work.Write("data/r.csv", "volt-a,id,note", "123456,1,x", "12,2,y");
                Wavebase_Data.DataLayer reader = new Wavebase_Data.DataLayer();
                // ReadFile drops the header, so row 1 in the error below is "123456,1,x", whose
                // first field is six characters against a length of 5.
                reader.ReadFile(data, "comma", "readings");
                reader.ReadConfigurationFile(file);
                List<string> errors = new List<string>();
                Assert.False(reader.DataCheck(ref errors, data));
                // Only the oversized value fails; the error line ends with the data file's name,
                // row and column.
                Assert.EndsWith(",r.csv, String is to long in row 1 column 1", Assert.Single(errors));

                operations.DeleteTableConfigFile("srv.1", "plant", "readings");
                // After deletion the lookup gives an empty string, as for a table that never had a
                // configuration.
                Assert.Equal("", operations.FindTableConfigFile("srv.1", "plant", "readings"));
            }
        }

        /// <summary>
        /// Flattens all six column properties into one string so whole lists can be compared with
        /// Assert.Equal.
        /// </summary>
        private static string Describe(ColumnConfiguration column)
        {
            return string.Join(",", column.GetColumnName(), column.GetColumnDataType(), column.GetColumnLength(),
                column.IsAllowNulls(), column.IsPrimaryKey(), column.IsActive());
        }

        [Fact]
        public void ErrorLog_DeletedWhenEmptyElseMovedIntoLogs()
        {
            using (WorkFolder work = new WorkFolder())
            {
                ErrorLogging empty = new ErrorLogging();
                // The log is created in the root folder, not in Logs.
                empty.CreateErrorLog();
                Assert.Single(Directory.GetFiles(work.Root, "*,Wavebase.LOG"));
                // A log with no errors is deleted rather than moved, leaving Logs empty.
                empty.CheckIfErrorFileEmpty();
                Assert.Empty(Directory.GetFiles(work.Root, "*,Wavebase.LOG"));
                Assert.Empty(work.Logs());

                // A day-first locale still names the log yyMMdd.
                CultureInfo culture = CultureInfo.CurrentCulture;
                // Only CreateErrorLog runs under the other culture, since the name is fixed there;
                // finally restores the culture for the tests that follow.
                CultureInfo.CurrentCulture = new CultureInfo("de-DE");
                ErrorLogging log = new ErrorLogging();
                try
                {
                    log.CreateErrorLog();
                }
                finally
                {
                    CultureInfo.CurrentCulture = culture;
                }
                log.AddError("12/14/2026 08:00:00", "connection refused");
                // A log holding an error is moved out of the root into Logs.
                log.CheckIfErrorFileEmpty();
                Assert.Empty(Directory.GetFiles(work.Root, "*,Wavebase.LOG"));
                string moved = Assert.Single(work.Logs());
                Assert.Matches(@"^" + DateTime.Now.ToString("yyMMdd") + @",\d{6},Wavebase\.LOG$", Path.GetFileName(moved));
                // The file holds its header and one line per AddError call, the two arguments
                // joined by a comma.
                Assert.Equal(new[] { "DateTime,ErrorType,ErrorMessage", "12/14/2026 08:00:00,connection refused" }, File.ReadAllLines(moved));
            }
        }
    }
}
