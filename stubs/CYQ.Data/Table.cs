/*
 * Replacement for the CYQ.Data library: tables and rows of query results. Column names are
 * case-insensitive, a row index past the end gives null, and Get converts a value to the asked
 * type or gives the default when it is null or missing.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;

namespace CYQ.Data.Table
{
    public class MDataColumn : List<string>
    {
    }

    public class MDataRowCollection : List<MDataRow>
    {
        public new MDataRow this[int index]
        {
            get { return index >= 0 && index < Count ? base[index] : null; }
        }
    }

    public class MDataTable
    {
        public MDataTable()
        {
            Columns = new MDataColumn();
            Rows = new MDataRowCollection();
        }

        public MDataColumn Columns { get; private set; }

        public MDataRowCollection Rows { get; private set; }

        /// <summary>
        /// A DataTable of the same columns (those of the query, or of the rows when the table was
        /// built in code) and values.
        /// </summary>
        public DataTable ToDataTable()
        {
            DataTable table = new DataTable();
            IEnumerable<string> names = Columns.Count > 0 ? Columns : Rows.SelectMany(r => r.Cells.Select(c => c.Key));
            foreach (string name in names)
            {
                if (!table.Columns.Contains(name))
                {
                    table.Columns.Add(name, typeof(object));
                }
            }
            foreach (MDataRow row in Rows)
            {
                DataRow dataRow = table.NewRow();
                foreach (DataColumn column in table.Columns)
                {
                    dataRow[column] = row.Get<object>(column.ColumnName) ?? DBNull.Value;
                }
                table.Rows.Add(dataRow);
            }
            return table;
        }
    }

    public class MDataRow
    {
        private readonly List<KeyValuePair<string, object>> cells = new List<KeyValuePair<string, object>>();
        private readonly HashSet<string> changed = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

        public MDataRow()
        {
        }

        public MDataRow(MDataColumn columns)
        {
            foreach (string name in columns)
            {
                Load(name, null);
            }
        }

        internal List<KeyValuePair<string, object>> Cells
        {
            get { return cells; }
        }

        public T Get<T>(string column)
        {
            return Get(column, default(T));
        }

        public T Get<T>(string column, T defaultValue)
        {
            int index = IndexOf(column);
            object value = index < 0 ? null : cells[index].Value;
            if (value == null || value is DBNull)
            {
                return defaultValue;
            }
            if (value is T)
            {
                return (T)value;
            }
            Type type = Nullable.GetUnderlyingType(typeof(T)) ?? typeof(T);
            try
            {
                if (type == typeof(string) && value is DateTime)
                {
                    return (T)(object)((DateTime)value).ToString("yyyy-MM-dd HH:mm:ss");
                }
                return (T)Convert.ChangeType(value, type, CultureInfo.InvariantCulture);
            }
            catch (Exception)
            {
                return defaultValue;
            }
        }

        public void Set(string column, object value)
        {
            Load(column, value);
            changed.Add(column);
        }

        /// <summary>
        /// Takes the values of row, as if each had been set.
        /// </summary>
        public void LoadFrom(MDataRow row)
        {
            foreach (KeyValuePair<string, object> cell in row.cells)
            {
                Set(cell.Key, cell.Value);
            }
        }

        internal void Load(string column, object value)
        {
            int index = IndexOf(column);
            KeyValuePair<string, object> cell = new KeyValuePair<string, object>(index < 0 ? column : cells[index].Key, value);
            if (index < 0)
            {
                cells.Add(cell);
            }
            else
            {
                cells[index] = cell;
            }
        }

        internal IEnumerable<KeyValuePair<string, object>> ChangedCells()
        {
            return cells.Where(c => changed.Contains(c.Key));
        }

        private int IndexOf(string column)
        {
            return cells.FindIndex(c => string.Equals(c.Key, column, StringComparison.OrdinalIgnoreCase));
        }
    }
}
