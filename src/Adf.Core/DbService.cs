/*
 * The maker's framework: single-row lookups over the default connection (Conn in App.config) and
 * SQL literal quoting.
 */
using CYQ.Data;
using CYQ.Data.Table;

namespace Adf.Core.Db
{
    public static class DbService
    {
        /// <summary>
        /// The first row of table matching where, in orderBy order when given, or null.
        /// </summary>
        public static MDataRow GetOne(string table, string where, string orderBy, bool isCache)
        {
            using (MAction action = new MAction(table))
            {
                string condition = string.IsNullOrEmpty(orderBy) ? where : where + " order by " + orderBy;
                return action.Select(1, condition).Rows[0];
            }
        }

        /// <summary>
        /// value with single quotes doubled, between single quotes when isQuotes is set.
        /// </summary>
        public static string SetQuotesValue(string value, bool isQuotes)
        {
            string text = (value ?? "").Replace("'", "''");
            return isQuotes ? "'" + text + "'" : text;
        }
    }
}
