/*
 * Checks that WavebaseData reads back the server INI and table configuration files that Wavebase's
 * CommonOperations writes, and that DataLayer.ReadFile parses delimited text and COMTRADE cfg
 * files. Every test works inside a WorkFolder and needs no database. ReadFile keeps its parsed
 * rows in a private field, so RowsRead fetches them by reflection and each test joins a row's
 * fields with '|' to compare it as one string.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Wavebase_Data;
using Xunit;

namespace Wavebase.Tests
{
    using DataLayer = Wavebase_Data.DataLayer;

    /// <summary>
    /// WavebaseData's gathering of tables and reading of data files, without a server.
    /// </summary>
    public class DataTests
    {
        [Fact]
        public void GetTableList_ReadsIniThatWavebaseWrote()
        {
            using (WorkFolder work = new WorkFolder())
            {
                CommonOperations operations = new CommonOperations();
                // Arguments run server, database, authentication, user, password, port, provider;
                // the tuple asserted below shows GetTableList copies the last five into every
                // table entry of this server.
                operations.CreateServerFile("db.host", "plant", "SQL", "loader", "s3cret", "3306", "MySQL");
                // The comma-separated spec is read by position: field 3 is the data path, 5 the
                // file name, 6 the delimiter name and 7 archive or delete, as the getters asserted
                // below return them.
                operations.AddTable("db.host", "plant", "readings", ",readings,2,/data,,r.csv,pipe,archive");
                operations.CreateTableConfigFile("db.host", "plant", "readings", Servers.Columns("id,integer,0,No,Yes,Yes"));

                DataPathCounts counts = new DataPathCounts();
                TableList tables = new TableList();
                CommonFileOperations files = new CommonFileOperations();
                // The INI name is the server name with '.' turned into '_', so "db.host" is read
                // from db_host.ini.
                files.GetTableList(Path.Combine(work.Root, "SQL_Servers", "db_host.ini"), counts, tables);

                Assert.Equal(1, tables.GetCount());
                Assert.Equal(new[] { "db.host", "plant", "readings", "/data", "r.csv", "pipe", "SQL", "loader", "s3cret", "3306", "MySQL", "archive" },
                    new[] { tables.GetServerName(0), tables.GetDatabaseName(0), tables.GetTableName(0), tables.GetDataPath(0), tables.GetData(0),
                        tables.GetDataDelimiter(0), tables.GetAuthMethod(0), tables.GetUsername(0), tables.GetPassword(0), tables.GetPortNumber(0),
                        tables.GetProvider(0), tables.GetArchiveOrDelete(0) });
                // The count key is the data path and file name joined with a backslash, even
                // though the path itself uses '/'. One table names the file, so it is specified
                // once, and nothing has been read yet.
                Assert.Equal(1, counts.GetTimesSpecified("/data\\r.csv"));
                Assert.Equal(0, counts.GetTimesRead("/data\\r.csv"));
                // The configuration file is named "server,database,table.config" with the server's
                // '.' flattened; an unknown table gives an empty string rather than null.
                Assert.EndsWith("db_host,plant,readings.config", files.GetTableConfigurationFile("db.host", "plant", "readings"));
                Assert.Equal("", files.GetTableConfigurationFile("db.host", "plant", "other"));
            }
        }

        /// <summary>
        /// Reads the private field by its name as spelled, so renaming that field in DataLayer
        /// makes this helper throw a NullReferenceException.
        /// </summary>
        private static List<List<string>> RowsRead(DataLayer data)
        {
            return (List<List<string>>)typeof(DataLayer).GetField("initalDataFrame", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(data);
        }

        [Fact]
        public void ReadFile_SplitsOnNamedDelimiterKeepsQuotedTextAndDropsHeader()
        {
            using (WorkFolder work = new WorkFolder())
            {
                // Maps each delimiter name that ReadFile accepts to the character written into the
                // file; every pass overwrites the same file.
                Dictionary<string, char> delimiters = new Dictionary<string, char>
                {
                    { "comma", ',' }, { "Underscore", '_' }, { "semi colon", ';' }, { "colon", ':' }, { "pipe", '|' }, { "tab", ',' }
                };
                foreach (KeyValuePair<string, char> delimiter in delimiters)
                {
                    string d = delimiter.Value.ToString();
                    // With ',' the header "a,b,c" is dropped, the quoted field "x,y" stays whole
                    // with its quotes, " 2 " is trimmed to "2" next to an empty field, and the
                    // trailing delimiter of "4,w," yields an empty last field.
                    string file = work.Write("data/r.csv", "a" + d + "b" + d + "c", "1" + d + "\"x" + d + "y\"" + d + "3", " 2 " + d + d + "z", "4" + d + "w" + d);
                    DataLayer data = new DataLayer();
                    data.ReadFile(file, delimiter.Key, "readings");
                    Assert.Equal(new[] { "1|\"x" + d + "y\"|3", "2||z", "4|w|" }, RowsRead(data).Select(row => string.Join("|", row)));
                }
            }
        }

        [Fact]
        public void ReadFile_TakesComtradeAnalogOrDigitalChannels()
        {
            using (WorkFolder work = new WorkFolder())
            {
                // The first line holds station, device and year, the second the channel counts (3
                // in all, 1 analog, 2 digital), followed by one analog channel line and two
                // digital ones.
                string file = work.Write("data/r.cfg", "ST1,DEV1,1999", "3,1A,2D", "1,VA,A,,kV,1,0,0,-10,10,1,1,P", "1,Trip,,,0", "2,Close,,,1");

                DataLayer analog = new DataLayer();
                // The delimiter name is left empty; the table name picks the analog half of the
                // cfg file.
                analog.ReadFile(file, "", "CFG_Analog_Report");
                // Each row is the three station-line fields, then the channel line's 13 fields,
                // then the file name in double quotes: 17 fields.
                Assert.Equal(new[] { "ST1|DEV1|1999|1|VA|A||kV|1|0|0|-10|10|1|1|P|\"r.cfg\"" }, RowsRead(analog).Select(row => string.Join("|", row)));

                DataLayer digital = new DataLayer();
                digital.ReadFile(file, "", "CFG_Digital_Report");
                // The digital table gets one row per digital channel line, each prefixed with the
                // station line and ending in the quoted file name.
                Assert.Equal(new[] { "ST1|DEV1|1999|1|Trip|||0|\"r.cfg\"", "ST1|DEV1|1999|2|Close|||1|\"r.cfg\"" },
                    RowsRead(digital).Select(row => string.Join("|", row)));
            }
        }
    }
}
