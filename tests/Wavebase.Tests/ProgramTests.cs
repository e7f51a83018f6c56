/*
 * Runs WavebaseData end to end as a separate process: each test creates tables on the live MySQL
 * or PostgreSQL servers through Servers, writes data files and registrations into a WorkFolder,
 * runs the program once or twice, then checks the loaded rows with SQL, where the files went, and
 * the Logs folder. Servers.Rows gives each result row as one string with '|' between columns and
 * empty text for NULL, as the comparisons show. An empty Logs folder after a run means nothing was
 * logged; a test that expects failures reads the single log file and looks for each message.
 */
using System;
using System.IO;
using System.Linq;
using Xunit;

namespace Wavebase.Tests
{
    /// <summary>
    /// WavebaseData started as a process on a folder that Wavebase set up, loading into the
    /// servers that .ci/run starts. PostgreSQL folds WavebaseData's unquoted names to lower case.
    /// </summary>
    public class ProgramTests
    {
        private const string Db = Servers.TestDatabase;
        /// <summary>
        /// Configuration lines give name, type, length, allow nulls and primary key, followed by
        /// one more flag; the checks test below relies on the fourth and fifth fields.
        /// </summary>
        private static readonly string[] NameColumns = { "id,integer,0,No,Yes,Yes", "name,Varchar,10,Yes,No,Yes" };

        [Theory]
        [InlineData("MySQL")]
        [InlineData("PostgreSQL")]
        public void LoadsDelimitedTextIntoTable(string provider)
        {
            using (WorkFolder work = new WorkFolder())
            {
                Servers.NewTable(provider, "d2_readings", "id integer primary key, day date, name varchar(10)");
                // The header matches the table's column names; the quoted "a|b" must stay one
                // field despite the pipe delimiter, and row 2 leaves day empty.
                work.Write("data/r1.csv", "id|day|name", "1|2024-03-07|\"a|b\"", "2||plain");
                Servers.Register(provider, "d2_readings", work.Data, "r1.csv", "pipe", "archive", NameColumns[0], "day,date,0,Yes,No,Yes", NameColumns[1]);

                work.RunWavebaseData();

                // An empty value of a nullable date is loaded as NULL.
                Assert.Equal(new[] { "1|2024-03-07|\"a|b\"", "2|NULL|plain" },
                    Servers.Rows(provider, Db, "SELECT id, COALESCE(CAST(day AS CHAR(10)), 'NULL'), name FROM d2_readings ORDER BY id"));
                // With "archive" the loaded file is moved into an Archive folder under the data
                // path.
                Assert.True(File.Exists(Path.Combine(work.Data, "Archive", "r1.csv")));
                Assert.Empty(work.Logs());
            }
        }

        [Fact]
        public void TablesOfOneDatabaseNameOnTwoServersLoadIntoEachServer()
        {
            using (WorkFolder work = new WorkFolder())
            {
                CommonOperations operations = new CommonOperations();
                // Both servers share the database name Db, so only the server name tells the two
                // registrations apart.
                string[] hosts = { Servers.Host, Servers.OtherHost }, providers = { "MySQL", "PostgreSQL" };
                for (int i = 0; i < 2; i++)
                {
                    string table = "d2_server" + i;
                    Servers.NewTable(providers[i], table, "id integer primary key, name varchar(10)");
                    // Each server gets its own INI with the port that fits its provider.
                    operations.CreateServerFile(hosts[i], Db, "SQL", Servers.User, Servers.Password, Servers.Port(providers[i]), providers[i]);
                    // The spec puts the data path in field 3 and the file name s0.csv or s1.csv in
                    // field 5.
                    operations.AddTable(hosts[i], Db, table, "," + table + ",2," + work.Data + ",,s" + i + ".csv,comma,archive");
                    operations.CreateTableConfigFile(hosts[i], Db, table, Servers.Columns(NameColumns));
                    work.Write("data/s" + i + ".csv", "id,name", i + ",n" + i);
                }

                work.RunWavebaseData();

                Assert.Equal(new[] { "0|n0" }, Servers.Rows("MySQL", Db, "SELECT id, name FROM d2_server0"));
                // Each row lands only on its own server; each query reads just that server's
                // table.
                Assert.Equal(new[] { "1|n1" }, Servers.Rows("PostgreSQL", Db, "SELECT id, name FROM d2_server1"));
                Assert.Empty(work.Logs());
            }
        }

        [Fact]
        public void UploadsOnlyRowsThatPassTheChecksAndLogsEachFailure()
        {
            using (WorkFolder work = new WorkFolder())
            {
                Servers.NewTable("MySQL", "d3_checks", "id integer primary key, req varchar(5), name varchar(4), ratio float, at time, day date, stamp datetime");
                // Row numbers in the log count data rows from 1. Row 1 passes with month-first
                // dates; row 2 repeats id 1; row 3's name has 6 characters against 4; row 4's
                // ratio and row 5's id are not numeric; row 6's time lacks seconds; row 7 leaves a
                // not-null column empty; row 8 passes; row 9 has an unreadable date.
                work.Write("data/r.csv", "id,req,name,ratio,at,day,stamp",
                    "1,r,ab,1.5,10:00:00,3/7/2024,3/7/2024 13:05:09",
                    "1,r,cd,2,10:00:00,2024-03-08,2024-03-08 10:00:00",
                    "3,r,abcdef,1,10:00:00,2024-03-08,2024-03-08 10:00:00",
                    "4,r,ab,x1,10:00:00,2024-03-08,2024-03-08 10:00:00",
                    "x5,r,ab,1,10:00:00,2024-03-08,2024-03-08 10:00:00",
                    "6,r,ab,1,10:00,2024-03-08,2024-03-08 10:00:00",
                    "7,,ab,1,10:00:00,2024-03-08,2024-03-08 10:00:00",
                    "8,r,ab,1,10:00:00,2024-03-09,2024-03-09 11:00:00",
                    "9,r,ab,1,10:00:00,not a date,2024-03-09 11:00:00");
                Servers.Register("MySQL", "d3_checks", work.Data, "r.csv", "comma", "archive", "id,integer,0,No,Yes,Yes", "req,Varchar,5,No,No,Yes",
                    "name,Varchar,4,Yes,No,Yes", "ratio,float,0,Yes,No,Yes", "at,time,0,Yes,No,Yes", "day,date,0,Yes,No,Yes", "stamp,datetime,0,Yes,No,Yes");
                // A table with no key column takes every row.
                Servers.NewTable("MySQL", "d3_nokey", "id integer, name varchar(4)");
                // Both rows share id 1, but with no key column in its configuration no duplicate
                // check applies, so both load and nothing about k.csv is logged.
                work.Write("data/k.csv", "id,name", "1,a", "1,b");
                Servers.Register("MySQL", "d3_nokey", work.Data, "k.csv", "comma", "archive", "id,integer,0,No,No,Yes", "name,Varchar,4,Yes,No,Yes");

                work.RunWavebaseData();

                // Only rows 1 and 8 load; the duplicate keeps the first row with id 1, and row 1's
                // month-first date and datetime are stored in the server's own form.
                Assert.Equal(new[] { "1|r|ab|1.5|10:00:00|2024-03-07|2024-03-07 13:05:09", "8|r|ab|1|10:00:00|2024-03-09|2024-03-09 11:00:00" },
                    Servers.Rows("MySQL", Db, "SELECT id, req, name, ratio, CAST(at AS CHAR), CAST(day AS CHAR), CAST(stamp AS CHAR) FROM d3_checks ORDER BY id"));
                Assert.Equal(new[] { "1|a", "1|b" }, Servers.Rows("MySQL", Db, "SELECT id, name FROM d3_nokey ORDER BY name"));
                string log = File.ReadAllText(Assert.Single(work.Logs()));
                Assert.DoesNotContain("k.csv", log);
                // The messages are matched exactly as WavebaseData writes them, spacing and commas
                // included.
                foreach (string failure in new[] { "r.csv Duplicate entry detected, the duplicate entry is 1", "r.csv, String is to long in row 3 column 3",
                    "r.csv, Value is not numeric in row 4 column 4", "r.csv, Value is not numeric in row 5 column 1",
                    "r.csv, Time is not in the correct format in row 6 column 5", "r.csv,Entry is null when allow nulls is false in row 7 column 2",
                    "r.csvException detected while checking file for errors, row number 9 will be discarded" })
                {
                    Assert.Contains(failure, log);
                }
            }
        }

        [Fact]
        public void WildcardTableArchivesGoodFilesAndTimestampsBadOnes()
        {
            using (WorkFolder work = new WorkFolder())
            {
                Servers.NewTable("MySQL", "d4_wild", "id integer primary key, name varchar(10)");
                work.Write("data/g1.csv", "id,name", "1,a");
                // b1.csv has one good row and one with a non-numeric id.
                work.Write("data/b1.csv", "id,name", "2,b", "x,c");
                work.Write("data/notes.txt", "id,name", "3,c");
                // The *.csv pattern picks up g1.csv and b1.csv but not notes.txt.
                Servers.Register("MySQL", "d4_wild", work.Data, "*.csv", "comma", "archive", NameColumns);

                work.RunWavebaseData();

                // The good row of b1.csv is still loaded; only its bad row is skipped.
                Assert.Equal(new[] { "1|a", "2|b" }, Servers.Rows("MySQL", Db, "SELECT id, name FROM d4_wild ORDER BY id"));
                Assert.Equal(new[] { "notes.txt" }, Directory.GetFiles(work.Data).Select(Path.GetFileName));
                string[] archived = Directory.GetFiles(Path.Combine(work.Data, "Archive")).Select(Path.GetFileName).OrderBy(name => name).ToArray();
                Assert.Equal(2, archived.Length);
                // The file with a failure is archived under a new name with two six-digit groups
                // inserted before the extension, while g1.csv keeps its name.
                Assert.Matches(@"^b1,\d{6},\d{6}\.csv$", archived[0]);
                Assert.Equal("g1.csv", archived[1]);
                string log = Assert.Single(work.Logs());
                Assert.Matches(@"^\d{6},\d{6},WavebaseData\.LOG$", Path.GetFileName(log));
                // Every logged line names b1.csv, and the log holds file names only, not the data
                // folder's path.
                Assert.All(File.ReadAllLines(log).Skip(1), line => Assert.Contains(",b1.csv", line));
                Assert.DoesNotContain(work.Data, File.ReadAllText(log));
            }
        }

        [Fact]
        public void SharedNamedFileWaitsForLastReadThenMergesIntoArchive_ScannedFolderIsDeleted()
        {
            using (WorkFolder work = new WorkFolder())
            {
                foreach (string table in new[] { "d4_a", "d4_b", "d4_scan" })
                {
                    Servers.NewTable("MySQL", table, "id integer primary key, name varchar(10)");
                }
                string scan = Path.Combine(work.Root, "scan");
                Servers.Register("MySQL", "d4_a", work.Data, "n.csv", "comma", "archive", NameColumns);
                Servers.Register("MySQL", "d4_b", work.Data, "n.csv", "comma", "archive", NameColumns);
                // An empty file name makes every file in the folder a candidate, .txt included,
                // and "delete" removes each one after loading.
                Servers.Register("MySQL", "d4_scan", scan, "", "comma", "delete", NameColumns);
                work.Write("data/n.csv", "id,name", "1,a");
                work.Write("scan/s1.csv", "id,name", "5,e");
                work.Write("scan/s2.txt", "id,name", "6,f");

                // Two tables name n.csv; the second run reads a new n.csv holding only row 2.
                work.RunWavebaseData();
                work.Write("data/n.csv", "id,name", "2,b");
                work.RunWavebaseData();

                Assert.Equal(new[] { "1|a", "2|b" }, Servers.Rows("MySQL", Db, "SELECT id, name FROM d4_a ORDER BY id"));
                Assert.Equal(new[] { "1|a", "2|b" }, Servers.Rows("MySQL", Db, "SELECT id, name FROM d4_b ORDER BY id"));
                Assert.False(File.Exists(Path.Combine(work.Data, "n.csv")));
                // After both runs both tables hold both rows, and the archive copy keeps a single
                // header with the data rows of both runs appended in order.
                Assert.Equal(new[] { "id,name", "1,a", "2,b" }, File.ReadAllLines(Path.Combine(work.Data, "Archive", "n.csv")));
                Assert.Equal(new[] { "5|e", "6|f" }, Servers.Rows("MySQL", Db, "SELECT id, name FROM d4_scan ORDER BY id"));
                // With "delete" nothing is left in the scanned folder, and no Archive folder
                // appears there.
                Assert.Empty(Directory.GetFiles(scan));
                Assert.Empty(work.Logs());
            }
        }

        [Fact]
        public void ComtradeConfigReplacesRowsOfItsStationAndDevice()
        {
            using (WorkFolder work = new WorkFolder())
            {
                // The key is Station, Device and Channel, so each channel of a device has one row.
                Servers.NewTable("MySQL", "CFG_Analog_Report", "Station varchar(20), Device varchar(20), RevYear integer, Channel integer, ChannelId varchar(20), " +
                    "Phase varchar(5), Ccbm varchar(20), Units varchar(10), A float, B float, Skew float, MinVal float, MaxVal float, PrimaryVal float, " +
                    "SecondaryVal float, PS varchar(1), FileName varchar(64), PRIMARY KEY (Station, Device, Channel)");
                // ST1/DEV1 channel 9 is not in the cfg file, and ST2 is a different station.
                Servers.Execute("MySQL", Db, "INSERT INTO CFG_Analog_Report (Station, Device, Channel) VALUES ('ST1', 'DEV1', 9), ('ST2', 'DEV1', 1)");
                // The counts line says two channels, both analog, followed by their two lines.
                work.Write("data/r.cfg", "ST1,DEV1,1999", "2,2A,0D", "1,VA,A,,kV,1,0,0,-10,10,1,1,P", "2,VB,B,,kV,1,0,0,-10,10,1,1,P");
                Servers.Register("MySQL", "CFG_Analog_Report", work.Data, "*.cfg", "comma", "archive",
                    "Station,Varchar,20,No,Yes,Yes", "Device,Varchar,20,No,Yes,Yes", "RevYear,integer,0,Yes,No,Yes", "Channel,integer,0,No,Yes,Yes",
                    "ChannelId,Varchar,20,Yes,No,Yes", "Phase,Varchar,5,Yes,No,Yes", "Ccbm,Varchar,20,Yes,No,Yes", "Units,Varchar,10,Yes,No,Yes",
                    "A,float,0,Yes,No,Yes", "B,float,0,Yes,No,Yes", "Skew,float,0,Yes,No,Yes", "MinVal,float,0,Yes,No,Yes", "MaxVal,float,0,Yes,No,Yes",
                    "PrimaryVal,float,0,Yes,No,Yes", "SecondaryVal,float,0,Yes,No,Yes", "PS,Varchar,1,Yes,No,Yes", "FileName,Varchar,64,Yes,No,Yes");

                work.RunWavebaseData();

                // ST1/DEV1's old channel 9 is gone while ST2's row stays with its NULL columns;
                // the file name is stored in double quotes.
                Assert.Equal(new[] { "ST1|DEV1|1|VA|-10|\"r.cfg\"", "ST1|DEV1|2|VB|-10|\"r.cfg\"", "ST2|DEV1|1|||" },
                    Servers.Rows("MySQL", Db, "SELECT Station, Device, Channel, ChannelId, MinVal, FileName FROM CFG_Analog_Report ORDER BY Station, Channel"));
                Assert.True(File.Exists(Path.Combine(work.Data, "Archive", "r.cfg")));
                Assert.Empty(work.Logs());
            }
        }

        [Fact]
        public void SettingsExportIsStampedWithTimeInItsNameElseNow()
        {
            using (WorkFolder work = new WorkFolder())
            {
                Servers.NewTable("MySQL", "station_details", "station varchar(20) primary key, setting varchar(20), val integer, stamp datetime");
                // A name that starts with a date part and an underscore-separated time part,
                // followed by a comma, supplies the stamp; s2.sql and s-4.sql carry no such
                // prefix.
                work.Write("data/2024-03-07,13_05_09,s1.sql", "INSERT INTO settings (station, setting, val) VALUES ('S1', 'trip', 3);");
                work.Write("data/s2.sql", "INSERT INTO settings (station, setting, val) VALUES ('S2','close',4);");
                work.Write("data/2024-03-08,14_06_10.sql", "INSERT INTO settings (station, setting, val) VALUES ('S3', 'open', 5);");
                work.Write("data/s-4.sql", "INSERT INTO settings (station, setting, val) VALUES ('S4', 'lock', 6);");
                // The scripts insert into a table named settings, yet the asserted rows are read
                // from station_details.
                Servers.Register("MySQL", "station_details", work.Data, "*.sql", "comma", "archive",
                    "station,Varchar,20,No,Yes,Yes", "setting,Varchar,20,Yes,No,Yes", "val,integer,0,Yes,No,Yes", "stamp,datetime,0,Yes,No,Yes");

                work.RunWavebaseData();

                // For files without a stamp the time is the moment of the run, so only the date
                // part is compared.
                string today = DateTime.Now.ToString("yyyy-MM-dd");
                Assert.Equal(new[] { "S1|trip|3|2024-03-07 13:05:09", "S2|close|4|" + today, "S3|open|5|2024-03-08 14:06:10", "S4|lock|6|" + today },
                    Servers.Rows("MySQL", Db, "SELECT station, setting, val, CAST(stamp AS CHAR) FROM station_details ORDER BY station")
                        .Select(row => row.StartsWith("S2") || row.StartsWith("S4") ? row.Substring(0, row.LastIndexOf(' ')) : row));
                Assert.Empty(work.Logs());
            }
        }

        [Fact]
        public void RunWithAnErrorWritesDatedLog()
        {
            using (WorkFolder work = new WorkFolder())
            {
                CommonOperations operations = new CommonOperations();
                // Port 1 makes the connection fail, so the run has exactly one error to log.
                operations.CreateServerFile(Servers.Host, Db, "SQL", Servers.User, Servers.Password, "1", "MySQL");
                operations.AddTable(Servers.Host, Db, "d7_table", ",d7_table,2," + work.Data + ",,*.csv,comma,archive");
                // A missing Logs folder is made, and a day-first locale still names the log yyMMdd.
                Directory.Delete(Path.Combine(work.Root, "Logs"));

                // The run is given a day-first locale, so a culture-dependent date format would
                // break the yyMMdd check below.
                work.RunWavebaseData("de_DE.UTF-8");

                string log = Assert.Single(work.Logs());
                Assert.Matches(@"^" + DateTime.Now.ToString("yyMMdd") + @",\d{6},WavebaseData\.LOG$", Path.GetFileName(log));
                // WavebaseData's log header names a file column, unlike the header ErrorLogging
                // writes.
                Assert.Equal("DateTime,Filename,ErrorMessage", File.ReadLines(log).First());
                // The connection failure is nested inside the message for reading the table, which
                // names both the server and the table.
                Assert.Contains("Exception detected while reading data for server: " + Servers.Host + ", table: d7_table. " +
                    "Exception message: Exception detected while attempting to connect to " + Servers.Host, File.ReadAllText(log));
            }
        }
    }
}
