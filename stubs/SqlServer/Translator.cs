/*
 * Part of the SQL Server stand-in: the little T-SQL it translates for PostgreSQL. A batch is cut
 * into statements at ';' and where a statement keyword (SELECT, INSERT, UPDATE, DELETE, DECLARE,
 * IF, ELSE, RAISERROR, EXEC) stands at the top level, unless it goes on with the statement before
 * (INSERT ... SELECT, UNION [ALL] SELECT); "EXEC Name a, @x = b" becomes
 * "SELECT * FROM Name(a, "x" => b)"; N'...' literals lose their N and [name] becomes "name".
 * It also names the statements that Session runs itself: DECLARE, SELECT @v = ..., IF/ELSE,
 * RAISERROR and EXEC sp_executesql. All else passes unchanged.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;

namespace SqlServerStub
{
    public static class Translator
    {
        private static readonly Regex ExecStatement = new Regex(@"^\s*exec(ute)?\s+([\w\.\[\]""]+)\s*(.*)$", RegexOptions.IgnoreCase | RegexOptions.Singleline);
        /// <summary>
        /// An argument may only be a string literal, a number, a variable or null. Any other form,
        /// such as OUTPUT after a value or DEFAULT, ends the argument list, whereas SQL Server's
        /// EXEC accepts both.
        /// </summary>
        private static readonly Regex Argument = new Regex(@"\G\s*(?:@(\w+)\s*=\s*)?('(?:[^']|'')*'|[-+]?\d[\d\.]*|@\w+|null\b)\s*(,)?", RegexOptions.IgnoreCase);
        private static readonly Regex Assignment = new Regex(@"(^select\s+|,\s*)@(\w+)\s*=", RegexOptions.IgnoreCase);
        private static readonly HashSet<string> StatementWords = new HashSet<string>
        {
            "select", "insert", "update", "delete", "declare", "if", "else", "raiserror", "exec", "execute"
        };

        public static readonly Regex If = new Regex(@"^if\s+(.+)$", RegexOptions.IgnoreCase | RegexOptions.Singleline);
        public static readonly Regex Else = new Regex(@"^else$", RegexOptions.IgnoreCase);
        public static readonly Regex Declare = new Regex(@"^declare\s", RegexOptions.IgnoreCase);
        public static readonly Regex Variable = new Regex(@"@(\w+)");
        public static readonly Regex RaiseError = new Regex(@"^raiserror\s*\((.*)\)$", RegexOptions.IgnoreCase | RegexOptions.Singleline);

        public static List<string> Statements(string batch)
        {
            List<string> statements = new List<string>();
            StringBuilder current = new StringBuilder();
            int depth = 0;
            string previous = null;
            bool insertWithoutRows = false;
            int i = 0;
            while (i < batch.Length)
            {
                char c = batch[i];
                if (c == '\'')
                {
                    int end = LiteralEnd(batch, i);
                    current.Append(batch, i, end - i);
                    i = end;
                    continue;
                }
                if (c == '[')
                {
                    int end = i + 1;
                    while (end < batch.Length && (batch[end] != ']' || (end + 1 < batch.Length && batch[end + 1] == ']')))
                    {
                        end += batch[end] == ']' ? 2 : 1;
                    }
                    // Quote lowercases bracketed names, so [Name] and [name] become the same
                    // PostgreSQL identifier, whereas in SQL Server case rules follow the
                    // collation.
                    current.Append(Quote(batch.Substring(i + 1, end - i - 1).Replace("]]", "]")));
                    i = end + 1;
                    continue;
                }
                if (c == ';')
                {
                    Add(statements, current);
                    previous = null;
                    insertWithoutRows = false;
                    i++;
                    continue;
                }
                depth += c == '(' ? 1 : c == ')' ? -1 : 0;
                if (!IsWordChar(c) || (i > 0 && IsWordChar(batch[i - 1])))
                {
                    current.Append(c);
                    i++;
                    continue;
                }
                if ((c == 'N' || c == 'n') && i + 1 < batch.Length && batch[i + 1] == '\'')
                {
                    i++;
                    continue;
                }
                int wordEnd = i;
                while (wordEnd < batch.Length && IsWordChar(batch[wordEnd]))
                {
                    wordEnd++;
                }
                string word = batch.Substring(i, wordEnd - i).ToLowerInvariant();
                if (depth == 0)
                {
                    bool continues = word == "select" && (insertWithoutRows || previous == "union" || previous == "all" || previous == "except" || previous == "intersect");
                    if (StatementWords.Contains(word) && !continues)
                    {
                        Add(statements, current);
                        insertWithoutRows = word == "insert";
                    }
                    else if (word == "select" || word == "values")
                    {
                        insertWithoutRows = false;
                    }
                    previous = word;
                }
                depth += word == "case" ? 1 : word == "end" ? -1 : 0;
                current.Append(batch, i, wordEnd - i);
                i = wordEnd;
            }
            Add(statements, current);
            return statements;
        }

        /// <summary>
        /// For "SELECT @a = x, @b = y FROM ...", the query "SELECT x, y FROM ..." with a and b added
        /// to targets; null for any other statement.
        /// </summary>
        public static string Assignments(string statement, List<string> targets)
        {
            Match first = Assignment.Match(statement);
            if (!first.Success || first.Index != 0)
            {
                return null;
            }
            return Assignment.Replace(statement, m =>
            {
                targets.Add(m.Groups[2].Value);
                return m.Groups[1].Value;
            });
        }

        /// <summary>
        /// The first argument of "EXEC sp_executesql ...", the text to run; null for any other
        /// statement.
        /// </summary>
        public static string ExecutedSql(string statement)
        {
            Match exec = ExecStatement.Match(statement);
            if (!exec.Success || !FunctionName(exec.Groups[2].Value).Equals("sp_executesql", StringComparison.OrdinalIgnoreCase))
            {
                return null;
            }
            Match argument = Argument.Match(statement, exec.Groups[3].Index);
            return argument.Success ? argument.Groups[2].Value : null;
        }

        public static string Quote(string name)
        {
            return "\"" + name.ToLowerInvariant().Replace("\"", "\"\"") + "\"";
        }

        public static string FunctionName(string procedure)
        {
            string[] parts = procedure.Split('.');
            return Regex.Replace(parts[parts.Length - 1], @"[^\w]", "");
        }

        private static void Add(List<string> statements, StringBuilder current)
        {
            string text = current.ToString().Trim();
            current.Clear();
            if (text.Length == 0)
            {
                return;
            }
            Match exec = ExecStatement.Match(text);
            if (!exec.Success || ExecutedSql(text) != null)
            {
                statements.Add(text);
                return;
            }
            // The argument list ends at the first value that no comma follows; what comes after it
            // is the next statement.
            List<string> arguments = new List<string>();
            int position = exec.Groups[3].Index;
            Match argument;
            do
            {
                argument = Argument.Match(text, position);
                if (!argument.Success)
                {
                    break;
                }
                string value = argument.Groups[2].Value;
                arguments.Add(argument.Groups[1].Success ? Quote(argument.Groups[1].Value) + " => " + value : value);
                position = argument.Index + argument.Length;
            }
            while (argument.Groups[3].Success);
            statements.Add("SELECT * FROM " + FunctionName(exec.Groups[2].Value) + "(" + string.Join(", ", arguments) + ")");
            StringBuilder rest = new StringBuilder(text.Substring(position));
            Add(statements, rest);
        }

        private static int LiteralEnd(string text, int start)
        {
            int i = start + 1;
            while (i < text.Length)
            {
                if (text[i] == '\'')
                {
                    if (i + 1 < text.Length && text[i + 1] == '\'')
                    {
                        i += 2;
                        continue;
                    }
                    return i + 1;
                }
                i++;
            }
            return text.Length;
        }

        private static bool IsWordChar(char c)
        {
            return char.IsLetterOrDigit(c) || c == '_' || c == '@' || c == '#';
        }
    }
}
