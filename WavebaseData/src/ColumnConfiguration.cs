using System;
using System.Linq;


namespace Wavebase_Data
{
    /// <summary>
    /// Holds one column from a table configuration file. Column order in that file sets the index
    /// used by both the data checks and the upload, so entries must line up with field positions in
    /// each data row.
    /// </summary>
    public class ColumnConfiguration
    {
        private bool allowNulls;
        private bool primaryKey;
        private bool active;
        private string columnName = "";
        private string columnDataType = "";
        private string columnLength = "";

        /// <summary>
        /// Length is kept as text and parsed only when the column is varchar. A varchar column with
        /// a non-numeric length makes every row throw during the data check.
        /// </summary>
        public ColumnConfiguration(string columnName, string columnDataType, string columnLength, bool allowNulls, bool primaryKey, bool active) 
        {
            //SQL doesn't allow dashes in table names unless it is a delimited identifier, 
            //so this code replaces all dashes with underscores in column names
            if(columnName.Contains("-") == true)
            {
                // Only the stored name is changed. Upload builds its column lists from this name,
                // so the target table must use the underscore form too: "volt-a" becomes "volt_a".
                columnName = columnName.Replace("-", "_");
            }

            this.columnName = columnName;
            this.columnDataType = columnDataType;
            this.columnLength = columnLength;
            this.allowNulls = allowNulls;
            this.primaryKey = primaryKey;
            this.active = active;
        }

        /// <summary>
        /// Gets the column name.
        /// </summary>
        /// <returns>
        /// The column name.
        /// </returns>
        public string GetColumnName()
        {
            return this.columnName;
        }

        /// <summary>
        /// Gets the column data type.
        /// </summary>
        /// <returns>
        /// The column data type.
        /// </returns>
        public string GetColumnDataType()
        {
            return this.columnDataType;
        }

        /// <summary>
        /// Gets the column length.
        /// </summary>
        /// <returns>
        /// The column length.
        /// </returns>
        public string GetColumnLength()
        {
            return this.columnLength;
        }

        /// <summary>
        /// Determines whether [is allow nulls].
        /// </summary>
        /// <returns>
        ///   <c>true</c> if [is allow nulls]; otherwise, <c>false</c>.
        /// </returns>
        public bool IsAllowNulls() 
        {
            return this.allowNulls;
        }

        /// <summary>
        /// Determines whether [is primary key].
        /// </summary>
        /// <returns>
        ///   <c>true</c> if [is primary key]; otherwise, <c>false</c>.
        /// </returns>
        public bool IsPrimaryKey()
        {
            return this.primaryKey;
        }

        /// <summary>
        /// Determines whether this instance is active.
        /// </summary>
        /// <returns>
        ///   <c>true</c> if this instance is active; otherwise, <c>false</c>.
        /// </returns>
        public bool IsActive()
        {
            return this.active;
        }
    }
}
