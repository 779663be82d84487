// Part of the stand-in for the MySQL Entity Framework 6 provider (see MySqlEFConfiguration.cs):
// turns the T-SQL of Entity Framework's SQL Server generator into MySQL.
using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;

namespace MySql.Data.Entity
{
    /// <summary>
    /// Converts T-SQL in one left-to-right pass and then applies regex rewrites. The pass turns
    /// bracketed names into backquoted ones and drops a [dbo]. prefix. It re-escapes plain and
    /// N-prefixed string literals through Literal. It moves each SELECT TOP (n) to a LIMIT n,
    /// written before the parenthesis that closes the SELECT's level, or at the end of the text.
    /// Afterwards, casts and functions get MySQL forms, and a SELECT on a new line after an INSERT
    /// or UPDATE becomes a separate statement.
    /// </summary>
    internal static class TSql
    {
        private static readonly Regex Top = new Regex(@"\G(\s+DISTINCT)?\s+TOP\s*\(([^)]*)\)", RegexOptions.IgnoreCase);
        private static readonly Regex Word = new Regex(@"\G[A-Za-z_@][A-Za-z0-9_@]*");

        private static readonly (Regex, string)[] Rewrites =
        {
            (new Regex(@"\bAS\s+(bit|tinyint|smallint|int|bigint)\s*\)", RegexOptions.IgnoreCase), "AS SIGNED)"),
            (new Regex(@"\bAS\s+n?(var)?char\s*\(\s*(\d+|max)\s*\)\s*\)", RegexOptions.IgnoreCase), "AS CHAR)"),
            (new Regex(@"\bAS\s+(datetime2|datetime)\s*\)", RegexOptions.IgnoreCase), "AS DATETIME)"),
            (new Regex(@"\bAS\s+(float|real)\s*\)", RegexOptions.IgnoreCase), "AS DOUBLE)"),
            (new Regex(@"scope_identity\(\)", RegexOptions.IgnoreCase), "LAST_INSERT_ID()"),
            (new Regex(@"@@ROWCOUNT", RegexOptions.IgnoreCase), "ROW_COUNT()"),
            (new Regex(@"^DELETE\s+(?!FROM\b)", RegexOptions.IgnoreCase), "DELETE FROM "),
        };

        public static string Quote(string name)
        {
            return "`" + name.Replace("`", "``") + "`";
        }

        public static string ToMySql(string sql)
        {
            var output = new StringBuilder(sql.Length);
            // LIMITs waiting for the end of their SELECT, by the depth of parentheses it stands in.
            var limits = new Stack<(int depth, string count)>();
            int depth = 0;
            int i = 0;
            while (i < sql.Length)
            {
                char c = sql[i];
                if (c == '[')
                {
                    int end = i + 1;
                    var name = new StringBuilder();
                    while (end < sql.Length && !(sql[end] == ']' && (end + 1 >= sql.Length || sql[end + 1] != ']')))
                    {
                        name.Append(sql[end]);
                        end += sql[end] == ']' ? 2 : 1;
                    }
                    i = end + 1;
                    if (name.ToString() == "dbo" && i < sql.Length && sql[i] == '.')
                        i++;
                    else
                        output.Append(Quote(name.ToString()));
                }
                else if (c == '\'' || ((c == 'N' || c == 'n') && i + 1 < sql.Length && sql[i + 1] == '\'' && (i == 0 || !char.IsLetterOrDigit(sql[i - 1]))))
                {
                    int end = i + (c == '\'' ? 1 : 2);
                    var text = new StringBuilder();
                    while (end < sql.Length)
                    {
                        if (sql[end] == '\'')
                        {
                            if (end + 1 < sql.Length && sql[end + 1] == '\'') { text.Append('\''); end += 2; continue; }
                            break;
                        }
                        text.Append(sql[end++]);
                    }
                    i = end + 1;
                    output.Append(Literal(text.ToString()));
                }
                else if (c == '(')
                {
                    depth++;
                    output.Append(c);
                    i++;
                }
                else if (c == ')')
                {
                    while (limits.Count > 0 && limits.Peek().depth == depth)
                        output.Append(" LIMIT ").Append(limits.Pop().count);
                    depth--;
                    output.Append(c);
                    i++;
                }
                else if (char.IsLetter(c) || c == '_' || c == '@')
                {
                    Match word = Word.Match(sql, i);
                    output.Append(word.Value);
                    i += word.Length;
                    if (word.Value.Equals("SELECT", System.StringComparison.OrdinalIgnoreCase))
                    {
                        Match top = Top.Match(sql, i);
                        if (top.Success)
                        {
                            output.Append(top.Groups[1].Value);
                            limits.Push((depth, top.Groups[2].Value.Trim()));
                            i += top.Length;
                        }
                    }
                }
                else
                {
                    output.Append(c);
                    i++;
                }
            }
            while (limits.Count > 0)
                output.Append(" LIMIT ").Append(limits.Pop().count);

            string result = output.ToString();
            foreach (var (pattern, replacement) in Rewrites)
                result = pattern.Replace(result, replacement);
            // The SELECT that reads back what an INSERT or UPDATE wrote is a statement of its own.
            if (Regex.IsMatch(result, @"^(INSERT|UPDATE)\b", RegexOptions.IgnoreCase))
                result = Regex.Replace(result, @"\s*\n(?=SELECT\b)", ";\n");
            return result;
        }

        public static string Literal(string text)
        {
            return "'" + text.Replace("\\", "\\\\").Replace("'", "''") + "'";
        }
    }
}
