/*
 * Replacement for the CYQ.Data library, which no registry serves: the members this program calls,
 * doing their work on MariaDB through MySqlConnector. A table name or a whole SELECT (used as a
 * derived table) is the source; Select, Exists, Insert, Update and Delete run on it, Set fills the
 * row being built (Data), and one connection with an optional transaction lasts until Dispose.
 * The SQL Server forms in the given SQL are turned into MariaDB's by SqlServerSyntax first.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using System.Text.RegularExpressions;
using CYQ.Data.SQL;
using CYQ.Data.Table;
using MySqlConnector;

namespace CYQ.Data
{
    public enum InsertOp
    {
        None,
        ID,
        Fill
    }

    public static class AppConfig
    {
        public static class Cache
        {
            public static bool IsAutoCache { get; set; } = true;
        }
    }

    public class MAction : IDisposable
    {
        private static readonly ConcurrentDictionary<string, string[]> tableColumns = new ConcurrentDictionary<string, string[]>(StringComparer.OrdinalIgnoreCase);
        private readonly MySqlConnection connection;
        private readonly List<MySqlParameter> paras = new List<MySqlParameter>();
        private MySqlTransaction transaction;
        private string tableName;
        private string source;

        public MAction(string tableOrSql) : this(tableOrSql, null)
        {
        }

        public MAction(string tableOrSql, string conn)
        {
            connection = new MySqlConnection(ConnectionString(conn));
            ResetTable(tableOrSql);
        }

        /// <summary>
        /// The row that Set, Insert and Update work on.
        /// </summary>
        public MDataRow Data { get; private set; }

        /// <summary>
        /// An empty or named connection is looked up in the connectionStrings of the program's
        /// config; the default name is Conn.
        /// </summary>
        internal static string ConnectionString(string conn)
        {
            if (string.IsNullOrEmpty(conn))
            {
                conn = "Conn";
            }
            if (!conn.Contains("="))
            {
                ConnectionStringSettings settings = ConfigurationManager.ConnectionStrings[conn];
                conn = settings == null ? "" : settings.ConnectionString;
            }
            return conn;
        }

        /// <summary>
        /// Works on another table or SELECT over the same connection and transaction, with a new row.
        /// </summary>
        public void ResetTable(string tableOrSql)
        {
            string text = tableOrSql.Trim();
            if (Regex.IsMatch(text, @"^\(?\s*select\s", RegexOptions.IgnoreCase))
            {
                tableName = null;
                source = "(" + text + "\n) t";
            }
            else
            {
                tableName = Regex.Replace(text, @"^dbo\.", "", RegexOptions.IgnoreCase);
                source = tableName;
            }
            Data = new MDataRow();
        }

        public void Set(string column, object value)
        {
            Data.Set(column, value);
        }

        /// <summary>
        /// Adds a named parameter (@name) for the next statement.
        /// </summary>
        public void SetPara(string name, object value)
        {
            paras.Add(new MySqlParameter(name, value));
        }

        public MDataTable Select()
        {
            int count;
            return Select(1, 0, null, out count);
        }

        public MDataTable Select(string where)
        {
            int count;
            return Select(1, 0, where, out count);
        }

        public MDataTable Select(int topN, string where)
        {
            int count;
            return Select(1, topN, where, out count);
        }

        /// <summary>
        /// One page of the rows matching where (which may end in order by); pageSize 0 gives all of
        /// them. count is the number of matching rows.
        /// </summary>
        public MDataTable Select(int pageIndex, int pageSize, string where, out int count)
        {
            string condition, orderBy;
            SplitOrderBy(where, out condition, out orderBy);
            string sql = "select * from " + source + Where(condition) + orderBy;
            if (pageSize > 0)
            {
                sql += " limit " + (Math.Max(pageIndex, 1) - 1) * pageSize + "," + pageSize;
            }
            List<MySqlParameter> used = paras.ToList();
            MDataTable table = new MDataTable();
            using (MySqlDataReader reader = Command(sql, used).ExecuteReader())
            {
                for (int i = 0; i < reader.FieldCount; i++)
                {
                    table.Columns.Add(reader.GetName(i));
                }
                while (reader.Read())
                {
                    MDataRow row = new MDataRow();
                    for (int i = 0; i < reader.FieldCount; i++)
                    {
                        row.Load(reader.GetName(i), reader.IsDBNull(i) ? null : reader.GetValue(i));
                    }
                    table.Rows.Add(row);
                }
            }
            count = table.Rows.Count;
            if (pageSize > 0)
            {
                count = Convert.ToInt32(Command("select count(*) from " + source + Where(condition), used).ExecuteScalar());
            }
            return table;
        }

        public bool Exists(string where)
        {
            using (MySqlDataReader reader = Command("select 1 from " + source + Where(where) + " limit 1", paras.ToList()).ExecuteReader())
            {
                return reader.Read();
            }
        }

        public bool Insert()
        {
            return Insert(InsertOp.ID);
        }

        /// <summary>
        /// Inserts the columns of Data that were set and that the table has; false when the
        /// database refuses the row.
        /// </summary>
        public bool Insert(InsertOp option)
        {
            List<KeyValuePair<string, object>> cells = ChangedCells();
            string sql = "insert into " + tableName + " (" + string.Join(",", cells.Select(c => "`" + c.Key + "`")) + ") values ("
                + string.Join(",", cells.Select((c, i) => "@v" + i)) + ")";
            return Execute(sql, cells);
        }

        /// <summary>
        /// Updates the rows matching where with the columns of Data that were set; autoSetValue
        /// (values from a web form) has no meaning here.
        /// </summary>
        public bool Update(string where, bool autoSetValue = false)
        {
            List<KeyValuePair<string, object>> cells = ChangedCells();
            string sql = "update " + tableName + " set " + string.Join(",", cells.Select((c, i) => "`" + c.Key + "`=@v" + i)) + Where(where);
            return Execute(sql, cells);
        }

        public bool Delete(string where)
        {
            return Execute("delete from " + tableName + Where(where), new List<KeyValuePair<string, object>>());
        }

        public void BeginTransation()
        {
            Open();
            transaction = connection.BeginTransaction();
        }

        public void RollBack()
        {
            if (transaction != null)
            {
                transaction.Rollback();
                transaction = null;
            }
        }

        /// <summary>
        /// Commits what was not rolled back.
        /// </summary>
        public void EndTransation()
        {
            if (transaction != null)
            {
                transaction.Commit();
                transaction = null;
            }
        }

        public void Dispose()
        {
            connection.Dispose();
        }

        private bool Execute(string sql, List<KeyValuePair<string, object>> cells)
        {
            List<MySqlParameter> parameters = paras.ToList();
            parameters.AddRange(cells.Select((c, i) => new MySqlParameter("@v" + i, c.Value)));
            try
            {
                Command(sql, parameters).ExecuteNonQuery();
                return true;
            }
            catch (MySqlException ex)
            {
                Console.Error.WriteLine("CYQ.Data: " + ex.Message + " in " + sql);
                return false;
            }
        }

        private List<KeyValuePair<string, object>> ChangedCells()
        {
            string[] columns = TableColumns();
            return Data.ChangedCells().Where(c => columns.Contains(c.Key, StringComparer.OrdinalIgnoreCase)).ToList();
        }

        private string[] TableColumns()
        {
            return tableColumns.GetOrAdd(connection.ConnectionString + "|" + tableName, key =>
            {
                using (MySqlDataReader reader = Command("select * from " + tableName + " limit 0", new List<MySqlParameter>()).ExecuteReader())
                {
                    return Enumerable.Range(0, reader.FieldCount).Select(reader.GetName).ToArray();
                }
            });
        }

        private MySqlCommand Command(string sql, List<MySqlParameter> parameters)
        {
            Open();
            paras.Clear();
            MySqlCommand command = new MySqlCommand(SqlServerSyntax.ToMariaDb(sql), connection, transaction);
            command.Parameters.AddRange(parameters.ToArray());
            return command;
        }

        private void Open()
        {
            if (connection.State != System.Data.ConnectionState.Open)
            {
                connection.Open();
            }
        }

        private static string Where(string condition)
        {
            return string.IsNullOrWhiteSpace(condition) ? "" : " where " + condition;
        }

        /// <summary>
        /// Splits a trailing order by (outside brackets and quotes) off a where.
        /// </summary>
        private static void SplitOrderBy(string where, out string condition, out string orderBy)
        {
            condition = where ?? "";
            orderBy = "";
            int depth = 0;
            bool quoted = false;
            for (int i = 0; i < condition.Length; i++)
            {
                char c = condition[i];
                if (c == '\'')
                {
                    quoted = !quoted;
                }
                else if (!quoted && c == '(')
                {
                    depth++;
                }
                else if (!quoted && c == ')')
                {
                    depth--;
                }
                else if (!quoted && depth == 0 && Regex.IsMatch(condition.Substring(i), @"^order\s+by\s", RegexOptions.IgnoreCase)
                    && (i == 0 || !char.IsLetterOrDigit(condition[i - 1])))
                {
                    orderBy = " " + condition.Substring(i);
                    condition = condition.Substring(0, i);
                    return;
                }
            }
        }
    }
}
