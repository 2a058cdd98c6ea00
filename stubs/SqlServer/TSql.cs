// Stand-in for SQL Server: rewrites the T-SQL that EF 6's SQL Server provider and the program write
// into the SQLite dialect, token by token, leaving string literals and quoted names alone.
using System;
using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;

namespace SqlServer
{
    public static class TSql
    {
        private enum Kind { Space, Word, Text, Name, Other }

        private sealed class Token
        {
            public Kind Kind;
            public string Value;
            public Token(Kind kind, string value) { Kind = kind; Value = value; }
            public bool Is(string word) => (Kind == Kind.Word || Kind == Kind.Name) && string.Equals(Bare, word, StringComparison.OrdinalIgnoreCase);
            public string Bare => Kind == Kind.Name ? Value.Substring(1, Value.Length - 2) : Value;
            public override string ToString() => Value;
        }

        // Functions and names SQL Server has under another name in SQLite.
        private static readonly Dictionary<string, string> Renamed = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
        {
            ["LEN"] = "LENGTH",
            ["uniqueidentifier"] = "text",
            ["@@ROWCOUNT"] = "changes()",
            ["scope_identity"] = "last_insert_rowid",
        };

        private static readonly Regex TextType = new Regex(@"^(n?varchar|n?char|n?text)$", RegexOptions.IgnoreCase);

        /// <summary>The SQLite form of one T-SQL command text (one or more statements).</summary>
        public static string ToSqlite(string sql)
        {
            var tokens = Separate(Tokenize(sql));
            // Only a command that begins with CREATE TABLE gets the collation. A text column added
            // by ALTER TABLE compares with SQLite's default, case-sensitive BINARY collation,
            // where SQL Server would give it the database's collation.
            bool createTable = Regex.IsMatch(sql, @"^\s*(--[^\n]*\n\s*)*create\s+table\b", RegexOptions.IgnoreCase);
            for (int i = 0; i < tokens.Count; i++)
            {
                var token = tokens[i];
                int next = NextSignificant(tokens, i + 1);
                // N'text' -> 'text'
                if (token.Kind == Kind.Word && token.Value.Equals("N", StringComparison.OrdinalIgnoreCase) && i + 1 < tokens.Count && tokens[i + 1].Kind == Kind.Text)
                {
                    tokens.RemoveAt(i--);
                }
                // [dbo].X -> X
                else if (token.Is("dbo") && next >= 0 && tokens[next].Value == ".")
                {
                    tokens.RemoveRange(i, next - i + 1);
                    i--;
                }
                // INSERT X -> INSERT INTO X; DELETE X -> DELETE FROM X (at the start of a statement)
                else if ((token.Is("INSERT") || token.Is("DELETE")) && token.Kind == Kind.Word && StartsStatement(tokens, i) && next >= 0
                    && !tokens[next].Is("INTO") && !tokens[next].Is("FROM"))
                {
                    tokens.Insert(i + 1, new Token(Kind.Word, token.Is("INSERT") ? " INTO" : " FROM"));
                }
                // nvarchar(max) -> nvarchar
                else if (token.Value == "(" && next >= 0 && tokens[next].Is("max") && Next(tokens, next) is int close && close >= 0 && tokens[close].Value == ")")
                {
                    tokens.RemoveRange(i, close - i + 1);
                    i--;
                }
                // int IDENTITY(1,1) -> integer, the rowid of SQLite (the column must be the PRIMARY KEY)
                else if ((token.Is("int") || token.Is("bigint")) && next >= 0 && tokens[next].Is("IDENTITY"))
                {
                    int end = tokens.FindIndex(next, x => x.Value == ")");
                    tokens.RemoveRange(i, end - i + 1);
                    // The seed and increment are dropped. SQLite numbers such a column one past
                    // the largest rowid, so IDENTITY(100,5) starts at 1 and steps by 1 here,
                    // unlike in SQL Server.
                    tokens.Insert(i, new Token(Kind.Word, "integer"));
                }
                // SELECT [DISTINCT] TOP (n) ... -> SELECT [DISTINCT] ... LIMIT n, at the end of the same SELECT
                else if (token.Is("TOP") && token.Kind == Kind.Word && next >= 0)
                {
                    int last = tokens[next].Value == "(" ? Closing(tokens, next) : next;
                    var limit = string.Concat(tokens.GetRange(next, last - next + 1));
                    tokens.RemoveRange(i, last - i + 1);
                    tokens.Insert(EndOfSelect(tokens, i), new Token(Kind.Word, " LIMIT " + limit + " "));
                    i--;
                }
                else if (token.Kind == Kind.Word && Renamed.TryGetValue(token.Value, out var name))
                {
                    // LEN becomes LENGTH, which counts trailing spaces that SQL Server's LEN
                    // leaves out: LEN('ab  ') gives 4 here and 2 in SQL Server.
                    token.Value = name;
                    i--;
                }
                // Text columns compare without regard to case, as under SQL Server's default collation.
                else if (createTable && token.Kind == Kind.Word && TextType.IsMatch(token.Value))
                {
                    int at = next >= 0 && tokens[next].Value == "(" ? Closing(tokens, next) + 1 : i + 1;
                    tokens.Insert(at, new Token(Kind.Word, " COLLATE CI_AS"));
                }
            }
            return string.Concat(tokens);
        }

        private static readonly string[] Statements = { "SELECT", "INSERT", "UPDATE", "DELETE" };

        // T-SQL needs no ';' between statements ("INSERT ... VALUES (...) SELECT ..."); SQLite does.
        private static List<Token> Separate(List<Token> tokens)
        {
            int depth = 0;
            string head = null;
            bool values = false;
            Token previous = null;
            for (int i = 0; i < tokens.Count; i++)
            {
                var token = tokens[i];
                if (token.Kind == Kind.Space) continue;
                if (token.Value == "(") depth++;
                else if (token.Value == ")") depth--;
                else if (token.Value == ";" && depth == 0) head = null;
                else if (depth == 0 && token.Kind == Kind.Word)
                {
                    var word = token.Value.ToUpperInvariant();
                    if (head == null) { head = word; values = false; }
                    else if (word == "VALUES") values = true;
                    else if (Array.IndexOf(Statements, word) >= 0 && Array.IndexOf(Statements, head) >= 0
                        && !(previous.Is("UNION") || previous.Is("ALL") || previous.Is("EXCEPT") || previous.Is("INTERSECT"))
                        && !(head == "INSERT" && !values && word == "SELECT"))
                    {
                        tokens.Insert(i++, new Token(Kind.Other, ";"));
                        head = word;
                        values = false;
                    }
                }
                previous = token;
            }
            return tokens;
        }

        private static bool StartsStatement(List<Token> tokens, int i)
        {
            for (int j = i - 1; j >= 0; j--)
                if (tokens[j].Kind != Kind.Space) return tokens[j].Value == ";";
            return true;
        }

        private static int Next(List<Token> tokens, int i) => NextSignificant(tokens, i + 1);

        private static int NextSignificant(List<Token> tokens, int from)
        {
            for (int j = from; j < tokens.Count; j++)
                if (tokens[j].Kind != Kind.Space) return j;
            return -1;
        }

        private static int Closing(List<Token> tokens, int open)
        {
            int depth = 0;
            for (int j = open; j < tokens.Count; j++)
            {
                if (tokens[j].Value == "(") depth++;
                else if (tokens[j].Value == ")" && --depth == 0) return j;
            }
            return tokens.Count - 1;
        }

        // Where a SELECT that starts before i ends: at the parenthesis that closes it, a ';' or the end.
        private static int EndOfSelect(List<Token> tokens, int i)
        {
            int depth = 0;
            for (int j = i; j < tokens.Count; j++)
            {
                var value = tokens[j].Value;
                if (value == "(") depth++;
                else if (value == ")" && --depth < 0) return j;
                else if (value == ";" && depth == 0) return j;
            }
            return tokens.Count;
        }

        private static List<Token> Tokenize(string sql)
        {
            var tokens = new List<Token>();
            int i = 0;
            while (i < sql.Length)
            {
                char c = sql[i];
                int start = i;
                Kind kind;
                if (char.IsWhiteSpace(c))
                {
                    while (i < sql.Length && char.IsWhiteSpace(sql[i])) i++;
                    kind = Kind.Space;
                }
                else if (c == '-' && i + 1 < sql.Length && sql[i + 1] == '-')
                {
                    while (i < sql.Length && sql[i] != '\n') i++;
                    kind = Kind.Space;
                }
                else if (c == '/' && i + 1 < sql.Length && sql[i + 1] == '*')
                {
                    int end = sql.IndexOf("*/", i + 2, StringComparison.Ordinal);
                    i = end < 0 ? sql.Length : end + 2;
                    kind = Kind.Space;
                }
                else if (c == '\'' || c == '[' || c == '"')
                {
                    char close = c == '[' ? ']' : c;
                    i++;
                    while (i < sql.Length && (sql[i] != close || (i + 1 < sql.Length && sql[i + 1] == close && i++ >= 0))) i++;
                    i++;
                    kind = c == '\'' ? Kind.Text : Kind.Name;
                }
                else if (char.IsLetterOrDigit(c) || c == '_' || c == '@' || c == '#' || c == '$')
                {
                    while (i < sql.Length && (char.IsLetterOrDigit(sql[i]) || sql[i] == '_' || sql[i] == '@' || sql[i] == '#' || sql[i] == '$' || (sql[i] == '.' && char.IsDigit(sql[start])))) i++;
                    kind = Kind.Word;
                }
                else
                {
                    i++;
                    kind = Kind.Other;
                }
                tokens.Add(new Token(kind, sql.Substring(start, Math.Min(i, sql.Length) - start)));
            }
            return tokens;
        }
    }
}
