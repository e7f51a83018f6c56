/*
 * Uploads delimited data files into database tables described by configuration files in the
 * SQL_Servers folder, then deletes, archives or timestamps each file and logs failures to a CSV
 * file. Main runs ReadDataFiles. ReadDataFiles has CommonFileOperations fill the TableList and
 * DataPathCounts from each server file and attaches a configuration path to each entry. It then
 * walks the entries in order with one reused DataLayer, and each matched file is read, checked,
 * uploaded and passed to ArchiveFile. Errors from every stage gather in the shared errorMessages
 * list, which is written in one go through CreateErrorLog at the end.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Linq;

namespace Wavebase_Data
{
    class Program
    {
        /// <summary>
        /// Reads the server files and locates each table's configuration file; it is handed
        /// myCounts and myTables to fill.
        /// </summary>
        private CommonFileOperations myOperations = new CommonFileOperations();
        /// <summary>
        /// Tracks, per full data path, a read count against a specified count; a file is deleted or
        /// archived only when the two are equal.
        /// </summary>
        private DataPathCounts myCounts = new DataPathCounts();
        /// <summary>
        /// Ordered table entries, addressed by index from 0 to GetCount() - 1 in ReadDataFiles.
        /// </summary>
        private TableList myTables = new TableList();

        /// <summary>
        /// Shared across the run: ReadDataFiles appends CSV lines and exception texts, DataCheck
        /// receives it by ref, and it is written to a log only if it ends non-empty.
        /// </summary>
        private List<string> errorMessages = new List<string>();

        /// <summary>
        /// Builds a filename-safe timestamp from DateTime.Now in the invariant culture's format,
        /// whatever the current culture. Index 0 becomes yyMMdd and index 1 HHmmss, e.g.
        /// "03/07/2024 13:05:09" gives "240307" and "130509".
        /// </summary>
        private string[] GetFilenameDateTime()
        {
            // The invariant culture prints "MM/dd/yyyy HH:mm:ss", so splitting on spaces gives the
            // date and the time, with a third item only if an AM/PM designator is present. In that
            // format the parts are already two digits, so the padding and conversion below only
            // change values given in a shorter or 12-hour form.
            string[] dateList = (System.DateTime.Now).ToString(System.Globalization.CultureInfo.InvariantCulture).Split(' ');
            string[] date = dateList[0].Split('/');
            string[] time = dateList[1].Split(':');

            // Converts a 12-hour time to 24 hours: "1:05:09 PM" gives hour "13", "12:30:00 AM"
            // gives "00", and 12 PM stays "12".
            if (dateList.Length == 3)
            {
                string timeDay = dateList[2];
                int timeHr;
                if (timeDay == "PM" && time[0] != "12")
                {
                    // An hour that does not parse is left unchanged.
                    if (int.TryParse(time[0], out timeHr))
                    {
                        timeHr += 12;
                        time[0] = timeHr.ToString();
                    }
                }
                if (timeDay == "AM" && time[0] == "12")
                {
                    time[0] = "00";
                }
            }

            if (date[0].Length == 1)
            {
                date[0] = "0" + date[0];
            }
            if (date[1].Length == 1)
            {
                date[1] = "0" + date[1];
            }
            // A four-digit year keeps its last two digits, so "2024" becomes "24"; any other
            // length is used as is.
            if (date[2].Length == 4)
            {
                date[2] = date[2].Substring(2, 2);
            }

            if (time[0].Length == 1)
            {
                time[0] = "0" + time[0];
            }
            if (time[1].Length == 1)
            {
                time[1] = "0" + time[1];
            }
            if (time[2].Length == 1)
            {
                time[2] = "0" + time[2];
            }

            // The date parts arrive as month/day/year, so indexes 2, 0, 1 give yyMMdd.
            string newDate = date[2] + date[0] + date[1];
            string newTime = time[0] + time[1] + time[2];
            // The split array is reused as the result; an AM/PM item stays at index 2, and callers
            // read only indexes 0 and 1.
            dateList[0] = newDate;
            dateList[1] = newTime;

            return dateList;
        }

        /// <summary>
        /// Creates a new log under Logs in the working directory named like
        /// "240307,130509,WavebaseData.LOG" and writes the CSV header. The caller then appends
        /// the messages after it. The Logs folder is made if it is missing.
        /// </summary>
        private string CreateErrorLog()
        {
            string[] dateTime = GetFilenameDateTime();

            // Paths are built with backslash separators, as everywhere in this class.
            string dataPath = Directory.GetCurrentDirectory() + "\\Logs\\";
            string newPath = dataPath + dateTime[0] + "," + dateTime[1] + ",WavebaseData.LOG";

            // Write to the file
            Directory.CreateDirectory(dataPath);
            // WriteAllText replaces a file of the same name, which happens if two logs are created
            // within the same second.
            File.WriteAllText(newPath, "DateTime,Filename,ErrorMessage\r\n");

            return newPath;
        }

        /// <summary>
        /// Moves a processed file into an Archive folder under dataPath, creating the folder when
        /// missing. fileType 2 merges the file into one archive file of the same name, dropping the
        /// first line of each later file as a header; fileType 1 moves the file as is. With
        /// errorFound set, the file is also moved under a timestamped name, e.g. data.csv with
        /// 240307 and 130509 becomes Archive\data,240307,130509.csv. So fileType 0 with an error
        /// does only that timestamped move, and fileType 0 without one does nothing.
        /// </summary>
        private void ArchiveFile(string dataPath, string file, bool errorFound, int fileType)
        {
            if (errorFound)
            {
                if (fileType == 2)
                {
                    string archivePath = dataPath + "\\Archive";
                    // Only the name after the last '\' or '/' is kept, so the archive copy sits
                    // directly in Archive whatever folder the file came from.
                    string formattedArchivePath = file.Substring(file.LastIndexOfAny(new char[] { '\\', '/' }) + 1);
                    string newpath = archivePath + "\\" + formattedArchivePath;

                    // For a failed fileType 2 file, its rows after the first are appended to the
                    // existing archive copy, or the whole file is copied if there is none; the
                    // original still goes through the timestamped move below.
                    if (File.Exists(newpath))
                    {
                        string[] lines = File.ReadAllLines(file);
                        List<string> newLines = new List<string>();
                        for (int i = 0; i < lines.Length; i++)
                        {
                            if (i != 0)
                            {
                                newLines.Add(lines[i]);
                            }
                        }

                        File.AppendAllLines(newpath, newLines);
                    }
                    else
                    {
                        if (System.IO.Directory.Exists(archivePath))
                        {
                            File.Copy(file, newpath);
                        }
                        else
                        {
                            System.IO.Directory.CreateDirectory(archivePath);
                            File.Copy(file, newpath);
                        }
                    }
                }

                // Append the error order number to the filename of the file that encountered an error
                string[] dateTime = GetFilenameDateTime();
                // The path must contain a '.', since LastIndexOf returns -1 otherwise and
                // Substring(0, -1) throws; the timestamp is inserted before the extension.
                string filenameSection1 = file.Substring(0, file.LastIndexOf('.'));
                string filenameSection2 = file.Substring(file.LastIndexOf('.') + 1);
                string newFilename = filenameSection1 + "," + dateTime[0] + "," + dateTime[1] + "." + filenameSection2;

                string path = dataPath + "\\Archive";
                string formattedPath = newFilename.Substring(newFilename.LastIndexOfAny(new char[] { '\\', '/' }) + 1);
                string newNewPath = path + "\\" + formattedPath;

                // File.Move throws if the timestamped name already exists in Archive.
                if (System.IO.Directory.Exists(path))
                {
                    File.Move(file, newNewPath);
                }
                else
                {
                    Directory.CreateDirectory(path);
                    File.Move(file, newNewPath);
                }
            }
            else
            {
                // fileType 1 moves the file under its own name; File.Move throws if Archive
                // already holds that name.
                if (fileType == 1)
                {
                    string path = dataPath + "\\Archive";
                    string formattedPath = file.Substring(file.LastIndexOfAny(new char[] { '\\', '/' }) + 1);
                    string newpath = path + "\\" + formattedPath;

                    if (Directory.Exists(path))
                    {
                        File.Move(file, newpath);
                    }
                    else
                    {
                        Directory.CreateDirectory(path);
                        File.Move(file, newpath);
                    }
                }
                else if (fileType == 2)
                {
                    string dataP = dataPath + "\\Archive";
                    string formattedP = file.Substring(file.LastIndexOfAny(new char[] { '\\', '/' }) + 1);
                    string path = dataP + "\\" + formattedP;

                    // An existing archive copy receives this file's rows minus the first line, and
                    // the source is then deleted to match the move in the other branches;
                    // otherwise the whole file is moved, header included.
                    if (File.Exists(path))
                    {
                        string[] lines = File.ReadAllLines(file);
                        List<string> newLines = new List<string>();
                        for (int i = 0; i < lines.Length; i++)
                        {
                            if (i != 0)
                            {
                                newLines.Add(lines[i]);
                            }
                        }

                        File.AppendAllLines(path, newLines);
                        File.Delete(file);
                    }
                    else if (System.IO.Directory.Exists(dataP))
                    {
                        File.Move(file, path);
                    }
                    else
                    {
                        System.IO.Directory.CreateDirectory(dataP);
                        File.Move(file, path);
                    }
                }
            }
        }

        /// <summary>
        /// Runs the whole load: it gathers table entries, attaches configuration paths, processes
        /// each entry's files and writes the error log. An exception inside one entry is logged
        /// with its server and table, and the loop moves on to the next entry. An exception outside
        /// that per-entry try ends processing, but the errors collected so far are still written.
        /// </summary>
        private void ReadDataFiles()
        {
            // Look at files in the configuration file directory
            try
            {
                // Iterate through the list of SQL INI configuration files
                string[] serverIniList = Directory.GetFiles(Directory.GetCurrentDirectory() + "\\SQL_Servers");
                foreach (string serverIni in serverIniList)
                {
                    // Collect the tables listed in the server configuration file
                    myOperations.GetTableList(serverIni, myCounts, myTables);
                }

                // Get configurations for all necessary tables and store them into the table list
                for (int i = 0; i < myTables.GetCount(); i++)
                {
                    string servName = myTables.GetServerName(i);
                    string datbName = myTables.GetDatabaseName(i);
                    string tblName = myTables.GetTableName(i);

                    string tableConfigFilePath = myOperations.GetTableConfigurationFile(servName, datbName, tblName);

                    // An empty path leaves the entry's tableConfig as the empty string it started
                    // with.
                    if (tableConfigFilePath.Length > 0)
                    {
                        myTables.SetTableConfig(i, tableConfigFilePath);
                    }
                }

                // Create data layer to query to database and data with
                DataLayer myData = new DataLayer();
                for (int i = 0; i < myTables.GetCount(); i++)
                {
                    try
                    {
                        // Sets up data layer with the specific data
                        if(i == 0)
                        {
                            myData.SetProvider(myTables.GetProvider(i));
                            myData.ServerConnectDB(myTables.GetServerName(i), myTables.GetAuthMethod(i), myTables.GetUsername(i), myTables.GetPassword(i), myTables.GetPortNumber(i), myTables.GetDatabaseName(i));
                        }

                        // The first entry connects above. Later entries reconnect only when their
                        // server or database differs from what myData reports, so consecutive
                        // entries on the same database share one connection, even if their
                        // provider or credentials differ.
                        if(myTables.GetDatabaseName(i) != myData.GetDatabase() || myTables.GetServerName(i) != myData.GetServer())
                        {
                            myData.ServerDisconnect();
                            myData.SetProvider(myTables.GetProvider(i));
                            myData.ServerConnectDB(myTables.GetServerName(i), myTables.GetAuthMethod(i), myTables.GetUsername(i), myTables.GetPassword(i), myTables.GetPortNumber(i), myTables.GetDatabaseName(i));
                        }

                        string errorMessage = "";

                        string dataPath = myTables.GetDataPath(i);
                        string data = myTables.GetData(i);
                        // fullPath is also the key into myCounts, so entries with the same data
                        // path and data value share one count.
                        string fullPath = dataPath + "\\" + data;

                        // Assumes the asterisk symbol is present at a certain point in the filename
                        if (dataPath.Length > 0)
                        {
                            // The data value selects the file set: with "*" it is a name pattern,
                            // with "." it is one named file, and empty means every file in
                            // dataPath. Any other value reads nothing.
                            if (data.Contains("*"))
                            {
                                // Increase amount of times that path has been read if it needs to be
                                if(myCounts.GetTimesRead(fullPath) < myCounts.GetTimesSpecified(fullPath))
                                {
                                    // The count rises once per entry, before any matching file is
                                    // processed, so the delete or archive check below sees the
                                    // same value for every file of this entry.
                                    myCounts.FileRead(fullPath);
                                }

                                // Only the text after the first "*" is matched, as a
                                // case-insensitive substring of each file name. For example, data
                                // "sales*.csv" gives ".csv", so any name containing ".CSV" matches
                                // and the "sales" prefix plays no part.
                                string filename = data.Substring((data.IndexOf("*")+1));

                                // Files are listed from the folder part of fullPath, so a data
                                // value that contains its own backslash points into a subfolder of
                                // dataPath.
                                string[] fileList = Directory.GetFiles(fullPath.Substring(0, fullPath.LastIndexOf("\\")));
                                foreach (string file in fileList)
                                {
                                    string nameOnly = file.Substring(file.LastIndexOfAny(new char[] { '\\', '/' }) + 1);
                                    // Check file to see if it follows the format
                                    if (nameOnly.ToUpper().Contains(filename.ToUpper()))
                                    {
                                       // Start uploading process for all found  files
                                        myData.ReadFile(file, myTables.GetDataDelimiter(i), myTables.GetTableName(i));
                                        myData.ReadConfigurationFile(myTables.GetTableConfig(i));
                                        bool dataConfirmed = myData.DataCheck(ref this.errorMessages, file);

                                        // UploadData is the left operand, so it is called for
                                        // every matched file; a false dataConfirmed still takes
                                        // the error branch.
                                        if ( myData.UploadData(myTables.GetTableName(i), ref errorMessage) && dataConfirmed )
                                        {
                                            if (myCounts.GetTimesRead(fullPath) == myCounts.GetTimesSpecified(fullPath))
                                            {
                                                // Manage archive section
                                                if (myTables.GetArchiveOrDelete(i).ToLower() == "delete")
                                                {
                                                    File.Delete(file);
                                                }
                                                else if (myTables.GetArchiveOrDelete(i).ToLower() == "archive")
                                                {
                                                    ArchiveFile(dataPath, file, false, 1);
                                                }
                                            }
                                        }
                                        else
                                        {
                                            // Log to the list that there was an error on this
                                            if (errorMessage.Length > 0)
                                            {
                                                // Log lines follow the log header's order of time,
                                                // file name and message; this time uses the current
                                                // culture, unlike the log's file name.
                                                string filenameF = file.Substring(file.LastIndexOfAny(new char[] { '\\', '/' }) + 1);
                                                string dateTime = (System.DateTime.Now).ToString();
                                                errorMessage = dateTime + "," + filenameF + "," + errorMessage;
                                                errorMessages.Add(errorMessage);
                                            }

                                            // Manage archive section
                                            if (myCounts.GetTimesRead(fullPath) == myCounts.GetTimesSpecified(fullPath))
                                            {
                                                // Failed files go to ArchiveFile with fileType 0
                                                // whatever the delete or archive setting, which only
                                                // renames them with a timestamp and moves them into
                                                // Archive.
                                                ArchiveFile(dataPath, file, true, 0);
                                            }
                                        }

                                        // The same DataLayer serves every file and entry, so this
                                        // runs after each file whatever its result.
                                        myData.ClearLists();
                                    }
                                }
                            }
                            else if (data.Contains("."))
                            {
                                // Here the count rises only after the upload attempt, in both
                                // branches, unlike the pattern and folder cases, where it rises
                                // once before the files are read.
                                if (data.Contains(".") && File.Exists(fullPath))
                                {
                                    // Start uploading process for all found  files
                                    myData.ReadFile(fullPath, myTables.GetDataDelimiter(i), myTables.GetTableName(i));
                                    myData.ReadConfigurationFile(myTables.GetTableConfig(i));
                                    bool dataConfirmed = myData.DataCheck(ref this.errorMessages, fullPath);

                                    if (myData.UploadData(myTables.GetTableName(i), ref errorMessage) && dataConfirmed)
                                    {
                                        // Increase the amount of times a file has been read if needed
                                        if (myCounts.GetTimesRead(fullPath) < myCounts.GetTimesSpecified(fullPath))
                                        {
                                            myCounts.FileRead(fullPath);
                                        }

                                        if (myCounts.GetTimesRead(fullPath) == myCounts.GetTimesSpecified(fullPath))
                                        {
                                            // Manage archive section
                                            if (myTables.GetArchiveOrDelete(i).ToLower() == "delete")
                                            {
                                                File.Delete(fullPath);
                                            }
                                            else if (myTables.GetArchiveOrDelete(i).ToLower() == "archive")
                                            {
                                                // fileType 2 merges repeated uploads of this file
                                                // name into one archive file.
                                                ArchiveFile(dataPath, fullPath, false, 2);
                                            }
                                        }
                                    }
                                    else
                                    {
                                        // Log to the list that there was an error on this
                                        if (errorMessage.Length > 0)
                                        {
                                            string filename = fullPath.Substring(fullPath.LastIndexOf('\\') + 1);
                                            string dateTime = (System.DateTime.Now).ToString();
                                            errorMessage = dateTime + "," + filename + "," + errorMessage;
                                            errorMessages.Add(errorMessage);
                                        }

                                        // Increase the amount of times it has been read if needed
                                        if (myCounts.GetTimesRead(fullPath) < myCounts.GetTimesSpecified(fullPath))
                                        {
                                            myCounts.FileRead(fullPath);
                                        }

                                        if (myCounts.GetTimesRead(fullPath) == myCounts.GetTimesSpecified(fullPath))
                                        {
                                            // A failed named file is merged into Archive under its
                                            // own name and also moved there with a timestamp,
                                            // through fileType 2 with the error flag.
                                            ArchiveFile(dataPath, fullPath, true, 2);
                                        }
                                    }
                                    myData.ClearLists();
                                }
                            }
                            else if(data.Length == 0)
                            {
                                // As in the pattern case, the count rises once per entry before
                                // its files are handled.
                                if (myCounts.GetTimesRead(fullPath) < myCounts.GetTimesSpecified(fullPath))
                                {
                                    myCounts.FileRead(fullPath);
                                }
                                // Read all files in that path
                                string[] directoryFiles = Directory.GetFiles(dataPath);

                                foreach (string file in directoryFiles)
                                {
                                    // Start uploading process for all found  files
                                    myData.ReadFile(file, myTables.GetDataDelimiter(i), myTables.GetTableName(i));
                                    myData.ReadConfigurationFile(myTables.GetTableConfig(i));
                                    bool dataConfirmed = myData.DataCheck(ref this.errorMessages, file);

                                    if (myData.UploadData(myTables.GetTableName(i), ref errorMessage) && dataConfirmed)
                                    {
                                        if (myCounts.GetTimesRead(fullPath) == myCounts.GetTimesSpecified(fullPath))
                                        {
                                            // Manage archive section
                                            if (myTables.GetArchiveOrDelete(i).ToLower() == "delete")
                                            {
                                                File.Delete(file);
                                            }
                                            else if (myTables.GetArchiveOrDelete(i).ToLower() == "archive")
                                            {
                                                ArchiveFile(dataPath, file, false, 1);
                                            }
                                        }
                                    }
                                    else
                                    {
                                        // Log to the list that there was an error on this
                                        if (errorMessage.Length > 0)
                                        {
                                            string filename = file.Substring(file.LastIndexOfAny(new char[] { '\\', '/' }) + 1);
                                            string dateTime = (System.DateTime.Now).ToString();
                                            errorMessage = dateTime + "," + filename + "," + errorMessage;
                                            errorMessages.Add(errorMessage);
                                        }

                                        if (myCounts.GetTimesRead(fullPath) == myCounts.GetTimesSpecified(fullPath))
                                        {
                                            ArchiveFile(dataPath, file, true, 0);
                                        }
                                    }

                                    myData.ClearLists();
                                }
                            }
                        }
                    }
                    catch (Exception errorException)
                    {
                        // Processing continues with the next entry, and the connection opened for
                        // earlier entries stays as it was.
                        string errorMessage = "Exception detected while reading data for server: " + myTables.GetServerName(i) + ", table: " + myTables.GetTableName(i) + ". Exception message: " + errorException.Message;
                        errorMessages.Add(errorMessage);
                    }
                }

                // Closes the last connection once all entries are done.
                myData.ServerDisconnect();

            }
            catch (Exception readerException)
            {
                string errorMessage = "Exception detected while reading SQL INI files, exception message: " + readerException.Message;
                errorMessages.Add(errorMessage);
            }

            // If there are erorrs, then create an error log and write all errors in it
            if (errorMessages.Count > 0)
            {
                // CreateErrorLog writes the header line and returns the new path, and the
                // collected messages are appended after it.
                File.AppendAllLines(CreateErrorLog(), errorMessages);
            }

        }

        /// <summary>
        /// Command-line arguments are ignored; one Program instance holds all the state for a
        /// single run.
        /// </summary>
        static void Main(string[] args)
        {
            Program myProgram = new Program();
            myProgram.ReadDataFiles();
        }
    }
}
