/*
 * Moves one source file into one database table in steps that share this object's state.
 * SetProvider picks the back end and ServerConnectDB opens either a Devart UniConnection (MySQL,
 * PostgreSQL or Oracle with SQL authentication) or a SqlClient connection (SQL Server, or any
 * Windows authentication). ReadConfigurationFile loads the column list, and ReadFile parses a
 * delimited text, COMTRADE CFG or settings SQL file into initalDataFrame, each row's fields
 * matched to the columns by position. DataCheck validates and normalises those rows and copies the
 * accepted ones to finalDataFrame, which UploadData writes by bulk copy or by a batched INSERT
 * script. The lists grow until ClearLists is called, and ServerDisconnect closes whichever
 * connection was opened.
 */
using Devart.Data.Universal;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using System.Data.SqlClient;
using System.Globalization;
using System.IO;

namespace Wavebase_Data
{
    internal class DataLayer
    {
        /// <summary>
        /// Opened only for the non-SQL Server providers with SQL authentication; UploadData's
        /// script path runs on it.
        /// </summary>
        private UniConnection myConn;
        /// <summary>
        /// Opened for the SQL Server provider and for every Windows-authentication connection;
        /// SqlServerUploadData uses it.
        /// </summary>
        private SqlConnection myConnection;
        /// <summary>
        /// Raw parsed rows; field j of a row is checked and written as dataConfig[j]. DataCheck
        /// rewrites date and datetime fields here in place.
        /// </summary>
        private List<List<string>> initalDataFrame = new List<List<string>>();
        /// <summary>
        /// Rows that passed DataCheck; these are the same list objects held in initalDataFrame, and
        /// the only rows UploadData writes.
        /// </summary>
        private List<List<string>> finalDataFrame = new List<List<string>>();
        private List<ColumnConfiguration> dataConfig = new List<ColumnConfiguration>();
        /// <summary>
        /// Upper-cased primary-key strings seen so far; kept across DataCheck calls until
        /// ClearLists, so duplicates are detected across every file read in between.
        /// </summary>
        private HashSet<string> uniqueEntries = new HashSet<string>();
        private string myServer = "";
        private string myDatabase = "";
        private string provider = "";
        /// <summary>
        /// Station and device of the last CFG file read, used by the uploads to delete earlier rows
        /// for that station; ClearLists does not reset them.
        /// </summary>
        private string cfgStationName= "";
        private string cfgDeviceName = "";

        /// <summary>
        /// Sets the provider.
        /// </summary>
        /// <param name="provider">The provider.</param>
        public void SetProvider(string provider) 
        {
            // Must be called before ServerConnectDB and UploadData, which compare it
            // case-sensitively with "SQL Server", "MySQL", "PostgreSQL" and "Oracle".
            this.provider = provider;
        }

        /// <summary>
        /// Servers the connect database.
        /// </summary>
        /// <param name="serverName">Name of the server.</param>
        /// <param name="authMethod">The authentication method.</param>
        /// <param name="username">The username.</param>
        /// <param name="password">The password.</param>
        /// <param name="portNumber">The port number.</param>
        /// <param name="database">The database.</param>
        /// <returns></returns>
        public bool ServerConnectDB(string serverName, string authMethod, string username, string password, string portNumber, string database) 
        {
            try
            {
                // Recorded before any attempt, so GetServer and GetDatabase report these values
                // even when connecting fails.
                myServer = serverName;
                myDatabase = database;

                // With SQL authentication and an unrecognised provider, or an authMethod that is
                // neither "SQL" nor "Windows", this stays empty and Open is tried with an empty
                // connection string; whatever that raises is rewrapped below.
                string connectionString = "";
                if (authMethod == "SQL")
                {

                    if (this.provider == "SQL Server")
                    {
                        return SqlServerConnectDB(serverName, authMethod, username, password, portNumber, database);
                    }
                    else if (this.provider == "MySQL")
                    {
                        connectionString = "Provider=MySQL;Host=" + serverName + ";User Id=" + username + ";Password=" +
                        password + ";Port=" + portNumber + ";Database=" + database;
                    }
                    else if (this.provider == "PostgreSQL")
                    {
                        connectionString = "Provider=PostgreSQL;Host=" + serverName + ";User Id=" + username + ";Password=" +
                        password + ";Port=" + portNumber + ";Database=" + database;
                    }
                    else if (this.provider == "Oracle")
                    {
                        // The Oracle string has no database name; the Data Source carries the
                        // server alone.
                        connectionString = "Provider=Oracle;Data Source=" + serverName + ";User Id=" + username + ";Password=" +
                        password + ";Port=" + portNumber;
                    }

                }

                // Windows authentication always goes to SqlClient, even if the provider is not SQL
                // Server. In that case ServerDisconnect closes the SqlClient connection, as myConn
                // was never opened.
                if (authMethod == "Windows")
                {
                    return SqlServerConnectDB(serverName, authMethod, username, password, portNumber, database);
                }

                // A fresh UniConnection is created on every call; an earlier one held in myConn is
                // not closed here.
                myConn = new UniConnection();

                myConn.ConnectionString = connectionString;
                myConn.Open();

                // Open either succeeds or throws, so false is returned only if the state is not
                // Open after it returns.
                if (myConn.State == System.Data.ConnectionState.Open)
                {
                    return true;
                }
                else
                {
                    return false;
                }

            }
            catch (Exception ex) 
            {
                // Failures from both paths, including SqlServerConnectDB, are rethrown as a plain
                // Exception carrying the server name and the inner message, without the original
                // exception attached.
                throw new Exception(("Exception detected while attempting to connect to " + serverName
                      + ", exception message: " + ex.Message));
            }
           
        }

        /// <summary>
        /// Internal function to support setup of SQL Server connections.
        /// </summary>
        /// <param name="serverName">Name of the server.</param>
        /// <param name="authMethod">The authentication method.</param>
        /// <param name="username">The username.</param>
        /// <param name="password">The password.</param>
        /// <param name="portNumber">The port number.</param>
        /// <param name="database">The database.</param>
        /// <returns></returns>
        private bool SqlServerConnectDB(string serverName, string authMethod, string username, string password, string portNumber, string database) 
        {
            SqlConnectionStringBuilder builder = new SqlConnectionStringBuilder();

            if (authMethod == "SQL")
            {
                // "server,port" is the SqlClient format for an explicit TCP port. An empty port
                // leaves the server name alone.
                builder.DataSource = (serverName + (portNumber.Length > 0 ? "," + portNumber : ""));
                builder.UserID = username;
                builder.Password = password;
                builder.InitialCatalog = database;

            }
            else
            {
                // Windows authentication ignores username and password and connects with the
                // process's own account.
                builder.DataSource = (serverName + (portNumber.Length > 0 ? "," + portNumber : ""));
                builder.IntegratedSecurity = true;
                builder.InitialCatalog = database;
            }
            // Replaces any earlier SqlConnection without closing it.
            myConnection = new SqlConnection();
            myConnection.ConnectionString = builder.ConnectionString;

            
            myConnection.Open();


            if (myConnection.State == System.Data.ConnectionState.Open)
            {
                return true;
            }
            else
            {
                return false;
            }

        }

        /// <summary>
        /// Gets the server.
        /// </summary>
        /// <returns></returns>
        public string GetServer() 
        {
            return myServer;
        }

        /// <summary>
        /// Gets the database.
        /// </summary>
        /// <returns></returns>
        public string GetDatabase() 
        {
            return myDatabase;
        }

        /// <summary>
        /// Reads the file.
        /// </summary>
        /// <param name="filename">The filename.</param>
        /// <param name="dataDelimiter">The data delimiter.</param>
        public void ReadFile(string filename, string dataDelimiter, string tableName) 
        {
            //Determine file type
            string fileType = filename.Substring(filename.LastIndexOf('.') + 1);
            
            // The extension is compared case-insensitively; a name with no '.' makes LastIndexOf
            // return -1, so the whole name becomes the type.
            if (fileType.ToUpper() == "CFG") 
            {
                ReadCOMTRADEFile(filename, tableName);
                return;
            }

            // A .sql file is read as a settings file only for table "station_details"; any other
            // .sql file falls through to delimited parsing.
            if (fileType.ToUpper() == "SQL" && tableName == "station_details")
            {
                ReadUSISettingsFile(filename, tableName);
                return;
            }

            // partOfValueRead is true inside double quotes; tempDelimiterFlag marks a quoted value
            // just stored, so the delimiter right after it adds no extra field. partOfValueRead is
            // never reset between lines, so an unmatched quote keeps later lines in quoted mode.
            bool tempDelimiterFlag = false;
            bool partOfValueRead = false;
            string tempValue = "";
            char delimiter;

            // Delimiter names are matched case-insensitively; any other name falls back to comma.
            if (dataDelimiter.ToLower() == "comma")
            {
                delimiter = ',';
            }

            else if (dataDelimiter.ToLower() == "underscore")
            {
                delimiter = '_';
            }

            else if (dataDelimiter.ToLower() == "semi colon")
            {
                delimiter = ';';
            }

            else if (dataDelimiter.ToLower() == "colon")
            {
                delimiter = ':';
            }

            else if (dataDelimiter.ToLower() == "pipe")
            {
                delimiter = '|';
            }

            else
            {
                delimiter = ',';
            }

            string[] fileContent = File.ReadAllLines(filename);
            for (int i = 0; i < fileContent.Length; i++) 
            {
                // The first line is taken as a header and skipped, even if it holds data.
                if (!(i == 0)) //skip headers
                {
                    List<string> temp = new List<string>();

                    // With comma delimiter, a,"b,c",d gives "a", "b,c" with its quotes kept, and
                    // "d": the quote opening the value is appended to tempValue, the embedded
                    // comma is kept, and the closing quote stores the value.
                    for (int j = 0; j < fileContent[i].Length; j++)
                    {
                        char curChar = fileContent[i][j];

                        //start of character
                        if (partOfValueRead && curChar == '"')
                        {
                            partOfValueRead = false;
                            tempDelimiterFlag = true;
                            tempValue += curChar.ToString();
                            temp.Add(tempValue.Trim());
                            tempValue = "";
                        }
                        else if (partOfValueRead == false && curChar == '"') 
                        {
                            // The opening quote is appended to tempValue by the else branch below,
                            // because partOfValueRead is now true.
                            partOfValueRead = true;
                        }

                        if (partOfValueRead == false && curChar == delimiter)
                        {
                            if (!tempDelimiterFlag) 
                            {
                                temp.Add(tempValue.Trim());
                                tempValue = "";
                            }
                            tempDelimiterFlag = false;
                        }
                        // The last character is appended here unless it is the delimiter, so a line
                        // ending in a delimiter ends with an empty field. It is appended again by the
                        // branch below if it is not a delimiter or quote. The value is already added
                        // to the row by then, so the second append only reaches tempValue, which is
                        // reset after the line.
                        if (j == fileContent[i].Length - 1)//add last character of line
                        {
                            if (!tempDelimiterFlag) 
                            {
                                tempValue += curChar == delimiter ? "" : curChar.ToString();
                                temp.Add(tempValue.Trim());
                            }

                            tempDelimiterFlag = false;
                        }
                                               

                        if (partOfValueRead == false)
                        {
                            if (curChar != delimiter && curChar != '"')
                            {
                                tempValue += curChar.ToString();
                            }
                        }
                        else
                        {
                            tempValue += curChar.ToString();
                        }
                    }

                    // Rows are stored whatever their field count; an empty line gives a row with
                    // no fields, and DataCheck deals with count mismatches.
                    initalDataFrame.Add(temp);
                    tempValue = "";
                }
            }

            
        }

        /// <summary>
        /// Reads the COMTRADE file.
        /// </summary>
        /// <param name="filename">The filename.</param>
        private void ReadCOMTRADEFile(string filename, string tableName) 
        {
            string[] fileContents = System.IO.File.ReadAllLines(filename);
            // Strips everything up to the last slash or backslash, so "C:\rec\a.cfg" gives
            // "a.cfg".
            string fileNameWithoutPath = filename.Substring(filename.LastIndexOfAny(new char[] { '\\', '/' }) + 1);

            //data point header
            string station_name = "";
            string rec_dev_id = "";
            string rev_year = "";

            // Only these two table names produce rows; for any other name the file is read,
            // nothing is added and the CFG station and device become empty.
            if (tableName == "CFG_Analog_Report")
            {
                int currLine = 0;
                int numOfChannels = 0;

                for (int i = 0; i < fileContents.Length; i++)
                {
                    currLine += 1;
                    string[] tempLine = fileContents[i].Split(',');

                    if (currLine == 1) //station info is read in from line 1
                    {
                        station_name = tempLine[0];
                        rec_dev_id = tempLine[1];
                        rev_year = tempLine[2];
                    }
                    if (currLine == 2) //number of channels is read from line 2
                    {
                        // The last character of field 1 is dropped before parsing, so "12A" gives
                        // 12; a failed parse leaves 0 and no channel rows are produced.
                        int.TryParse(tempLine[1].Substring(0, tempLine[1].Length - 1), out numOfChannels); //convert number of channels from string to int
                    }
                    if (currLine > 2 && currLine <= 2 + numOfChannels) //process volt/amp channels
                    {
                        List<string> tempRow = new List<string>(); //create temporary row to stage for upload to database
                        tempRow.Add(station_name);
                        tempRow.Add(rec_dev_id);
                        tempRow.Add(rev_year);
                        // A row is the three header values, every comma field of the channel line,
                        // then the quoted file name, so its field count follows the CFG line's
                        // length.
                        tempRow.AddRange(tempLine); //add CFG reading to temp row
                        // Quoted with double quotes, the same way a quoted value comes out of the
                        // delimited reader.
                        tempRow.Add("\"" + fileNameWithoutPath + "\""); // add filename
                        this.initalDataFrame.Add(tempRow);

                    }
                }
            }
            else if (tableName == "CFG_Digital_Report")
            {
                int currLine = 0;
                int numOfAnalogChannels = 0;
                int numOfDigitalChannels = 0;

                for (int i = 0; i < fileContents.Length; i++)
                {
                    currLine += 1;
                    string[] tempLine = fileContents[i].Split(',');

                    if (currLine == 1) //station info is read in from line 1
                    {
                        station_name = tempLine[0];
                        rec_dev_id = tempLine[1];
                        rev_year = tempLine[2];
                    }
                    if (currLine == 2) //number of analog/digital channels is read from line 2
                    {
                        int.TryParse(tempLine[1].Substring(0, tempLine[1].Length - 1), out numOfAnalogChannels); //convert channels from string to int
                        int.TryParse(tempLine[2].Substring(0, tempLine[2].Length - 1), out numOfDigitalChannels); //convert channels from string to int
                    }
                    if (currLine > 2 + numOfAnalogChannels && currLine <= 2 + numOfAnalogChannels + numOfDigitalChannels) //process digital channels
                    {
                        List<string> tempRow = new List<string>(); //create temporary row to stage for upload to database
                        tempRow.Add(station_name);
                        tempRow.Add(rec_dev_id);
                        tempRow.Add(rev_year);
                        tempRow.AddRange(tempLine); //add CFG reading to temp row
                        tempRow.Add("\"" + fileNameWithoutPath + "\""); // add filename
                        this.initalDataFrame.Add(tempRow);

                    }
                }
            }

            // Set after either branch, and read later by the uploads to delete the station's
            // earlier rows.
            cfgStationName = station_name;
            cfgDeviceName = rec_dev_id;
        }

        /// <summary>
        /// Reads the settings file.
        /// </summary>
        /// <param name="filename">The filename.</param>
        private void ReadUSISettingsFile(string filename, string tableName)
        {
            
            string info = System.IO.File.ReadAllText(filename);

            // The match is case-sensitive; if "VALUES" is absent, LastIndexOf gives -1 and reading
            // starts at position 5.
            int index = info.LastIndexOf("VALUES") + 6;  
            string importdata = info.Substring(index).Trim();

            // split values by comma
            string[] data = importdata.Split(',');

            // remove the opening parenthesis and the closing characters
            data[0] = data[0].Trim(new char[] { '(' });
            // Drops the last two characters of the final element, turning "'x');" into "'x'";
            // every comma splits a field, so a quoted value that contains a comma becomes two
            // fields.
            data[data.Length - 1] = data[data.Length - 1].Substring(0, data[data.Length - 1].Length - 2);

            // remove apostrophes and whitespace
            for (int i = 0; i < data.Length; i++)
            {
                data[i] = data[i].Trim();
                // Only quotes at either end of a value are removed; inner apostrophes stay.
                data[i] = data[i].Trim(new char[] { '\'' });
            }

            List<string> temp = new List<string>();
            temp.AddRange(data);

            // create timestamp from the settings file name, appended to the end of the list
            string[] timestamp = Path.GetFileNameWithoutExtension(filename.Substring(filename.LastIndexOfAny(new char[] { '\\', '/' }) + 1)).Split(',');

            // Only a dash and an underscore are checked; each part must still split into at least
            // three pieces, so "a-b-c,d_e_f" gives "a/b/c d:e:f".
            if (timestamp.Length > 1 && timestamp[0].Contains('-') && timestamp[1].Contains('_')) //if true write timestamp
            {
                string[] year = timestamp[0].Split('-');
                string[] time = timestamp[1].Split('_');
                string formattedTimestamp = year[0] + "/" + year[1] + "/" + year[2] + " " + time[0] + ':' + time[1] + ':' + time[2];
                temp.Add(formattedTimestamp);
            }
            else //write current time
            {
                // Uses the local clock in the current culture's default format.
                temp.Add(DateTime.Now.ToString());
            }

            // A settings file always adds exactly one row.
            this.initalDataFrame.Add(temp);
        }
        /// <summary>
        /// Read configuration files
        /// </summary>
        /// <param name="configFile">config file</param>
        public void ReadConfigurationFile(string configFile) 
        {
            
            // Each line must have at least six comma fields (name, type, length, null flag, key
            // flag, active flag), blank lines included; line order sets column order for every
            // later step.
            string[] configFileContent = File.ReadAllLines(configFile);

            foreach(string currentRow in configFileContent) 
            {
                string[] configFileInfo = currentRow.Split(',');

                bool allow_nulls = false;
                bool primary_key = false;
                bool active = false;

                //set boolean values
                if (configFileInfo[3].ToLower() == "yes") { allow_nulls = true; }
                else { allow_nulls = false; }

                // Only "yes", in any case, counts as true; any other text is false.
                if (configFileInfo[4].ToLower() == "yes") { primary_key = true; }
                else { primary_key = false; }

                if (configFileInfo[5].ToLower() == "yes") { active = true; }
                else { active = false; }

                // The constructor changes dashes in the name to underscores before it is used in
                // queries or bulk-copy columns.
                ColumnConfiguration newColumnConfig = new ColumnConfiguration(configFileInfo[0], configFileInfo[1], configFileInfo[2], allow_nulls, primary_key, active);
                this.dataConfig.Add(newColumnConfig);
            }
        }

        /// <summary>
        /// Execute data checks based on configuration
        /// </summary>
        /// <param name="errorMessages">error messages</param>
        /// <param name="filename">file name</param>
        /// <returns>error status of file</returns>
        public bool DataCheck(ref List<string> errorMessages, string filename) 
        {
            //remove path information
            filename = filename.Substring(filename.LastIndexOfAny(new char[] { '\\', '/' }) + 1);

            //get error time & currently no error
            DateTime dtime = DateTime.Now;
            // One timestamp per call, so every message from this file shares it.
            string dt = dtime.ToString();
            string err_str = "";
            // Becomes false on any failed check, but not on an exception or a duplicate key, which
            // only add messages.
            bool file_is_good = true;
            // With no key columns, the duplicate test below is skipped for every row.
            bool has_key = this.dataConfig.Any(column => column.IsPrimaryKey());

            for(var i = 0; i < this.initalDataFrame.Count; i++) 
            {
                string primary_key = "";
                bool allow_upload = true;
                try
                {
                    // Loops over the row's own fields; a row with more fields than dataConfig
                    // throws on dataConfig[j] and is discarded by the catch, while a shorter row
                    // checks only the fields it has.
                    for (int j = 0; j < this.initalDataFrame[i].Count; j++)
                    {
                        string curr_data_type = this.dataConfig[j].GetColumnDataType();

                        if (curr_data_type.ToLower() == "varchar")
                        {

                            // A varchar column's length must parse as an integer, otherwise the
                            // exception discards the row; with length 10 a 12-character value is
                            // reported.
                            int curr_len = int.Parse(this.dataConfig[j].GetColumnLength());

                            if (this.initalDataFrame[i][j].Length > curr_len)
                            {
                                err_str = dt + "," + filename + ", String is to long in row " + (i + 1) + " column " + (j + 1);

                                errorMessages.Add(err_str);
                                file_is_good = false;
                                allow_upload = false;
                            }

                        }


                        if (curr_data_type.ToLower() == "float")
                        {
                            float buff;
                            // Empty values skip the numeric checks and are judged only by the null
                            // rule below.
                            if (this.initalDataFrame[i][j] != "")
                            {
                                // Parsed with the current culture, so the accepted decimal
                                // separator depends on the machine settings.
                                if (!float.TryParse(this.initalDataFrame[i][j], out buff))
                                {
                                    err_str = dt + "," + filename + ", Value is not numeric in row " + (i + 1) + " column " + (j + 1);
                                    errorMessages.Add(err_str);
                                    file_is_good = false;
                                    allow_upload = false;
                                }
                            }
                        }

                        if (curr_data_type.ToLower() == "integer")
                        {
                            int buff;
                            if (this.initalDataFrame[i][j] != "")
                            {
                                if (!int.TryParse(this.initalDataFrame[i][j], out buff))
                                {
                                    err_str = dt + "," + filename + ", Value is not numeric in row " + (i + 1) + " column " + (j + 1);
                                    errorMessages.Add(err_str);
                                    file_is_good = false;
                                    allow_upload = false;
                                }

                                
                            }

                            

                        }

                        if (curr_data_type.ToLower() == "time")
                        {
                            if (this.initalDataFrame[i][j] != "")
                            {
                                // Only the number of colon-separated parts is checked: "12:30:00"
                                // passes, "12:30" fails, and the parts themselves are not tested.
                                if (this.initalDataFrame[i][j].Split(':').Length != 3)
                                {
                                    err_str = dt + "," + filename + ", Time is not in the correct format in row " + (i + 1) + " column " + (j + 1);
                                    errorMessages.Add(err_str);
                                    file_is_good = false;
                                    allow_upload = false;
                                }
                                
                            }
                        }

                        if (curr_data_type.ToLower() == "date") 
                        {
                            if (this.initalDataFrame[i][j] != "") 
                            {

                                bool alreadySortable = false ;

                                // Surrounding single quotes are removed, and a value whose text
                                // before the first dash has four characters is taken as already
                                // year-first and kept unchanged.
                                if (this.initalDataFrame[i][j].Contains('-'))
                                {
                                    if (this.initalDataFrame[i][j].Contains('\''))
                                    {
                                        this.initalDataFrame[i][j] = this.initalDataFrame[i][j].Trim(new char[] { '\'' });
                                    }

                                    if (this.initalDataFrame[i][j].Split('-')[0].Length == 4)
                                    {
                                        alreadySortable = true;
                                    }

                                }

                                if (alreadySortable == false)
                                {
                                    // Other values are parsed with the current culture; text that
                                    // cannot be parsed throws, and the catch discards the row.
                                    DateTime myDateTime = DateTime.Parse(this.initalDataFrame[i][j]);

                                    string sortableDateTime = myDateTime.ToString("yyyy-MM-dd");

                                    if (sortableDateTime.Length == 0)
                                    {
                                        err_str = dt + "," + filename + ", Date is not in the correct format in row " + (i + 1) + " column " + (j + 1);
                                        errorMessages.Add(err_str);
                                        file_is_good = false;
                                        allow_upload = false;
                                    }
                                    else
                                    {
                                        // Written back in place, so the row later added to
                                        // finalDataFrame, being the same list, carries the
                                        // yyyy-MM-dd form.
                                        this.initalDataFrame[i][j] = sortableDateTime;
                                    }

                                }


                            }
                        }

                        if (curr_data_type.ToLower() == "datetime")
                        {
                            if (this.initalDataFrame[i][j] != "")
                            {
                                bool alreadySortable = false;

                                if (this.initalDataFrame[i][j].Contains('-'))
                                {
                                    if (this.initalDataFrame[i][j].Contains('\''))
                                    {
                                        this.initalDataFrame[i][j] = this.initalDataFrame[i][j].Trim(new char[] { '\'' });
                                    }

                                    if (this.initalDataFrame[i][j].Split('-')[0].Length == 4)
                                    {
                                        alreadySortable = true;
                                    }

                                }

                                if (alreadySortable == false)
                                {


                                    DateTime myDateTime = DateTime.Parse(this.initalDataFrame[i][j]);
                                    // Converted to year-first form with milliseconds; values
                                    // already year-first keep their own format.
                                    string sortableDateTime = myDateTime.ToString("yyyy-MM-dd HH:mm:ss.fff");
                                    if (sortableDateTime.Length == 0)
                                    {
                                        err_str = dt + "," + filename + ", DateTime is not in the correct format in row " + (i + 1) + " column " + (j + 1);
                                        errorMessages.Add(err_str);
                                        file_is_good = false;
                                        allow_upload = false;
                                    }
                                    else
                                    {
                                        this.initalDataFrame[i][j] = sortableDateTime;
                                    }

                                }
                                

                            }
                        }

                        // Runs after the type checks, so an empty value in a non-null column adds
                        // this message even though the type checks skipped it.
                        if (this.dataConfig[j].IsAllowNulls() == false && this.initalDataFrame[i][j] == "")
                        {
                            err_str = dt + "," + filename + ",Entry is null when allow nulls is false in row " + (i + 1) + " column " + (j + 1);
                            errorMessages.Add(err_str);
                            file_is_good = false;
                            allow_upload = false;
                        }

                        if (this.dataConfig[j].IsPrimaryKey() == true)
                        {
                            // Key columns are joined with no separator, so values "ab","c" and
                            // "a","bc" both give "abc" and are treated as duplicates.
                            primary_key += this.initalDataFrame[i][j];
                        }


                    }
                }
                catch (Exception ex) 
                {
                    // The row is dropped, but file_is_good is left unchanged; the key parts
                    // gathered before the failure are still recorded below.
                    allow_upload = false;
                    err_str = dt + "," + filename + "Exception detected while checking file for errors, row number " + (i + 1).ToString() + " will be discarded. Exception message " 
                        + ex.Message;

                    errorMessages.Add(err_str);
                }

                // The key is recorded even for rows that failed checks, so a later good row with
                // the same key is reported as a duplicate. With no key columns no row is a duplicate.
                if (!has_key || uniqueEntries.Add(primary_key.ToUpper()) == true)
                { 
                    if(allow_upload == true)
                    {
                        // Adds the same list object, so later edits to initalDataFrame rows would
                        // show in finalDataFrame too.
                        this.finalDataFrame.Add(this.initalDataFrame[i]);
                    }
                    
                }
                else 
                {
                    // Reports the key in its original case, though matching ignored case.
                    err_str = dt + "," + filename + " Duplicate entry detected, the duplicate entry is " + primary_key;
                    errorMessages.Add(err_str);
                }


            }

            

            return file_is_good;
        }

        /// <summary>
        /// Uploads the checked data to the table.
        /// </summary>
        /// <param name="tableName">table name</param>
        /// <param name="errorMessage">error messages</param>
        /// <returns>operation status</returns>
        public bool UploadData(string tableName, ref string errorMessage) 
        {
            // The SQL Server provider goes entirely through bulk copy; everything below serves the
            // UniConnection providers.
            if (this.provider == "SQL Server")
            {

                if (SqlServerUploadData(tableName, ref errorMessage))
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }

            //manual/uspecified data source
            string myInsertQuery = "";
            // Rows are grouped 1000 per INSERT statement, each closed with ';' and appended to
            // myInsertQuery, so 2500 rows give statements of 1000, 1000 and 500 rows run as one
            // script.
            string currInsertQuery = "";
            int currLine = 0;
            bool flag = false;
            bool uploadStatus = false;

            //if data is of type cfg then delete station
            if (this.cfgStationName.Length > 0 && this.cfgDeviceName.Length > 0) 
            { 
                if(tableName == "CFG_Analog_Report" || tableName == "CFG_Digital_Report") 
                {
                    
                    // Station and device come from the last CFG file read. A failed delete is
                    // recorded in errorMessage, and nothing is inserted.
                    string deleteStationReferences = "delete from " + tableName + " where Station = :Station and Device = :Device";

                    try
                    {
                        UniCommand myCommand = new UniCommand(deleteStationReferences, this.myConn);
                        myCommand.Parameters.AddWithValue("Station", this.cfgStationName.Trim());
                        myCommand.Parameters.AddWithValue("Device", this.cfgDeviceName.Trim());
                        myCommand.ExecuteNonQuery();
                    }
                    catch (Exception ex) 
                    {
                        errorMessage = "Exception detected while deleting data from " + tableName + ", exception message: " + ex.Message;
                        return false;
                    }

                }

            }

            foreach (List<string> currentRow in this.finalDataFrame)
            {

                // At every multiple of 1000, including the first row, a new statement header is
                // started; from the second group on, the previous statement is first closed by
                // trimming its trailing ", ".
                if (currLine % 1000 == 0)
                {
                    if (currLine != 0)
                    {
                        currInsertQuery = currInsertQuery.Substring(0, currInsertQuery.Length - 2);
                        
                        if (myInsertQuery.Length == 0)
                        {
                            myInsertQuery = currInsertQuery + ";" ;
                        }
                        else 
                        {
                            myInsertQuery = myInsertQuery + currInsertQuery + ";";
                        }
                        

                        // Marks a statement just closed; the first value written clears it again.
                        flag = true;
                    }

                    currInsertQuery = "INSERT INTO " + tableName + " (";

                    foreach (ColumnConfiguration curr in this.dataConfig)
                    {
                        string columnName = curr.GetColumnName();

                        int buff;

                        // A name starting with a digit is wrapped in double quotes, so "1Phase" is
                        // written as "1Phase" in quotes; other names are written bare.
                        if (int.TryParse(columnName[0].ToString(), out buff) == true)
                        {
                            currInsertQuery = currInsertQuery + "\"" + columnName + "\",";
                        }
                        else 
                        {
                            currInsertQuery = currInsertQuery + columnName + ",";
                        }

                        
                    }

                    // Drops the comma after the last column name.
                    currInsertQuery = currInsertQuery.Substring(0, currInsertQuery.Length - 1);
                    currInsertQuery = currInsertQuery + ") VALUES ";
                }



                currInsertQuery += "(";

                for (int x = 0; x < currentRow.Count; x++)
                {
                    string buff = "";
                    if (this.dataConfig[x].GetColumnDataType().ToLower() == "varchar")
                    {
                        // Text-like values are quoted, with single quotes doubled. An empty value
                        // becomes NULL below.
                        buff = "'" + currentRow[x].Replace("'", "''") + "'";
                    }
                    else if (this.dataConfig[x].GetColumnDataType().ToLower() == "date")
                    {

                        buff = "'" + currentRow[x].Replace("'", "''") + "'";
                    }
                    else if (this.dataConfig[x].GetColumnDataType().ToLower() == "datetime")
                    {                        
                        buff = "'" + currentRow[x].Replace("'", "''") + "'"; 
                    }
                    else if (this.dataConfig[x].GetColumnDataType().ToLower() == "time")
                    {

                        buff = "'" + currentRow[x].Replace("'", "''") + "'";
                    }
                    else
                    {
                        // Any other type goes through FormatNumericLiteral, so "3.5" is written
                        // bare while "3,5" becomes '3,5'.
                        buff = FormatNumericLiteral(currentRow[x]);
                    }


                    // Empty values become NULL whatever the column type, overriding the quoting
                    // above.
                    if (currentRow[x].Length == 0)
                    {
                        buff = "NULL";
                    }

                    currInsertQuery = currInsertQuery + buff + ",";

                    flag = false;
                }

                currInsertQuery = currInsertQuery.Substring(0, currInsertQuery.Length - 1);
                // Each row ends in "), "; the next group's start or the final step below trims the
                // last separator.
                currInsertQuery += "), ";
                currLine++;
            }

            // Closes the final statement; flag is still true only if no field was written after
            // the last flush.
            if (!(flag) && currInsertQuery.Length > 0)
            {
                currInsertQuery = currInsertQuery.Substring(0, currInsertQuery.Length - 2);
                if (myInsertQuery.Length == 0)
                {
                    myInsertQuery = currInsertQuery + ";";
                }
                else
                {
                    myInsertQuery = myInsertQuery + currInsertQuery + ";";
                }
            }



            try
            {
                // With no rows this returns false with a message, though a CFG delete above has
                // already run.
                if (myInsertQuery.Length > 0)
                {
                    // All statements run as a single script on myConn.
                    UniScript command = new UniScript(myInsertQuery, myConn);
                    command.Execute();
                    uploadStatus = true;
                }
                else 
                {
                    errorMessage = "There is no data to upload for table " + tableName;
                }

            }
            catch (Exception ex)
            {
                errorMessage = "SQL Bulk upload failed, exception message: " + ex.Message;
                uploadStatus = false;
            }

            return uploadStatus;
        }

        /// <summary>
        /// Returns the text unchanged when it is empty or a finite number in invariant format
        /// ("1e3", "-2.5"); anything else, such as "NaN" or "1,000", is returned in single quotes
        /// with inner quotes doubled.
        /// </summary>
        private string FormatNumericLiteral(string value)
        {
            double number;
            if (value.Length == 0 ||
                (double.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out number)
                 && !double.IsNaN(number) && !double.IsInfinity(number)))
            {
                return value;
            }

            return "'" + value.Replace("'", "''") + "'";
        }

        private bool SqlServerUploadData(string tableName, ref string errorMessage) 
        {
            bool uploadStatus = false;

            try
            {

                //if data is of type cfg then delete station
                if (this.cfgStationName.Length > 0 && this.cfgDeviceName.Length > 0)
                {
                    if (tableName == "CFG_Analog_Report" || tableName == "CFG_Digital_Report")
                    {

                        // Same delete as the script path, with SqlClient's @ parameters; a failure
                        // returns false before any rows are sent.
                        string deleteStationReferences = "delete from " + tableName + " where Station = @Station and Device = @Device";

                        try
                        {
                            SqlCommand myCommand = new SqlCommand(deleteStationReferences, this.myConnection);
                            myCommand.Parameters.AddWithValue("@Station", this.cfgStationName.Trim());
                            myCommand.Parameters.AddWithValue("@Device", this.cfgDeviceName.Trim());
                            myCommand.ExecuteNonQuery();
                        }
                        catch (Exception ex)
                        {
                            errorMessage = "Exception detected while deleting data from " + tableName + ", exception message: " + ex.Message;
                            return false;
                        }

                    }

                }

                // One DataColumn per configured column in order: float becomes Single, integer
                // Int32, and the text-like types String; any other type name keeps the DataColumn
                // default type.
                DataTable myTable = new DataTable();
                for (int x = 0; x < this.dataConfig.Count; x++)
                {
                    DataColumn tempColumn = new DataColumn();
                    if (this.dataConfig[x].GetColumnDataType().ToLower() == "varchar")
                    {
                        tempColumn.DataType = System.Type.GetType("System.String");
                    }
                    if (this.dataConfig[x].GetColumnDataType().ToLower() == "date")
                    {
                        tempColumn.DataType = System.Type.GetType("System.String");
                    }
                    if (this.dataConfig[x].GetColumnDataType().ToLower() == "time")
                    {
                        tempColumn.DataType = System.Type.GetType("System.String");
                    }
                    if (this.dataConfig[x].GetColumnDataType().ToLower() == "datetime")
                    {
                        tempColumn.DataType = System.Type.GetType("System.String");
                    }
                    if (this.dataConfig[x].GetColumnDataType().ToLower() == "xml")
                    {
                        tempColumn.DataType = System.Type.GetType("System.String");
                    }
                    if (this.dataConfig[x].GetColumnDataType().ToLower() == "float")
                    {
                        tempColumn.DataType = System.Type.GetType("System.Single");
                    }
                    if (this.dataConfig[x].GetColumnDataType().ToLower() == "integer")
                    {
                        tempColumn.DataType = System.Type.GetType("System.Int32");
                    }

                    // Without column mappings, SqlBulkCopy pairs columns by position, so the
                    // configuration order must match the table's column order.
                    tempColumn.ColumnName = this.dataConfig[x].GetColumnName();

                    myTable.Columns.Add(tempColumn);
                    // Set after adding; the empty-value check in DataCheck keeps DBNull out of
                    // non-null columns.
                    tempColumn.AllowDBNull = this.dataConfig[x].IsAllowNulls();
                }


                foreach (List<string> currentRow in this.finalDataFrame)
                {
                    

                    DataRow myRow = myTable.NewRow();

                    for (int x = 0; x < currentRow.Count; x++)
                    {
                        if (currentRow[x] == "")
                        {
                            //columns we expect to be null
                            myRow[x] = DBNull.Value;
                        }
                        else 
                        {
                            // The string is converted to the column's type on assignment; text
                            // that does not convert throws and is reported by the outer catch.
                            myRow[x] = currentRow[x];
                        }
                    }

                    myTable.Rows.Add(myRow);
                }



                using (SqlBulkCopy bulkcopy = new SqlBulkCopy(myConnection))
                {
                    try
                    {
                        
                        bulkcopy.DestinationTableName = tableName;
                        // The whole table is sent as one batch.
                        bulkcopy.BatchSize = myTable.Rows.Count;
                        bulkcopy.WriteToServer(myTable);
                        bulkcopy.Close();
                        myTable.Dispose();
                        uploadStatus = true;
                    }
                    catch (Exception ex)
                    {
                        errorMessage = "SQL Bulk upload failed, exception message: " + ex.Message;
                        bulkcopy.Close();
                        myTable.Dispose();
                        uploadStatus = false;
                    }

                }
                

            }
            catch (Exception ex) 
            {
                // Errors from building the DataTable, such as a failed value conversion, end up
                // here with uploadStatus still false.
                errorMessage = "Exception detected while creating data table, exception message: " + ex.Message;
            }

            return uploadStatus;
        }

        /// <summary>
        /// Clear Lists
        /// </summary>
        public void ClearLists() {
            // Configuration, rows and seen keys are cleared; the connection and the CFG station
            // and device are kept.
            this.dataConfig.Clear();
            this.initalDataFrame.Clear();
            this.finalDataFrame.Clear();
            this.uniqueEntries.Clear();
        }


        /// <summary>
        /// Disconnect from server
        /// </summary>
        public void ServerDisconnect() 
        {
            // Windows auth with a provider other than SQL Server opens only the SqlClient
            // connection, and leaves myConn null here.
            if (provider != "SQL Server" && this.myConn != null)
            {
                this.myConn.Close();
                this.myConn.Dispose();
            }
            else if (this.myConnection != null)
            {
                // Also reached with the SQL Server provider, and whenever myConn is null.
                SqlServerDisconnect();
            }
        }

        public void SqlServerDisconnect() 
        {
            // Requires that a SqlClient connection was created; with myConnection null, this call
            // throws.
            this.myConnection.Close();
            this.myConnection.Dispose();
        }


    }
}
