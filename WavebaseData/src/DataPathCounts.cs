using System;
using System.Collections.Generic;

namespace Wavebase_Data
{
    /// <summary>
    /// Counts, per data path, how often the table list names it and how often it has been read.
    /// Paths are compared without regard to case.
    /// </summary>
    internal class DataPathCounts
    {
        /// <summary>
        /// One entry per distinct path. The stored path keeps the case of its first use.
        /// </summary>
        private class Node 
        {
            private int timesSpecified = 0;
            private int timesRead = 0;
            private string fullDataPath = "";

            public Node(string fullDataPath) 
            {
                this.fullDataPath = fullDataPath;
            }

            
            /// <summary>
            /// Gets the full data path.
            /// </summary>
            /// <returns>correct file path</returns>
            public string GetDataPath() 
            {
                return this.fullDataPath;
            }

            /// <summary>
            /// Gets the count of file ops requested for specified type.
            /// </summary>
            /// <returns>correct path count</returns>
            public int GetSpecifiedCount() 
            {
                return this.timesSpecified;
            }

            /// <summary>
            /// Gets the count of times the table has been read.
            /// </summary>
            /// <returns>correct read count</returns>
            public int GetReadCount() 
            {
                return this.timesRead;
            }

            /// <summary>
            /// Increments the number of calls for specified path.
            /// </summary>
            public void IncrementSpecifiedCount() 
            {
                this.timesSpecified += 1;
            }

            /// <summary>
            /// Increments the number of times the current path has been read.
            /// </summary>
            public void IncrementReadCount() 
            {
                this.timesRead += 1;
            }
        }

        private List<Node> dataPathCount = new List<Node>();

        /// <summary>
        /// Evaluates the data path.
        /// </summary>
        /// <param name="fullDataPath">The full data path.</param>
        public void EvaluateDataPath(string fullDataPath) 
        {
            // A linear search is used. The list holds only the paths named in the table list.
            int myIndex = -1;
            for(int i = 0; i < this.dataPathCount.Count; i++) 
            {
                if(this.dataPathCount[i].GetDataPath().ToUpper() == fullDataPath.ToUpper()) 
                {
                    myIndex = i;
                    break;
                }
            }

            if (myIndex == -1) 
            {
                // A new path starts with a specified count of 1.
                this.dataPathCount.Add(new Node(fullDataPath));
                this.dataPathCount[this.dataPathCount.Count - 1].IncrementSpecifiedCount();
            }
            else 
            {
                this.dataPathCount[myIndex].IncrementSpecifiedCount();
            }
        }

        /// <summary>
        /// Gets the times read.
        /// </summary>
        /// <param name="fullDataPath">The full data path.</param>
        /// <returns></returns>
        public int GetTimesRead(string fullDataPath) 
        {
            int myIndex = -1;
            for (int i = 0; i < this.dataPathCount.Count; i++)
            {
                if (this.dataPathCount[i].GetDataPath().ToUpper() == fullDataPath.ToUpper())
                {
                    myIndex = i;
                    break;
                }
            }

            if(myIndex != -1) 
            {
                return this.dataPathCount[myIndex].GetReadCount();
            }
            else 
            {
                // -1 means the path was never named, as distinct from named but read 0 times.
                return -1;
            }
        }

        public int GetTimesSpecified(string fullDataPath) 
        {
            int myIndex = -1;
            for (int i = 0; i < this.dataPathCount.Count; i++)
            {
                if (this.dataPathCount[i].GetDataPath().ToUpper() == fullDataPath.ToUpper())
                {
                    myIndex = i;
                    break;
                }
            }

            if (myIndex != -1)
            {
                return this.dataPathCount[myIndex].GetSpecifiedCount();
            }
            else
            {
                return -1;
            }
        }

        /// <summary>
        /// Files read
        /// </summary>
        /// <param name="fullDataPath">dataset path</param>
        public void FileRead(string fullDataPath) 
        {
            int myIndex = -1;
            for (int i = 0; i < this.dataPathCount.Count; i++)
            {
                if (this.dataPathCount[i].GetDataPath().ToUpper() == fullDataPath.ToUpper())
                {
                    myIndex = i;
                    break;
                }
            }

            // Reads of paths never named are ignored and not counted.
            if (myIndex != -1)
            {
                this.dataPathCount[myIndex].IncrementReadCount();
            }
        }

    }
}
