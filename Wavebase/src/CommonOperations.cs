/*
 * Keeps server connection settings, database lists and table entries in per-server INI files under
 * a SQL_Servers folder, keeps a flat list of server names in SQL_Server_List.txt, and keeps one
 * column-configuration file per table under TableConfiguration. Each server file holds a [Server]
 * section, where one Database= line carries a comma list of database names, and a [Tables] section
 * of Database= headers, each followed by TableN= entries whose values are comma-separated fields.
 * Every method rereads its file with File.ReadAllLines, edits the lines in memory and writes the
 * whole file back, so nothing is cached between calls. ReadOldWavebaseINI converts an older INI
 * layout into this one, and the table methods expect entries to have been added and renumbered
 * through AddTable, ReNumberTables and RemoveTable.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Wavebase_Data;

namespace Wavebase
{ 
    /// <summary>
    /// Every path is built from Directory.GetCurrentDirectory() at call time, so the files used
    /// depend on the process working directory when each method runs. No method here creates the
    /// SQL_Servers or TableConfiguration folders. Most public methods catch any exception and
    /// rethrow a plain Exception whose message names the item and includes the original message.
    /// </summary>
    public class CommonOperations
    {

        /// <summary>
        /// One Security instance serves encryption in CreateServerFile and ReadOldWavebaseINI and
        /// decryption in GetServerConnectionParams. All three pass the same passphrase literal, so
        /// a password is only recoverable while these literals stay identical.
        /// </summary>
        Security mySecurity = new Security();

        public CommonOperations()
        {

        }


        /// <summary>
        /// Turns a server or database name into a file-name fragment by replacing each of \ * /
        /// &lt; &gt; : ? and . with an underscore, so "srv.a\inst" becomes "srv_a_inst". Each
        /// server INI path and table config path passes its name through here, so lookups must
        /// sanitize the same way the writer did. Different names can map to one fragment, for
        /// example "srv.a" and "srv_a". A null argument throws a NullReferenceException at the
        /// first Contains call.
        /// </summary>
        private String RemoveIllegalChars(String str)
        {
            if (str.Contains("\\"))
            {
                str = str.Replace("\\", "_");
            }

            if (str.Contains("*"))
            {
                str = str.Replace("*", "_");
            }

            if (str.Contains("/"))
            {
                str = str.Replace("/", "_");
            }

            if (str.Contains("<"))
            {
                str = str.Replace("<", "_");
            }

            if (str.Contains(">"))
            {
                str = str.Replace(">", "_");
            }

            if (str.Contains(":"))
            {
                str = str.Replace(":", "_");
            }

            if (str.Contains("?"))
            {
                str = str.Replace("?", "_");
            }

            // Dots are replaced too, so the ".ini" and ".config" suffixes added by callers are the
            // only dots left in the resulting file names.
            if (str.Contains("."))
            {
                str = str.Replace(".", "_");
            }

            return str;

        } // RemoveIllegalChars

        /// <summary>
        /// Reverses the older password encoding read by ReadOldWavebaseINI. The input must have an
        /// even length, because each pass reads two characters; an odd length throws on the index
        /// KVC + 1. The output has one character per hex pair, so "4142" yields two characters.
        /// </summary>
        private string OldPasswordDecrypt(string encryptedPassword)
        {
            /*
             *  encryptedPassword = encrypted password to be deciphered; i.e. 0F25AB. Each pair of
             *  hexadecimal digits makes up one character.
             *  
             *  Each byte is XORed (^) with every character of the key value, starting from the last one,
             *  then the character's position number (starting at one) is subtracted.
             */

            Int32 KVC, X;
            byte Y;
            string decryptedPassword = "";
            // The key's characters are combined only by XOR, so their order does not change the
            // result; every byte is XORed with all of them in turn.
            string sKeyValue = "star*";
            int count = 0;
            // KVC advances two characters per loop while count advances by one, so the first pair
            // is handled with count 1, the second with count 2, and so on.
            for (KVC = 0; KVC < encryptedPassword.Length; KVC += 2 /* starting place adjustment for each hexadecimal value = character */)
            {
                count = count + 1; // increase by one for each character position number.
                // Two hex digits such as '0' and 'F' form "0x0F", which ToInt32 with base 16
                // accepts, giving 15. Non-hex characters throw a FormatException.
                Y = System.Convert.ToByte(System.Convert.ToInt32("0x" + encryptedPassword[KVC] + encryptedPassword[KVC + 1], 16));
                for (X = sKeyValue.Length - 1; X >= 0; X--)
                {
                    char sKeyFormingCharacter = sKeyValue[X];
                    Y = (byte)(Y ^ (System.Convert.ToByte(sKeyFormingCharacter)));
                }

                // The 1-based position is subtracted after the XOR, so identical hex pairs at
                // different positions decode to different characters. The cast back to byte keeps
                // only the low 8 bits of the result.
                Y = (byte)(Y - count);

                decryptedPassword = decryptedPassword + System.Convert.ToChar(Y);
            }

            return decryptedPassword;

        } // OldPasswordDecrypt

        /// <summary>
        /// Reports whether a settings file exists for the server, using the same sanitized path
        /// that CreateServerFile writes. For example, "srv\inst" is looked up as
        /// SQL_Servers\srv_inst.ini under the current directory.
        /// </summary>
        public Boolean DoesFileExist(String server)
        {
            server = RemoveIllegalChars(server);
            String myDirectory = Directory.GetCurrentDirectory();
            String configDirectory = myDirectory + @"\SQL_Servers\" + server + @".ini";
            if (File.Exists(configDirectory))
            {
                return true;
            }
            else
            {
                return false;
            }
        } // DoesFileExist

        /// <summary>
        /// Writes a fresh server INI file, replacing any existing one for that server, with the
        /// given connection values and one empty table block for the first database. auth is
        /// matched with Contains("SQL"), so any value containing that text encrypts the password,
        /// and any other value stores an empty Password= entry.
        /// </summary>
        public void CreateServerFile(String server, String database, String auth, String username, String password, String portNumber, String keyProvider)
        {
            try
            {
                String secured = "";

                // check to see if user selected windows credentails as authentication method
                // before encrypting password - simply because we don't store password
                // of logged in user, it's being passed to the program automatically. We
                // are not gaining access to the username\passwords to log into Windows
                if (auth.Contains("SQL"))
                {
                    // The stored text is whatever EncryptStringAES returns for this passphrase.
                    // GetServerConnectionParams decrypts it with the same literal.
                    secured = mySecurity.EncryptStringAES(password, "YOUR_AES_PASSPHRASE");
                }
                else
                {
                    secured = "";
                }


                // Authentication= is written before Password= on purpose.
                // GetServerConnectionParams reads lines in order and only decrypts the password
                // once it has already seen an authentication value of "SQL".
                List<String> configData = new List<String>();
                configData.Add("[Server]");
                configData.Add("Provider=" + keyProvider);
                configData.Add("ServerName=" + server);
                configData.Add("Authentication=" + auth);
                configData.Add("UserID=" + username);
                configData.Add("Password=" + secured);
                configData.Add("Database=" + database);
                configData.Add("Port=" + portNumber);
                // The [Tables] section starts with a Database= header for the initial database, so
                // AddTable can append Table0 under it later. The [Server] Database= line is the
                // comma list that AddDatabase extends.
                configData.Add("[Tables]");
                configData.Add("Database=" + database);

                // Sanitizing happens after the content is built, so the ServerName= entry keeps
                // the raw name and only the file name is altered. The catch below reports the
                // sanitized name if the failure comes after this line.
                server = RemoveIllegalChars(server);
                String myDirectory = Directory.GetCurrentDirectory();
                // File.WriteAllLines overwrites an existing file and throws if SQL_Servers is
                // missing under the current directory.
                File.WriteAllLines((myDirectory + @"\SQL_Servers\" + server + @".ini"), configData);
            }
            catch (Exception ex)
            {
                throw new Exception("Exception detected while creating server INI file for " + server + ", exception message: " + ex.Message);
            }
        } // CreateServerFile

        /// <summary>
        /// Converts one older-format INI file into the current layout, deletes the old file,
        /// records the server name in SQL_Server_List.txt, and renames matching table config files
        /// to the server,database,table naming used by CreateTableConfigFile. Exceptions are not
        /// caught here, so file errors reach the caller unwrapped. The per-line checks use Contains
        /// and run in sequence, so a line that matches several keys updates each of them.
        /// </summary>
        public void ReadOldWavebaseINI(String filename)
        {
            // updated to v2.0.10.2.0 to support older version of Wavebase INI files. We don't
            // want end users abandoning the new version of Wavebase due to the fact they can't
            // load up their previously saved Ini files. This function will determine which server INI file
            // is being referenced

            string username = "";
            string passwordEncoded = "";
            string port = "";
            string provider = "";
            string authMethod = "";
            string database = "";
            string serverName = "";

            // The flag stays on from the line after [DatabaseTables] up to the line before
            // [LastUpdate]. Lines in that range are carried into the new [Tables] section
            // unchanged.
            bool readTableParams = false;
            // was getting an error therefore tableList cannot be set to null as it requires
            // an index - feature: if ini file has no tables, it will be created, so we want an
            // index of [0]
            List<String> tableList = new List<string>();

            // The whole old file is read once. Values from later lines overwrite earlier ones,
            // because every matching line reassigns its variable.
            String[] serverData = File.ReadAllLines(filename);
            foreach (String line in serverData)
            {
                if (line.Contains("UserID="))
                {
                    username = line.Substring(line.LastIndexOf('=') + 1);
                }

                if (line.Contains("Password="))
                {
                    // The password is decoded only if an Authentication= line has already been
                    // read and mapped to "SQL". If Password= comes first in the old file,
                    // authMethod is still "" and the password is dropped.
                    if (authMethod == "SQL")
                    {
                        string pass = line.Substring(line.LastIndexOf('=') + 1);

                        // V2.0.10.2 uses the encryption method "old password decrypt function"
                        passwordEncoded = OldPasswordDecrypt(pass);
                    }
                    else
                    {
                        passwordEncoded = "";
                    }
                }

                if (line.Contains("Port="))
                {
                    port = line.Substring(line.LastIndexOf('=') + 1);
                }

                // Only the presence of a keyProvider= line matters; its value is ignored and
                // provider becomes "SQL Server". Without that line, the new file gets an empty
                // Provider= entry.
                if (line.Contains("keyProvider="))
                {
                    provider = "SQL Server";
                }

                if (line.Contains("Authentication="))
                {
                    authMethod = line.Substring(line.LastIndexOf('=') + 1);
                    // Only the exact old value "auServer" maps to "SQL". Every other value,
                    // including an empty one, becomes "Windows", which later makes the password be
                    // stored empty.
                    if (authMethod == "auServer")
                    {
                        authMethod = "SQL";
                    }
                    else
                    {
                        authMethod = "Windows"; // file uses auWindows
                    }
                }

                // Any line containing "Database=" sets the value, including ones inside the table
                // range, so the last such line in the file wins.
                if (line.Contains("Database="))
                {
                    database = line.Substring(line.LastIndexOf('=') + 1);
                }

                if (line.Contains("ServerName="))
                {
                    serverName = line.Substring(line.LastIndexOf('=') + 1);
                }

                // The order of these checks keeps both section headers out of tableList.
                // [LastUpdate] clears the flag before the add, and [DatabaseTables] sets it only
                // after the add.
                if (line.Contains("[LastUpdate]"))
                {
                    readTableParams = false;
                }

                if (readTableParams)
                {
                    tableList.Add(line);
                }

                // flag to determine table configurations - start of reading
                if (line.Contains("[DatabaseTables]"))
                {
                    // indicates table config paramters following
                    readTableParams = true;
                }

            } // end for each

            // The target file name comes from the ServerName= value sanitized the same way
            // DoesFileExist and CreateServerFile do it. If no ServerName= line was read, the name
            // is empty.
            String newFileName = RemoveIllegalChars(serverName);
            String myDirectory = Directory.GetCurrentDirectory();
            newFileName = myDirectory + @"\SQL_Servers\" + newFileName + @".ini";
            // When a current-format file for this server already exists, the old file's values are
            // discarded and only the old file is removed. The server list update and table file
            // renames below still run.
            if (File.Exists(newFileName))
            {
                // server already exists simply remove the old file
                File.Delete(filename);
            }
            else
            {
                // server doesn't exists create a new file in exisiting directory
                // SQL_Server

                // time to write a new file - using the old data:
                String secured = "";

                // Rebuilds the same line layout as CreateServerFile, so the other readers in this
                // class can parse the result.
                List<String> configData = new List<String>();
                configData.Add("[Server]");
                configData.Add("Provider=" + provider);
                configData.Add("ServerName=" + serverName);
                configData.Add("Authentication=" + authMethod);
                configData.Add("UserID=" + username);

                // check to see if user selected windows credentails as authentication method
                // before encrypting password - simply because we don't store password
                // of logged in user, it's being passed to the program automatically. We
                // are not gaining access to the username\passwords to log into Windows
                if (authMethod == "SQL")
                {
                    secured = mySecurity.EncryptStringAES(passwordEncoded, "YOUR_AES_PASSPHRASE");
                }
                else
                {
                    // authMethod = Windows, no need to save the password - cannot imagine a scenario when
                    // a database would have the same username and password on SQL Server therefore, we should save some space
                    // and leave that entry blank.

                    secured = "";
                }

                configData.Add("Password=" + secured);
                configData.Add("Database=" + database);
                configData.Add("Port=" + port);
                configData.Add("[Tables]");
                configData.Add("Database=" + database);

                // Old table lines go directly under the single Database= header. They keep their
                // old text, so they must already have the key=value,... shape the table methods
                // expect.
                foreach (String tableTmp in tableList)
                {
                    configData.Add(tableTmp);
                }

                File.WriteAllLines(newFileName, configData);

                // delete the old file
                File.Delete(filename);
            } // end else


            // update the list of server names (replacing illegal chars)
            String serverNamesFile = myDirectory + @"\SQL_Server_List.txt";
            // The server list stores the raw ServerName value, not the sanitized one, matching
            // what AddServer stores. Duplicates are detected by exact whole-line comparison.
            if (!File.Exists(serverNamesFile))
            {
                File.WriteAllText(serverNamesFile, serverName + Environment.NewLine);
            }
            else
            {
                if (!File.ReadAllLines(serverNamesFile).Contains(serverName))
                {
                    // this server doesn't exist in the file; add it
                    File.AppendAllText(serverNamesFile, serverName + Environment.NewLine);
                }
            }


            // update  any table configuration files (replacing illegal chars)
            foreach (String tableTmp in tableList)
            {
                // The table name is field 1 of the whole carried-over line split on commas, so
                // every line collected from the table range must contain at least one comma or
                // this throws. For example, "T1=x,Orders,..." gives "Orders".
                String tableName = tableTmp.Split(',')[1];
                String oldFilename = myDirectory + @"\TableConfiguration" + @"\" + tableName + @".config";
                if (File.Exists(oldFilename))
                {
                    String fixedServer = RemoveIllegalChars(serverName);
                    // The new name uses the sanitized server but the database value as read,
                    // unlike CreateTableConfigFile, which sanitizes both. File.Move throws if a
                    // file with the new name already exists.
                    String newFilename = myDirectory + @"\TableConfiguration" + @"\" + fixedServer + @"," + database + @"," + tableName + @".config";
                    File.Move(oldFilename, newFilename);
                }
            }


        } // ReadOldWavebaseINI



        /// <summary>
        /// Records a server name in SQL_Server_List.txt, creating the file when absent. The name is
        /// appended only if no line already equals it exactly, so "srv" and "SRV" are kept as
        /// separate entries.
        /// </summary>
        public void AddServer(String server)
        {
            try
            {
                String myDirectory = Directory.GetCurrentDirectory();
                if (File.Exists(myDirectory + @"\SQL_Server_List.txt"))
                {
                    // ReadAllLines yields a string array, so this Contains is the LINQ
                    // exact-element match, not a substring search.
                    if (!File.ReadAllLines(myDirectory + @"\SQL_Server_List.txt").Contains(server))
                    {
                        File.AppendAllText((myDirectory + @"\SQL_Server_List.txt"), server + Environment.NewLine);
                    }
                }
                else
                {
                    File.WriteAllText((myDirectory + @"\SQL_Server_List.txt"), server + Environment.NewLine);
                }
            }
            catch (Exception ex)
            {
                throw new Exception("Exception detected while adding " + server + " to server list file, exception message: " + ex.Message);
            }
        } // AddServer

        /// <summary>
        /// Returns the value after the last '=' on the first line containing "Authentication=", for
        /// example "SQL" or "Windows".
        /// </summary>
        public String GetAuthType(String server)
        {
            try
            {
                server = RemoveIllegalChars(server);
                String myDirectory = Directory.GetCurrentDirectory();
                String configName = myDirectory + @"\SQL_Servers\" + server + @".ini";

                if (File.Exists(configName))
                {
                    String[] serverData = File.ReadAllLines(configName);
                    foreach (String line in serverData)
                    {
                        if (line.Contains("Authentication="))
                        {
                            return line.Substring(line.LastIndexOf('=') + 1);
                        }
                    }
                }

                // Returns null both when the file is missing and when it has no Authentication=
                // line, so callers cannot tell those two cases apart.
                return null;
            }
            catch (Exception ex)
            {
                throw new Exception("Exception detected while getting authentication type from " + server + " INI file, exception message: " + ex.Message);
            }
        } // getAuthType

        /// <summary>
        /// Fills the ref arguments from the server's INI file. Each argument is overwritten only
        /// when its key is found, so values the caller passed in survive when a key is absent, and
        /// all of them survive when the file does not exist.
        /// </summary>
        public void GetServerConnectionParams(String server, ref String username, ref String password,
            ref String port, ref String provider, ref String authMethod)
        {

            try
            {
                server = RemoveIllegalChars(server);
                String myDirectory = Directory.GetCurrentDirectory();
                String configName = myDirectory + @"\SQL_Servers\" + server + @".ini";

                // Each key is matched by substring, so "Provider=" also matches a line such as
                // "keyProvider=" if one is present.
                if (File.Exists(configName))
                {
                    String[] serverData = File.ReadAllLines(configName);
                    foreach (String line in serverData)
                    {
                        if (line.Contains("UserID="))
                        {
                            username = line.Substring(line.LastIndexOf('=') + 1);
                        }

                        if (line.Contains("Password="))
                        {
                            // The password is decrypted only if authMethod already holds "SQL"
                            // when the Password= line is reached. In files written by
                            // CreateServerFile, Authentication= comes first. If the Password= line
                            // were read first, the caller's incoming authMethod value would
                            // decide.
                            if (authMethod == "SQL")
                            {
                                // Unlike the other keys, which take the text after the last '=',
                                // this takes everything after the first '='. Any '=' inside the
                                // stored value therefore stays part of the text passed to
                                // DecryptStringAES.
                                string encrypted = line.Substring(line.IndexOf('=') + 1);
                                password = mySecurity.DecryptStringAES(encrypted, "YOUR_AES_PASSPHRASE");
                            }
                            else
                            {
                                password = "";
                            }
                        }

                        if (line.Contains("Port="))
                        {
                            port = line.Substring(line.LastIndexOf('=') + 1);
                        }

                        if (line.Contains("Provider="))
                        {
                            provider = line.Substring(line.LastIndexOf('=') + 1);
                        }

                        if (line.Contains("Authentication="))
                        {
                            authMethod = line.Substring(line.LastIndexOf('=') + 1);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                throw new Exception("Exception detected while getting server connection parameters from " + server + " INI file, excpetion message: " + ex.Message);
            }
        } // GetServerConnectionParams

        /// <summary>
        /// Registers another database for a server in two places. It appends ",database" to the
        /// [Server] Database= line and appends a new Database= header at the end of the file to
        /// start that database's table block. For example, "Database=A" becomes "Database=A,B", and
        /// "Database=B" is added as the last line. No duplicate check is made, and nothing happens
        /// if the file is missing.
        /// </summary>
        public void AddDatabase(String server, String database)
        {
            try
            {
                List<String> updatedData = new List<String>();
                server = RemoveIllegalChars(server);
                String myDirectory = Directory.GetCurrentDirectory();
                String configName = myDirectory + @"\SQL_Servers\" + server + @".ini";

                if (File.Exists(configName))
                {
                    String[] serverData = File.ReadAllLines(configName);
                    
                    bool replace = false, serverLocation = false;
                    String replacement = "";
                    foreach (String line in serverData)
                    {
                        if (line.Contains("[Server]"))
                        {
                            serverLocation = true;
                        }

                        // The [Tables] check runs before the Database= test on the same pass, so
                        // the table-section headers are never treated as the [Server] database
                        // list.
                        if (line.Contains("[Tables]"))
                        {
                            serverLocation = false;
                        }

                        if (serverLocation)
                        {
                            if (line.Contains("Database="))
                            {
                                // replace is cleared as soon as the edited line is emitted, so
                                // exactly one line is swapped for its extended form.
                                replacement = line + "," + database;
                                replace = true;
                            }
                        }


                        if (!replace)
                        {
                            updatedData.Add(line);
                        }
                        else
                        {
                            updatedData.Add(replacement);
                            replace = false;
                        }
                    }

                    // The new header goes last, which puts it after every existing table entry.
                    // AddTable then treats the end of the file as the end of this database's
                    // block.
                    updatedData.Add("Database=" + database);

                    File.WriteAllLines(configName, updatedData);
                }
            }
            catch (Exception ex)
            {
                throw new Exception("Exception detected while adding " + database + " to " + server + " INI file, exception message: " + ex.Message);
            }
        } // AddDatabase

        /// <summary>
        /// Splits the [Server] section's Database= value on commas. For example, "Database=A,B"
        /// yields {"A","B"}. Returns null when the file or that line is missing.
        /// </summary>
        public String[] GetDatabaseList(String server)
        {
            try
            {
                server = RemoveIllegalChars(server);
                String myDirectory = Directory.GetCurrentDirectory();
                String configName = myDirectory + @"\SQL_Servers\" + server + @".ini";

                if (File.Exists(configName))
                {
                    String[] serverData = File.ReadAllLines(configName);
                    bool serverLocation = false;

                    foreach (String line in serverData)
                    {
                        if (line.Contains("[Server]"))
                        {
                            serverLocation = true;
                        }

                        if (line.Contains("[Tables]"))
                        {
                            serverLocation = false;
                        }

                        if (serverLocation)
                        {
                            if (line.Contains("Database="))
                            {
                                return line.Substring(line.LastIndexOf('=') + 1).Split(new Char[] { ',' });
                            }
                        }
                    } // end for each
                }

                return null;
            }
            catch (Exception ex)
            {
                throw new Exception("Exception detected while getting list of databases from " + server + " INI file, exception message: " + ex.Message);
            }
        } // GetDatabaseList

        /// <summary>
        /// Collects the table entries under the Database= header in [Tables] whose value equals
        /// database. Each result is field 1 and field 2 of the entry joined by a comma. The list is
        /// empty, not null, when the file or database is missing.
        /// </summary>
        public List<String> GetTableList(String server, String database)
        {
            try
            {
                List<String> tableList = new List<String>();
                server = RemoveIllegalChars(server);
                String myDirectory = Directory.GetCurrentDirectory();
                String configName = myDirectory + @"\SQL_Servers\" + server + @".ini";

                if (File.Exists(configName))
                {
                    String[] serverData = File.ReadAllLines(configName);

                    bool tableLocation = false, dbLocation = false;
                    foreach (String line in serverData)
                    {
                        if (line.Contains("[Tables]"))
                        {
                            tableLocation = true;
                        }

                        if (tableLocation)
                        {
                            // A header switches dbLocation on only for an exact name match and off
                            // for any other header, so entries are attributed to the nearest
                            // header above them.
                            if (line.Contains("Database="))
                            {
                                if (line.Substring(line.LastIndexOf('=') + 1) == database)
                                {
                                    dbLocation = true;
                                }
                                else
                                {
                                    dbLocation = false;
                                }
                            }

                            // Entry lines are recognized by containing both "Table" and "="; the
                            // [Tables] header itself has no '=', and Database= headers lack
                            // "Table" unless a database name contains it.
                            if (dbLocation && line.Contains("Table") && line.Contains("="))
                            {
                                String[] tableData = line.Substring(line.LastIndexOf('=') + 1).Split(new Char[] { ',' });
                                // Each matching entry's value needs at least three comma-separated
                                // fields; fewer throws an index error that is rethrown with the
                                // database name. For "Table0=x,Orders,y,..." the result is
                                // "Orders,y".
                                String tableReturnValue = tableData[1] + "," + tableData[2];
                                tableList.Add(tableReturnValue);
                            }
                        }
                    } // end for each
                }

                return tableList;
            }
            catch (Exception ex)
            {
                throw new Exception("Exception detected while getting list of tables from " + server + " INI file for " + database + ", exception message: " + ex.Message);
            }
        } // GetTableList

        /// <summary>
        /// Reads a two-line template in which line one holds column names and line two holds one
        /// spec per column. It returns a list of [name, format] pairs in column order, or null if
        /// the file is missing, has other than exactly two lines, or the two lines have different
        /// field counts.
        /// </summary>
        public List<List<String>> GetTableTemplate(String filename)
        {
            try
            {
                List<List<String>> tableTemplate = new List<List<string>>();
                if (File.Exists(filename))
                {
                    String[] configuration = File.ReadAllLines(filename);
                    if (configuration.Length == 2)
                    {
                        //  column names are in the first line. The second is used to determine data formatting
                        String[] colNames = configuration[0].Split(new Char[] { ',' });
                        String[] specs = configuration[1].Split(new Char[] { ',' });

                        if (colNames.Length == specs.Length)
                        {
                            for (int i = 0; i < specs.Length; i++)
                            {
                                List<String> templateTmp = new List<String>();
                                // Angle brackets are removed and only the text after the last ':'
                                // is kept as the format. A spec without ':' defaults to "D". For
                                // example, "<x:N>" gives "N" and "<y>" gives "D".
                                String specTmp = specs[i].Replace("<", String.Empty);
                                specTmp = specTmp.Replace(">", String.Empty);

                                if (specTmp.Contains(":"))
                                {
                                    specTmp = specTmp.Substring(specTmp.LastIndexOf(':') + 1);
                                }else
                                {
                                    specTmp = "D";
                                }

                                // A name that contains "=->" keeps only the text after its last
                                // '>'. For example, "a=->Col1" becomes "Col1". Names without that
                                // marker are kept whole apart from trimming.
                                if (colNames[i].Contains("=->"))
                                {
                                    colNames[i] = colNames[i].Substring(colNames[i].LastIndexOf('>') + 1);
                                }

                                // remove leading and trailing spaces
                                colNames[i] = colNames[i].Trim();

                                templateTmp.Add(colNames[i]);
                                specTmp = specTmp.Trim();
                                templateTmp.Add(specTmp);
                                tableTemplate.Add(templateTmp);
                            }
                            return tableTemplate;
                        }
                    }
                }

                return null;
            }
            catch (Exception ex)
            {
                throw new Exception("Exception detected while reading " + filename + ", exception message: " + ex.Message);
            }
        } // GetTableTemplate

        /// <summary>
        /// Returns the full comma-split value of the first entry, under the named database's
        /// header, whose field 1 equals table. Returns null if there is no such entry or no file.
        /// Callers such as UpdateTableSpecs use the same field positions.
        /// </summary>
        public String[] GetTableSpecs(String server, String database, String table)
        {
            try
            {
                server = RemoveIllegalChars(server);
                String myDirectory = Directory.GetCurrentDirectory();
                String configName = myDirectory + @"\SQL_Servers\" + server + @".ini";

                if (File.Exists(configName))
                {
                    String[] serverData = File.ReadAllLines(configName);

                    bool tableLocation = false, dbLocation = false;
                    foreach (String line in serverData)
                    {
                        if (line.Contains("[Tables]"))
                        {
                            tableLocation = true;
                        }

                        if (tableLocation)
                        {
                            if (line.Contains("Database="))
                            {
                                if (line.Substring(line.LastIndexOf('=') + 1) == database)
                                {
                                    dbLocation = true;
                                }
                                else
                                {
                                    dbLocation = false;
                                }
                            }

                            if (dbLocation && line.Contains("Table") && line.Contains("="))
                            {
                                String[] tableData = line.Substring(line.LastIndexOf('=') + 1).Split(new Char[] { ',' });
                                // Field 1 is the table name, so every entry scanned before the
                                // match must have at least two fields.
                                if (tableData[1] == table)
                                {
                                    return tableData;
                                }
                            }
                        }

                    }
                }

                return null;
            }
            catch (Exception ex)
            {
                throw new Exception("Exception detected while getting " + table + " specs from " + server + " INI file for " + database + ", exception message" + ex.Message);
            }
        } // GetTableSpecs

        /// <summary>
        /// Rewrites the named table's entry, setting field 3 to dataFilePath, field 5 to dataFile
        /// and field 6 to delimiter while keeping the key and every other field. The entry must
        /// have at least seven fields. Because all parsing splits on the last '=' and then on
        /// commas, none of the new values can contain '=' or ',' without shifting the fields on
        /// later reads.
        /// </summary>
        public void UpdateTableSpecs(String server, String database, String table, String dataFilePath, String dataFile, String delimiter)
        {
            try
            {
                List<String> updatedData = new List<String>();
                server = RemoveIllegalChars(server);
                String myDirectory = Directory.GetCurrentDirectory();
                String configName = myDirectory + @"\SQL_Servers\" + server + @".ini";

                if (File.Exists(configName))
                {
                    String[] serverData = File.ReadAllLines(configName);

                    bool tableLocation = false, dbLocation = false, replacementFlag = false;
                    String replacement = "";
                    foreach (String line in serverData)
                    {
                        if (line.Contains("[Tables]"))
                        {
                            tableLocation = true;
                        }

                        if (tableLocation)
                        {
                            if (line.Contains("Database="))
                            {
                                if (line.Substring(line.LastIndexOf('=') + 1) == database)
                                {
                                    dbLocation = true;
                                }
                                else
                                {
                                    dbLocation = false;
                                }
                            }

                            if (dbLocation && line.Contains("Table") && line.Contains("="))
                            {
                                // The key text, such as "Table2=", is saved so the rebuilt line
                                // keeps its original number.
                                String strTmp = line.Substring(0, line.LastIndexOf('=') + 1);
                                String[] tableData = line.Substring(line.LastIndexOf('=') + 1).Split(new Char[] { ',' });
                                if (tableData[1] == table)
                                {
                                    replacementFlag = true;
                                    // For "Table2=a,T,b,c,d,e,f", the values "P", "F" and "|"
                                    // produce "Table2=a,T,b,P,d,F,|".
                                    tableData[3] = dataFilePath;
                                    tableData[5] = dataFile;
                                    tableData[6] = delimiter;

                                    // Rejoins the fields with commas in their original order,
                                    // giving the same result as String.Join(",", tableData).
                                    for (int i = 0; i < tableData.Length; i++)
                                    {
                                        if (i == 0)
                                        {
                                            replacement = tableData[i];
                                        }
                                        else
                                        {
                                            replacement = replacement + "," + tableData[i];
                                        }
                                    }

                                    replacement = strTmp + replacement;
                                }
                            }
                        }

                        // Lines pass through unchanged except an edited entry, which is replaced
                        // by its rebuilt text. The flag is reset at once, so only that line is
                        // swapped.
                        if (!replacementFlag)
                        {
                            updatedData.Add(line);
                        }
                        else
                        {
                            updatedData.Add(replacement);
                            replacementFlag = false;
                        }
                    }

                    File.WriteAllLines(myDirectory + @"\SQL_Servers\" + server + @".ini", updatedData);
                }
            }
            catch (Exception ex)
            {
                throw new Exception("Exception detected while saving new " + table + " parameters in " + server + " INI file for " + database + ", exception message: " + ex.Message);
            }
        } // UpdateTableSpecs

        /// <summary>
        /// Inserts "TableN=tableEntry" after the last line of the named database's block in
        /// [Tables]. A block ends at the line before the next Database= header or at the end of the
        /// file. tableName appears only in the error message.
        /// </summary>
        public void AddTable(String server, String database, String tableName, String tableEntry)
        {
            try
            {
                List<String> updatedData = new List<String>();
                server = RemoveIllegalChars(server);
                String myDirectory = Directory.GetCurrentDirectory();
                String configName = myDirectory + @"\SQL_Servers\" + server + @".ini";

                if (File.Exists(configName))
                {
                    String[] serverData = File.ReadAllLines(configName);

                    bool tableLocation = false, dbLocation = false;

                    for (int i = 0; i < serverData.Length; i++)
                    {
                        if (serverData[i].Contains("[Tables]"))
                        {
                            tableLocation = true;
                        }

                        // Only headers after [Tables] are considered, so the [Server] section's
                        // Database= line never selects a block.
                        if (tableLocation && serverData[i].Contains("Database="))
                        {
                            if (serverData[i].Substring(serverData[i].LastIndexOf('=') + 1) == database)
                            {
                                dbLocation = true;
                            }
                            else
                            {
                                dbLocation = false;
                            }
                        }

                        // The current line is copied first, so the new entry is placed after it
                        // when this line turns out to be the block's last.
                        updatedData.Add(serverData[i]);

                        if (dbLocation)
                        {
                            if (i == serverData.Length - 1)
                            {
                                // last entry - previous entry was a table, add
                                // new entry like the one above it.
                                if (serverData[i].Contains("Table"))
                                {
                                    string strTemp = serverData[i].Substring(0, serverData[i].LastIndexOf('='));
                                    int number;
                                    // The number is the text after the last 'e' in the key.
                                    // "Table3" gives "3", so the new line is "Table4=...". If that
                                    // text is not a number, nothing is inserted.
                                    if (int.TryParse(strTemp.Substring(strTemp.LastIndexOf('e') + 1), out number))
                                    {
                                        number++;
                                        String strNum = number.ToString();
                                        String strReturn = "Table" + strNum + "=" + tableEntry;
                                        updatedData.Add(strReturn);
                                    }
                                }


                                // A block whose last line is its own header has no entries, so the
                                // first entry is numbered 0.
                                if (serverData[i].Contains("Database="))
                                {
                                    String returnTable = "Table" + "0" + "=" + tableEntry;
                                    updatedData.Add(returnTable);
                                }

                            }
                            else
                            {
                                // The lookahead to the next line is what detects the end of a
                                // block that is not the last one in the file.
                                if (serverData[i + 1].Contains("Database="))
                                {
                                    // Last entry before next database, add new entry
                                    if (serverData[i].Contains("Table"))
                                    {
                                        string strTemp = serverData[i].Substring(0, serverData[i].LastIndexOf('='));
                                        string holder = strTemp.Substring(strTemp.LastIndexOf('e') + 1);
                                        int number;
                                        if (int.TryParse(holder, out number))
                                        {
                                            number++;
                                            String strNum = number.ToString();
                                            String strReturn = "Table" + strNum + "=" + tableEntry;
                                            updatedData.Add(strReturn);
                                        }
                                    }

                                    if (serverData[i].Contains("Database="))
                                    {
                                        String returnTable = "Table" + "0" + "=" + tableEntry;
                                        updatedData.Add(returnTable);
                                    }

                                }
                            }


                        }
                    } // end for each

                    File.WriteAllLines(myDirectory + @"\SQL_Servers\" + server + @".ini", updatedData);
                }
            }
            catch (Exception ex)
            {
                throw new Exception("Exception detected while adding " + tableName + " to " + server + " INI file for " + database + ", exception message: " + ex.Message);
            }
        } // AddTable

        /// <summary>
        /// Renumbers every table entry after [Tables] so each block counts from 0 in file order.
        /// For example, a block holding Table0 and Table2 becomes Table0 and Table1. All blocks in
        /// the file are processed.
        /// </summary>
        public void ReNumberTables(String server, String database)
        {
            try
            {
                List<String> newTableData = new List<String>();
                server = RemoveIllegalChars(server);
                int i = 0;
                String myDirectory = Directory.GetCurrentDirectory();
                String configName = myDirectory + @"\SQL_Servers\" + server + @".ini";

                if (File.Exists(configName))
                {
                    String[] serverData = File.ReadAllLines(configName);
                    bool tableLocation = false;

                    foreach (String data in serverData)
                    {
                        if (data.Contains("[Tables]"))
                        {
                            tableLocation = true;
                        } // end contains if


                        // Every line after [Tables] that is not a Database= header is treated as
                        // an entry and rewritten, keeping only the text after its last '='.
                        if (tableLocation && !data.Contains("[Tables]"))
                        {
                            if (data.Contains("Database="))
                            {
                                // Starting at -1 means the increment before the first entry makes
                                // it Table0.
                                i = -1; // start count over for this table
                                newTableData.Add(data);
                            }

                            if (!data.Contains("Database="))
                            {
                                i++;
                                String val = data.Substring(data.LastIndexOf('=') + 1);
                                String newData = "Table" + i.ToString() + "=" + val;
                                newTableData.Add(newData);
                            }

                        }
                        else
                        {
                            newTableData.Add(data);
                        }



                    } // end for each 

                    File.WriteAllLines(myDirectory + @"\SQL_Servers\" + server + @".ini", newTableData);
                } // end if
            }
            catch (Exception ex)
            {
                throw new Exception("Exception detected while renumbering tables in INI file for " + server + ", exception message: " + ex.Message);
            }
        } // ReNumberTables

        /// <summary>
        /// Drops the entry whose field 1 equals table from the named database's block, then
        /// renumbers the entries after it in that block down by one. For example, Table0=..,A,
        /// Table1=..,B, Table2=..,C with B removed becomes Table0=..,A and Table1=..,C.
        /// </summary>
        public void RemoveTable(String server, String database, String table)
        {
            try
            {
                List<String> updatedData = new List<String>();
                server = RemoveIllegalChars(server);
                String myDirectory = Directory.GetCurrentDirectory();
                String configName = myDirectory + @"\SQL_Servers\" + server + @".ini";

                if (File.Exists(configName))
                {
                    String[] serverData = File.ReadAllLines(configName);
                    string newLine = "";

                    bool tableLocation = false, dbLocation = false, writeData = true, replaceData = false;

                    foreach (String line in serverData)
                    {
                        if (line.Contains("[Tables]"))
                        {
                            tableLocation = true;
                        }

                        if (tableLocation)
                        {

                            if (line.Contains("Database="))
                            {
                                if (line.Substring(line.LastIndexOf('=') + 1) == database)
                                {
                                    dbLocation = true;
                                }
                                else
                                {
                                    // A header for a different database ends the renumbering, so
                                    // entries in later blocks keep their numbers.
                                    dbLocation = false;
                                    // write data entire section should be written
                                    replaceData = false;
                                }
                            }

                            if (dbLocation)
                            {
                                if (line.Contains("Table") && line.Contains("="))
                                {
                                    // Renumbering only applies after the removed line has been
                                    // seen, because replaceData is set by the match below. The
                                    // number comes from the text after the last 'e' in the key, as
                                    // in AddTable.
                                    if (replaceData)
                                    {
                                        String val = line.Substring(line.LastIndexOf('=') + 1);
                                        String strTmp = line.Substring(0, line.LastIndexOf('='));
                                        String holder = strTmp.Substring(strTmp.LastIndexOf('e') + 1);
                                        int number;
                                        if (int.TryParse(holder, out number))
                                        {
                                            number--;
                                            String strNum = number.ToString();
                                            newLine = "Table" + strNum + "=" + val;
                                        }


                                    }
                                }

                                // 1 yes - entry to replace, tableName in line after table portion because that is the
                                // split entry
                                if (line.Contains("Table") && line.Contains("=") &&  line.Substring(line.LastIndexOf('=') + 1).Split(new Char[] {','})[1] == table)
                                {
                                    // The matched line itself is suppressed for this pass only,
                                    // because writeData is turned back on at the end of the loop
                                    // body.
                                    writeData = false;
                                    replaceData = true;
                                }
                            }
                        }

                        // When writeData is on, each line is written either as read or, once
                        // replaceData is on, as the rebuilt newLine.
                        if (writeData && !replaceData)
                        {
                            updatedData.Add(line);
                        }

                        if (writeData)
                        {
                            if (replaceData)
                            {
                                updatedData.Add(newLine);
                            }
                        }

                        // Resetting here means only the single matched line is ever skipped.
                        writeData = true; // default on for next line
                    } // end foreach

                    File.WriteAllLines(myDirectory + @"\SQL_Servers\" + server + @".ini", updatedData);
                }
            }
            catch (Exception ex)
            {
                throw new Exception("Exception detected while removing " + table + " from " + server + " INI file for " + database + ", exception message: " + ex.Message);
            }
        } // RemoveTable

        /// <summary>
        /// Appends one line per column to TableConfiguration\server,database,table.config, with
        /// server and database sanitized and the table name used as given. Because AppendAllText
        /// adds to an existing file, rows accumulate on each call unless the file is first removed,
        /// for example with DeleteTableConfigFile. An empty list writes nothing and creates no
        /// file.
        /// </summary>
        public void CreateTableConfigFile(String server, String databaseName, String tableName, List<ColumnConfiguration> tableConfig)
        {
            try
            {
                server = RemoveIllegalChars(server);
                databaseName = RemoveIllegalChars(databaseName);

                String myDirectory = Directory.GetCurrentDirectory();
                String filename = myDirectory + @"\TableConfiguration\" + server + @"," + databaseName + @"," + tableName + @".config";

                foreach (ColumnConfiguration tc in tableConfig)
                {
                    // The line layout is name,type,length,nulls,key,active, with each flag written
                    // as Yes or No. ReadTableConfigFile reads the fields back in this same order.
                    String entry = tc.GetColumnName() + "," + tc.GetColumnDataType() + "," + tc.GetColumnLength();
                    if (tc.IsAllowNulls())
                    {
                        entry = entry + ",Yes";
                    }
                    else
                    {
                        entry = entry + ",No";
                    }

                    if (tc.IsPrimaryKey())
                    {
                        entry = entry + ",Yes";
                    }
                    else
                    {
                        entry = entry + ",No";
                    }

                    if (tc.IsActive())
                    {
                        entry = entry + ",Yes";
                    }
                    else
                    {
                        entry = entry + ",No";
                    }

                    File.AppendAllText(filename, entry + Environment.NewLine);
                }
            }
            catch (Exception ex)
            {
                throw new Exception("Exception detected while creating " + server + "," + databaseName + "," + tableName + " configuration file, exception message: " + ex.Message);
            }

        } // CreateTableConfigFile

        /// <summary>
        /// Rebuilds column settings from a file written by CreateTableConfigFile, one
        /// ColumnConfiguration per line in file order. The three flags are true only when the text
        /// equals "yes" ignoring case. Every line, including a blank one, must have at least six
        /// comma-separated fields or the read throws.
        /// </summary>
        public List<ColumnConfiguration> ReadTableConfigFile(String tableFilename)
        {
            try
            {

                String[] configData = File.ReadAllLines(tableFilename);
                List<ColumnConfiguration> tableConfig = new List<ColumnConfiguration>();

                foreach (String line in configData)
                {
                    String[] columnData = line.Split(new Char[] { ',' });
                    ColumnConfiguration tmp = new ColumnConfiguration(columnData[0], columnData[1], columnData[2],
                        columnData[3].ToLower() == "yes", columnData[4].ToLower() == "yes", columnData[5].ToLower() == "yes");

                    tableConfig.Add(tmp);
                }

                return tableConfig;
            }
            catch (Exception ex)
            {
                throw new Exception("Exception detected while reading " + tableFilename + ", exception message: " + ex.Message);
            }
        } // ReadTableConfigFile

        /// <summary>
        /// Returns the full path of the table's config file, built exactly as CreateTableConfigFile
        /// builds it, when that file exists.
        /// </summary>
        public String FindTableConfigFile(String server, String databaseName, String tableName)
        {
            try
            {
                server = RemoveIllegalChars(server);
                databaseName = RemoveIllegalChars(databaseName);

                String myDirectory = Directory.GetCurrentDirectory();
                String filename = myDirectory + @"\TableConfiguration\" + server + @"," + databaseName + @"," + tableName + @".config";

                if (File.Exists(filename))
                {
                    return filename;
                }

                // A missing file gives an empty string, not null, unlike GetAuthType and
                // GetDatabaseList.
                return "";
            }
            catch (Exception ex)
            {
                throw new Exception("Exception detected while attempting to locate " + server + "," + databaseName + "," + tableName + " configuration file, exception message: " + ex.Message);
            }

        } // FindTableConfigFile

        /// <summary>
        /// Deletes the table's config file at the same path CreateTableConfigFile uses. It does
        /// nothing if the file is absent, so it can be called before recreating the file.
        /// </summary>
        public void DeleteTableConfigFile(String server, String databaseName, String tableName)
        {
            try
            {
                server = RemoveIllegalChars(server);
                databaseName = RemoveIllegalChars(databaseName);

                String myDirectory = Directory.GetCurrentDirectory();
                String filename = myDirectory + @"\TableConfiguration\" + server + @"," + databaseName + @"," + tableName + @".config";

                if (File.Exists(filename))
                {
                    File.Delete(filename);
                }
            }
            catch (Exception ex)
            {
                throw new Exception("Exception detected while attempting to locate " + server + "," + databaseName + "," + tableName + " configuration file, exception message: " + ex.Message);
            }
        } // DeleteTableConfigFile
    } // end class
} // end namespace
