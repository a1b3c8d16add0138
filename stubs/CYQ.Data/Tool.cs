/*
 * Replacement for the CYQ.Data library: the column list of a table, and the cache switch. This
 * replacement keeps no cache, so every MAction reads the database and Clear has nothing to drop.
 */
using CYQ.Data.Table;

namespace CYQ.Data.Tool
{
    public static class DBTool
    {
        /// <summary>
        /// The columns of tableName over the default connection.
        /// </summary>
        public static MDataColumn GetColumns(string tableName)
        {
            using (MAction action = new MAction("select * from " + tableName))
            {
                return action.Select(1, "1=0").Columns;
            }
        }
    }
}

namespace CYQ.Data.Cache
{
    public class CacheManage
    {
        public static CacheManage Instance { get; } = new CacheManage();

        public void Clear()
        {
        }
    }
}
