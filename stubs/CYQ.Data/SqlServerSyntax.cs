/*
 * Replacement for the CYQ.Data library: turns the SQL Server forms that the program's SQL uses into
 * MariaDB's before a statement runs. Comments are dropped, the dbo. prefix goes, GETDATE, ISNULL,
 * DATEDIFF (day boundaries, as SQL Server counts them), DATEADD, CONVERT with or without a style
 * and STUFF((SELECT sep+col ... FOR XML PATH('')),1,1,'') get their MariaDB equivalents, and a bare
 * * in a select list moves to its front. String literals are left alone.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace CYQ.Data.SQL
{
    public static class SqlServerSyntax
    {
        private static readonly string[] functions = { "GETDATE", "ISNULL", "DATEDIFF", "DATEADD", "CONVERT", "STUFF" };

        public static string ToMariaDb(string sql)
        {
            string result = Rewrite(StripComments(sql));
            return Regex.Replace(result, @"(\(\s*|^\s*)select\s+([^*]*?),\s*\*\s*(,|\s+from\b)", "$1select *, $2$3", RegexOptions.IgnoreCase);
        }

        private static string StripComments(string sql)
        {
            StringBuilder result = new StringBuilder();
            int i = 0;
            while (i < sql.Length)
            {
                if (sql[i] == '\'')
                {
                    int end = StringEnd(sql, i);
                    result.Append(sql, i, end - i);
                    i = end;
                }
                else if (sql[i] == '-' && i + 1 < sql.Length && sql[i + 1] == '-')
                {
                    while (i < sql.Length && sql[i] != '\n')
                    {
                        i++;
                    }
                }
                else
                {
                    result.Append(sql[i++]);
                }
            }
            return result.ToString();
        }

        private static string Rewrite(string sql)
        {
            StringBuilder result = new StringBuilder();
            int i = 0;
            while (i < sql.Length)
            {
                char c = sql[i];
                if (c == '\'')
                {
                    int end = StringEnd(sql, i);
                    result.Append(sql, i, end - i);
                    i = end;
                    continue;
                }
                if (!IsWordChar(c) || (i > 0 && IsWordChar(sql[i - 1])))
                {
                    result.Append(c);
                    i++;
                    continue;
                }
                int j = i;
                while (j < sql.Length && IsWordChar(sql[j]))
                {
                    j++;
                }
                string word = sql.Substring(i, j - i);
                if (word.ToUpperInvariant() == "DBO" && j < sql.Length && sql[j] == '.')
                {
                    i = j + 1;
                    continue;
                }
                int open = j;
                while (open < sql.Length && char.IsWhiteSpace(sql[open]))
                {
                    open++;
                }
                if (open < sql.Length && sql[open] == '(' && functions.Contains(word.ToUpperInvariant()))
                {
                    int close = ClosingBracket(sql, open);
                    List<string> args = SplitArguments(sql.Substring(open + 1, close - open - 1)).Select(Rewrite).ToList();
                    string translated = Translate(word.ToUpperInvariant(), args);
                    if (translated != null)
                    {
                        result.Append(translated);
                        i = close + 1;
                        continue;
                    }
                }
                result.Append(word);
                i = j;
            }
            return result.ToString();
        }

        private static string Translate(string function, List<string> args)
        {
            switch (function)
            {
                case "GETDATE":
                    return "NOW()";
                case "ISNULL":
                    return args.Count == 2 ? "IFNULL(" + args[0] + "," + args[1] + ")" : null;
                case "DATEDIFF":
                    if (args.Count != 3)
                    {
                        return null;
                    }
                    string unit = Unit(args[0]);
                    return unit == "DAY" ? "DATEDIFF(" + args[2] + "," + args[1] + ")" : "TIMESTAMPDIFF(" + unit + "," + args[1] + "," + args[2] + ")";
                case "DATEADD":
                    return args.Count == 3 ? "DATE_ADD(" + args[2] + ", INTERVAL (" + args[1] + ") " + Unit(args[0]) + ")" : null;
                case "CONVERT":
                    return Convert(args);
                case "STUFF":
                    return Stuff(args);
            }
            return null;
        }

        private static string Unit(string unit)
        {
            switch (unit.Trim().ToUpperInvariant())
            {
                case "DAY":
                case "DD":
                case "D":
                    return "DAY";
                case "SECOND":
                case "SS":
                case "S":
                    return "SECOND";
                case "MINUTE":
                case "MI":
                case "N":
                    return "MINUTE";
                case "HOUR":
                case "HH":
                    return "HOUR";
            }
            return unit.Trim().ToUpperInvariant();
        }

        /// <summary>
        /// CONVERT(type, value[, style]) with the SQL Server argument order; MariaDB's own
        /// CONVERT(value, type) is left as it is.
        /// </summary>
        private static string Convert(List<string> args)
        {
            if (args.Count < 2)
            {
                return null;
            }
            string type = args[0].Trim().ToLowerInvariant();
            string value = args[1];
            Match text = Regex.Match(type, @"^n?(var)?char\s*(\(\s*(\d+)\s*\))?$");
            if (text.Success)
            {
                string length = text.Groups[3].Success ? text.Groups[3].Value : "30";
                string style = args.Count > 2 ? args[2].Trim() : "";
                if (style == "20" || style == "120")
                {
                    return "LEFT(DATE_FORMAT(" + value + ",'%Y-%m-%d %H:%i:%s')," + length + ")";
                }
                if (style == "23")
                {
                    return "LEFT(DATE_FORMAT(" + value + ",'%Y-%m-%d')," + length + ")";
                }
                return "LEFT(CAST(" + value + " AS CHAR)," + length + ")";
            }
            if (type == "datetime" || type == "date")
            {
                return "CAST(" + value + " AS " + type.ToUpperInvariant() + ")";
            }
            if (type == "int")
            {
                return "CAST(" + value + " AS SIGNED)";
            }
            return null;
        }

        /// <summary>
        /// STUFF((SELECT 'sep'+expr FROM ... FOR XML PATH('')),1,1,'') joins expr with sep; any other
        /// STUFF is MariaDB's INSERT.
        /// </summary>
        private static string Stuff(List<string> args)
        {
            if (args.Count != 4)
            {
                return null;
            }
            Match join = Regex.Match(args[0], @"^\s*\(\s*select\s+'((?:[^']|'')*)'\s*\+\s*(.+?)\s+from\s+(.+?)\s+for\s+xml\s+path\s*\(\s*''\s*\)\s*\)\s*$",
                RegexOptions.IgnoreCase | RegexOptions.Singleline);
            if (join.Success)
            {
                return "(select GROUP_CONCAT(" + join.Groups[2].Value + " SEPARATOR '" + join.Groups[1].Value + "') from " + join.Groups[3].Value + ")";
            }
            return "INSERT(" + string.Join(",", args) + ")";
        }

        private static List<string> SplitArguments(string text)
        {
            List<string> args = new List<string>();
            int depth = 0;
            int start = 0;
            for (int i = 0; i < text.Length; i++)
            {
                if (text[i] == '\'')
                {
                    i = StringEnd(text, i) - 1;
                }
                else if (text[i] == '(')
                {
                    depth++;
                }
                else if (text[i] == ')')
                {
                    depth--;
                }
                else if (text[i] == ',' && depth == 0)
                {
                    args.Add(text.Substring(start, i - start));
                    start = i + 1;
                }
            }
            if (args.Count > 0 || text.Trim().Length > 0)
            {
                args.Add(text.Substring(start));
            }
            return args;
        }

        private static int ClosingBracket(string sql, int open)
        {
            int depth = 0;
            for (int i = open; i < sql.Length; i++)
            {
                if (sql[i] == '\'')
                {
                    i = StringEnd(sql, i) - 1;
                }
                else if (sql[i] == '(')
                {
                    depth++;
                }
                else if (sql[i] == ')' && --depth == 0)
                {
                    return i;
                }
            }
            return sql.Length - 1;
        }

        /// <summary>
        /// The index after the string literal that starts at start ('' inside it is a quote).
        /// </summary>
        private static int StringEnd(string sql, int start)
        {
            int i = start + 1;
            while (i < sql.Length)
            {
                if (sql[i] == '\'')
                {
                    if (i + 1 < sql.Length && sql[i + 1] == '\'')
                    {
                        i += 2;
                        continue;
                    }
                    return i + 1;
                }
                i++;
            }
            return sql.Length;
        }

        private static bool IsWordChar(char c)
        {
            return char.IsLetterOrDigit(c) || c == '_';
        }
    }
}
