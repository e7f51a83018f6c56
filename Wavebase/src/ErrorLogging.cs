/*
 * Keeps one timestamped CSV error log in the working directory. CreateErrorLog names the file and
 * writes a header row, AddError appends a line and counts it, and CheckIfErrorFileEmpty finishes
 * by deleting the file when nothing was logged or moving it into a Logs subfolder otherwise. The
 * calls must come in that order, since AddError and CheckIfErrorFileEmpty use the filename that
 * CreateErrorLog stores.
 */
using System;
using System.IO;

namespace Wavebase
{
    public class ErrorLogging
    {
        /// <summary>
        /// Counts AddError calls; only the zero test in CheckIfErrorFileEmpty reads it.
        /// </summary>
        private int errorCount;
        private string errorFilename = "";

        public ErrorLogging() { }

        public void AddError(string dateTime, string error)
        {
            // dateTime and error are written as given, joined by a comma with no quoting, and each
            // line ends with CRLF.
            string contents = dateTime + "," + error + "\r\n";

            File.AppendAllText(errorFilename, contents);

            errorCount += 1;
        }

        /// <summary>
        /// Builds the name yyMMdd,HHmmss,Wavebase.LOG in the working directory from DateTime.Now
        /// in the invariant culture, whatever the current culture: a date split by '/' in
        /// month/day/year order and a time split by ':', optionally followed by AM or PM.
        /// </summary>
        public void CreateErrorLog()
        {
            string[] dateTime = DateTime.Now.ToString(System.Globalization.CultureInfo.InvariantCulture).Split(' ');
            string[] date = dateTime[0].Split('/');
            string[] time = dateTime[1].Split(':');

            // Only a 12-hour time has a third part. 1 PM becomes hour 13, 12 PM stays 12, and 12
            // AM becomes 00.
            if(dateTime.Length == 3)
            {
                string midday = dateTime[2];
                if(midday == "PM")
                {
                    if (time[0] != "12")
                    {
                        int hour;
                        if(int.TryParse(time[0], out hour))
                        {
                            hour += 12;
                            time[0] = hour.ToString();
                        }
                    }               
                }
                else if(midday == "AM")
                {
                    if(time[0] == "12")
                    {
                        time[0] = "00";
                    }
                }
            }

            // Single-digit month, day, hour, minute and second get a leading zero, and a
            // four-digit year keeps its last two digits, so every part has two characters.
            if (date[0].Length == 1)
            {
                date[0] = "0" + date[0];
            }

            if (date[1].Length == 1)
            {
                date[1] = "0" + date[1];
            }

            if(date[2].Length == 4)
            {
                date[2] = date[2].Substring(2, 2);
            }

            if(time[0].Length == 1)
            {
                time[0] = "0" + time[0];
            }

            if(time[1].Length == 1)
            {
                time[1] = "0" + time[1];
            }

            if(time[2].Length == 1)
            {
                time[2] = "0" + time[2];
            }

            // The invariant order is month/day/year, so date[0] is the month and date[1] the day.
            string year = date[2];
            string day = date[1];
            string month = date[0];

            string hours = time[0];
            string minutes = time[1];
            string seconds = time[2];

            string dir = Directory.GetCurrentDirectory() + @"\";

            // The parts join as year, month, day, then hours, minutes, seconds, with commas around
            // the time. The time 2:05:09 PM gives the middle part 140509.
            string filename = dir + year + month + day + "," + hours + minutes + seconds + ",Wavebase.LOG";

            errorFilename = filename;

            // WriteAllText overwrites a file of the same name, so two calls within the same second
            // share one file.
            File.WriteAllText(filename, "DateTime,ErrorType,ErrorMessage\r\n");
        }

        public void CheckIfErrorFileEmpty()
        {
            if(errorCount == 0)
            {
                if(File.Exists(errorFilename))
                {
                    File.Delete(errorFilename);
                }
            }
            else
            {
                // Takes the text after the last backslash as the file name, matching the backslash
                // used when the path was built.
                string logFilename = errorFilename.Substring(errorFilename.LastIndexOf('\\') + 1);
                
                string dir = Directory.GetCurrentDirectory() + @"\Logs\";

                if (!Directory.Exists(dir))
                {
                    Directory.CreateDirectory(dir);
                }

                string logDir = dir + logFilename;

                // File.Move throws if a file of that name already exists in Logs.
                File.Move(errorFilename, logDir);
            }
        }
    }
}
