/*
 * Holds a table as one header row plus a list of data rows, where each row is an ordered list of
 * string-valued columns. Rows and Columns return new arrays, so rows and columns are added only
 * through AddRow and AddColumn. The Copy methods rebuild every Row and Column from the source.
 * ToString flattens the header and the rows into one '|'-separated string.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace Agilent.Infiniium.AppFW.Remote
{
    /// <summary>
    /// Serializable class that represents contains data in table format
    /// </summary>
    [Serializable]
    public class TableData
    {
        [Serializable]
        public class Column
        {
            private readonly string mValue;

            public Column( string value )
            {
                this.mValue = value;
            }

            public string Value
            {
                get { return mValue; }
            }

            public override string ToString()
            {
                return Value;
            }
        }

        [Serializable]
        public class Row
        {
            readonly List<Column> mColumns = new List<Column>();

            public Row()
            {
            }

            public Row( Row rhs )
            {
                this.Copy( rhs );
            }

            public Column[] Columns
            {
                // Each call returns a new array. Changing that array does not change the row,
                // though the Column objects in it are the same instances.
                get { return mColumns.ToArray(); }
            }

            public override string ToString()
            {
                string res = string.Empty;
                foreach ( var column in Columns )
                {
                    // Every column is followed by '|', so columns "a" and "b" give "a|b|".
                    res += column.Value + "|";
                }
                return res;
            }

            [Browsable( false )]
            public void Copy( Row rhs )
            {
                // Clearing first makes Copy replace the columns rather than append to them.
                // Because the clear happens before rhs is read, copying a row onto itself leaves
                // it empty.
                this.mColumns.Clear();
                foreach ( var c in rhs.Columns )
                {
                    this.mColumns.Add( new Column( c.Value ) );
                }
            }

            [Browsable( false )]
            public void AddColumn( Column column )
            {
                mColumns.Add( column );
            }
        }

        readonly List<Row> mRows = new List<Row>();

        public Row[] Rows
        {
            get { return mRows.ToArray(); }
        }

        /// <summary>
        /// The header is readonly and is returned live, so callers fill it through
        /// HeaderRow.AddColumn and Copy overwrites it in place.
        /// </summary>
        readonly Row mHeaderRow = new Row();

        public Row HeaderRow
        {
            get { return mHeaderRow; }
        }

        /// <summary>
        /// Counts only data rows. A table with a header but no rows reports false.
        /// </summary>
        public bool HasData
        {
            get { return mRows.Count > 0; }
        }

        public override string ToString()
        {
            string res = string.Empty;
            // The header is written only when data rows exist, so a header-only table prints as an
            // empty string.
            if (Rows.Length > 0)
            {
                res += HeaderRow + "|";
                foreach ( var row in Rows )
                {
                    res += row + "|";
                }
                // Header "A","B" and one row "1","2" build "A|B||1|2||". TrimEnd strips every
                // trailing '|' to give "A|B||1|2", where the doubled pipe marks a row boundary.
                return res.TrimEnd( '|' );
            }
            return res;
        }

        [Browsable( false )]
        public void Copy( TableData rhs )
        {
            this.HeaderRow.Copy( rhs.HeaderRow );
            mRows.Clear();
            foreach ( var row in rhs.Rows )
            {
                // Goes through the copying constructor, so the new table shares no Row or Column
                // objects with rhs.
                var temp = new Row(row);
                mRows.Add( temp );
            }
        }

        [Browsable( false )]
        public void AddRow( Row row )
        {
            mRows.Add( row );
        }
    }
}
