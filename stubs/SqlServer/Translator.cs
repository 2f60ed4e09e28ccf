/*
 * Part of the SQL Server stand-in: the little T-SQL it translates for PostgreSQL. A batch is cut
 * into statements at ';' and at each EXEC/EXECUTE; "EXEC Name a, @x = b" becomes
 * "SELECT * FROM Name(a, "x" => b)"; N'...' literals lose their N. All else passes unchanged.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;

namespace SqlServerStub
{
    public static class Translator
    {
        private static readonly Regex ExecStatement = new Regex(@"^\s*exec(ute)?\s+([\w\.\[\]]+)\s*(.*)$", RegexOptions.IgnoreCase | RegexOptions.Singleline);
        private static readonly Regex Argument = new Regex(@"\G\s*(?:@(\w+)\s*=\s*)?('(?:[^']|'')*'|[-+]?\d[\d\.]*|@\w+|null\b)\s*(,)?", RegexOptions.IgnoreCase);

        public static List<string> Statements(string batch)
        {
            List<string> statements = new List<string>();
            StringBuilder current = new StringBuilder();
            int i = 0;
            while (i < batch.Length)
            {
                char c = batch[i];
                bool wordStart = i == 0 || !IsWordChar(batch[i - 1]);
                if (c == '\'')
                {
                    int end = LiteralEnd(batch, i);
                    current.Append(batch, i, end - i);
                    i = end;
                    continue;
                }
                if (c == ';' || (wordStart && StartsWord(batch, i, "exec")))
                {
                    Add(statements, current);
                    if (c == ';')
                    {
                        i++;
                        continue;
                    }
                }
                if (wordStart && (c == 'N' || c == 'n') && i + 1 < batch.Length && batch[i + 1] == '\'')
                {
                    i++;
                    continue;
                }
                current.Append(c);
                i++;
            }
            Add(statements, current);
            return statements;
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
            if (!exec.Success)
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

        private static bool StartsWord(string text, int at, string word)
        {
            return string.Compare(text, at, word, 0, word.Length, StringComparison.OrdinalIgnoreCase) == 0
                && (at + word.Length == text.Length || !IsWordChar(text[at + word.Length]) || StartsWord(text, at + word.Length, "ute"));
        }

        private static bool IsWordChar(char c)
        {
            return char.IsLetterOrDigit(c) || c == '_' || c == '@' || c == '#';
        }
    }
}
