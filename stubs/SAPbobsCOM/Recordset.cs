// Stand-in for SAP Business One's DI API (SAPbobsCOM): Recordset, Fields, Field and UserFields.
// Recordset runs its SQL for real on the company's SQLite database (the Company's one connection):
// DoQuery loads every row of a SELECT into memory and also runs UPDATE, INSERT and DELETE.
// SqlDialect rewrites the few SQL Server (and HANA) forms that SQLite lacks and holds the SQL
// functions of both dialects that the plug-in calls; Company.Connect registers them.
// Fields/Field serve both a recordset's current row and a business object's user fields.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml;
using Microsoft.Data.Sqlite;

namespace SAPbobsCOM
{
    public class Recordset
    {
        private readonly Company company;
        private readonly List<string> columnNames = new List<string>();
        // What Field.Value gives for a SQL NULL in each column: 0.0 for a REAL or numeric column,
        // 0 for an INTEGER column, "" for any other column.
        private readonly List<object> nullValues = new List<object>();
        private readonly List<object[]> rows = new List<object[]>();
        private int position;
        private string lastSql = string.Empty;
        private Fields fields = new Fields();

        internal Recordset(Company company)
        {
            this.company = company;
        }

        public Fields Fields
        {
            get { return fields; }
        }

        public bool EoF
        {
            get { return position >= rows.Count; }
        }

        public int RecordCount
        {
            get { return rows.Count; }
        }

        public void DoQuery(string sql)
        {
            SqliteConnection connection = company.GetOpenConnection();

            columnNames.Clear();
            nullValues.Clear();
            rows.Clear();
            position = 0;
            lastSql = sql ?? string.Empty;

            using (SqliteCommand command = connection.CreateCommand())
            {
                command.CommandText = Translate(lastSql);
                using (SqliteDataReader reader = command.ExecuteReader())
                {
                    if (reader.FieldCount > 0)
                    {
                        for (int i = 0; i < reader.FieldCount; i++)
                        {
                            columnNames.Add(reader.GetName(i));
                            nullValues.Add(string.Empty);
                        }

                        while (reader.Read())
                        {
                            if (rows.Count == 0)
                            {
                                for (int i = 0; i < reader.FieldCount; i++)
                                {
                                    nullValues[i] = NullValueFor(reader.GetDataTypeName(i));
                                }
                            }

                            object[] row = new object[reader.FieldCount];
                            for (int i = 0; i < reader.FieldCount; i++)
                            {
                                row[i] = ReadValue(reader, i);
                            }
                            rows.Add(row);
                        }
                    }

                    // Run the statements that follow the first one, if the text holds several.
                    while (reader.NextResult())
                    {
                    }
                }
            }

            List<Field> columnFields = new List<Field>();
            for (int i = 0; i < columnNames.Count; i++)
            {
                columnFields.Add(new Field(this, i, columnNames[i]));
            }
            fields = new Fields(columnFields);
        }

        public void MoveFirst()
        {
            position = 0;
        }

        public void MoveNext()
        {
            if (position < rows.Count)
            {
                position++;
            }
        }

        // <BOM><BO><AdmInfo><Object>oRecordset</Object></AdmInfo><NAME><row><Col>value</Col>...</row>...</NAME></BO></BOM>
        // with every column of every row (an empty element for NULL). NAME comes from the SQL's FROM
        // clause, see TableElementName.
        public string GetAsXML()
        {
            StringBuilder text = new StringBuilder();
            XmlWriterSettings settings = new XmlWriterSettings();
            settings.OmitXmlDeclaration = true;

            using (XmlWriter writer = XmlWriter.Create(new StringWriter(text), settings))
            {
                writer.WriteStartElement("BOM");
                writer.WriteStartElement("BO");
                writer.WriteStartElement("AdmInfo");
                writer.WriteElementString("Object", "oRecordset");
                writer.WriteEndElement();
                writer.WriteStartElement(XmlConvert.EncodeLocalName(TableElementName(lastSql)));
                foreach (object[] row in rows)
                {
                    writer.WriteStartElement("row");
                    for (int i = 0; i < columnNames.Count; i++)
                    {
                        writer.WriteElementString(XmlConvert.EncodeLocalName(columnNames[i]), ValueText(row[i]));
                    }
                    writer.WriteEndElement();
                }
                writer.WriteEndElement();
                writer.WriteEndElement();
                writer.WriteEndElement();
            }
            return text.ToString();
        }

        internal object GetValue(int column)
        {
            if (EoF)
            {
                return nullValues[column];
            }
            object value = rows[position][column];
            return value is DBNull ? nullValues[column] : value;
        }

        internal void SetValue(int column, object value)
        {
            if (EoF)
            {
                throw new InvalidOperationException("The recordset has no current row.");
            }
            rows[position][column] = value ?? DBNull.Value;
        }

        // The single place where the SQL text is prepared for SQLite, in the company's dialect.
        private string Translate(string sql)
        {
            return SqlDialect.Translate(sql, company.DbServerType == BoDataServerTypes.dst_HANADB);
        }

        // The element name GetAsXML puts around the rows, derived from the first FROM that stands
        // as a word of its own (whitespace before it):
        //   FROM [ORDR] WHERE ...                 -> ORDR
        //   FROM [PKL2] INNER JOIN [PKL1] ...     -> PKL2
        //   FROM [@TRC_PARTNERDATA] JOIN ...      -> TRC_PARTNERDATA
        //   FROM "SCHEMA"."OITM",dummy            -> OITMdummy (a comma list without spaces joins its names)
        //   FROM [OSRN] , [OSRI]                  -> OSRN (only the text up to the next space counts)
        //   FROM (SELECT ...) or FROM(SELECT ...) -> Recordset
        //   ...[Col]FROM [OITB] (no FROM word)    -> Recordset
        private static string TableElementName(string sql)
        {
            const string fallback = "Recordset";
            int start = FindFromKeyword(sql);
            if (start < 0)
            {
                return fallback;
            }

            int i = start + 4;
            while (i < sql.Length && char.IsWhiteSpace(sql[i]))
            {
                i++;
            }
            if (i >= sql.Length || sql[i] == '(')
            {
                return fallback;
            }

            int end = i;
            while (end < sql.Length && !char.IsWhiteSpace(sql[end]) && sql[end] != '(' && sql[end] != ')' && sql[end] != ';')
            {
                end++;
            }

            string token = sql.Substring(i, end - i).Replace("[", "").Replace("]", "").Replace("\"", "").Replace("@", "");
            StringBuilder name = new StringBuilder();
            foreach (string part in token.Split(','))
            {
                string table = part;
                int dot = table.LastIndexOf('.');
                if (dot >= 0)
                {
                    table = table.Substring(dot + 1);
                }
                name.Append(table);
            }
            return name.Length == 0 ? fallback : name.ToString();
        }

        // The index of the first FROM keyword that has whitespace before it and whitespace or an
        // opening parenthesis after it, outside quoted text; -1 if there is none.
        private static int FindFromKeyword(string sql)
        {
            bool inLiteral = false;
            for (int i = 0; i < sql.Length; i++)
            {
                char c = sql[i];
                if (c == '\'')
                {
                    inLiteral = !inLiteral;
                    continue;
                }
                if (inLiteral || i == 0 || !char.IsWhiteSpace(sql[i - 1]))
                {
                    continue;
                }
                if (i + 4 <= sql.Length && string.Compare(sql, i, "FROM", 0, 4, StringComparison.OrdinalIgnoreCase) == 0)
                {
                    if (i + 4 == sql.Length || char.IsWhiteSpace(sql[i + 4]) || sql[i + 4] == '(')
                    {
                        return i;
                    }
                }
            }
            return -1;
        }

        // INTEGER values come back as int (long if too large), REAL as double, TEXT as string.
        // A column declared REAL or numeric gives double even where SQLite stored an integer.
        private static object ReadValue(SqliteDataReader reader, int column)
        {
            object value = reader.GetValue(column);
            if (value is DBNull)
            {
                return DBNull.Value;
            }
            if (value is long)
            {
                long number = (long)value;
                if (IsRealType(reader.GetDataTypeName(column)))
                {
                    return (double)number;
                }
                if (number >= int.MinValue && number <= int.MaxValue)
                {
                    return (int)number;
                }
                return number;
            }
            return value;
        }

        private static object NullValueFor(string declaredType)
        {
            string type = (declaredType ?? string.Empty).ToUpperInvariant();
            if (type.Contains("INT"))
            {
                return 0;
            }
            if (IsRealType(type))
            {
                return 0.0;
            }
            return string.Empty;
        }

        private static bool IsRealType(string declaredType)
        {
            string type = (declaredType ?? string.Empty).ToUpperInvariant();
            if (type.Contains("INT"))
            {
                return false;
            }
            return type.Contains("REAL") || type.Contains("FLOA") || type.Contains("DOUB")
                || type.Contains("NUM") || type.Contains("DEC") || type.Contains("MONEY");
        }

        private static string ValueText(object value)
        {
            if (value == null || value is DBNull)
            {
                return string.Empty;
            }
            if (value is double)
            {
                return ((double)value).ToString(CultureInfo.InvariantCulture);
            }
            if (value is byte[])
            {
                return Convert.ToBase64String((byte[])value);
            }
            return Convert.ToString(value, CultureInfo.InvariantCulture);
        }
    }

    // Prepares the plug-in's SQL for SQLite. The plug-in sends SQL Server text as written, or HANA
    // text after its own CaseSensitive() has turned [brackets] into "quotes", ISNULL( into IFNULL(
    // and dropped WITH (NOLOCK). Each rewrite changes one form of the language wherever it stands,
    // never one statement. String literals are masked first ('#n'), so no rewrite looks inside them.
    internal static class SqlDialect
    {
        private const RegexOptions Options = RegexOptions.IgnoreCase | RegexOptions.CultureInvariant;

        private static readonly Regex Literal = new Regex("'(?:[^']|'')*'");
        private static readonly Regex MaskedLiteral = new Regex("'#(\\d+)'");

        // A name ([name], "name" or a word); a parenthesised group with any nesting, with or without a
        // function name before it; an operand of +: a call or group, a string literal, a dotted name.
        private const string Name = @"(?:\[[^\]]*\]|""[^""]*""|[\w@$]+)";
        private const string Group = @"(?:\w+\s*)?\((?>[^()]+|\((?<d>)|\)(?<-d>))*(?(d)(?!))\)";
        private const string Operand = "(?:" + Group + "|'#\\d+'|" + Name + @"(?:\s*\.\s*" + Name + ")*)";

        // SELECT [DISTINCT] TOP n / TOP (n) [DISTINCT] (both dialects): LIMIT n at the end of that
        // SELECT's level.
        private static readonly Regex Top = new Regex(@"\bSELECT(\s+(?:DISTINCT|ALL))?\s+TOP\s*(?:\(\s*(\d+)\s*\)|(\d+)\b)(\s+DISTINCT\b)?", Options);
        // CAST(x AS [datetime]) or AS date (both dialects): SQLite would read '6/1/2024' as the number
        // 6, so CAST_DATETIME gives the date in the company database's form, 'yyyy-MM-dd' (with
        // ' HH:mm:ss' only when it has a time), which compares as the stored dates do.
        private static readonly Regex CastStart = new Regex(@"\bCAST\s*\(", Options);
        private static readonly Regex CastToDate = new Regex(@"^(?<value>.*)\bAS\s+[\[""]?(?:DATETIME|DATE)[\]""]?\s*$", Options | RegexOptions.Singleline);
        // CAST(x AS NUMERIC(p, s)) or DECIMAL(p, s) (both dialects): SQLite keeps every decimal, so
        // ROUND(x, s) gives the s decimals the type holds.
        private static readonly Regex CastToNumber = new Regex(@"^(?<value>.*)\bAS\s+(?:NUMERIC|DECIMAL)\s*\(\s*\d+\s*,\s*(?<scale>\d+)\s*\)\s*$", Options | RegexOptions.Singleline);
        // UPDATE t SET [t].[c] = ... (both dialects): SQLite takes the column name without its table.
        private static readonly Regex UpdateTarget = new Regex(@"^\s*UPDATE\s+(?<table>" + Name + @")\s", Options);
        private static readonly Regex QualifiedSetColumn = new Regex(@"(?<=\bSET\s+|,\s*)" + Name + @"\s*\.\s*(?=" + Name + @"\s*=)", Options);

        // T-SQL only, in this order:
        private static readonly KeyValuePair<Regex, string>[] SqlServerRewrites =
        {
            // WITH (NOLOCK) table hint: SQLite has no locking hints.
            Rewrite(@"\s*\bWITH\s*\(\s*NOLOCK\s*\)", " "),
            // ISNULL(a, b) is IFNULL(a, b) (ISNULL is a keyword in SQLite, so it cannot be registered).
            Rewrite(@"\bISNULL\s*\(", "IFNULL("),
            // DATEDIFF(DAY, x, y): the date part becomes a string for the registered DATEDIFF.
            Rewrite(@"\bDATEDIFF\s*\(\s*(\w+)\s*,", "DATEDIFF('$1',"),
            // OFFSET a ROWS FETCH NEXT b ROWS ONLY is LIMIT b OFFSET a.
            Rewrite(@"\bOFFSET\s+(\d+)\s+ROWS?\s+FETCH\s+(?:NEXT|FIRST)\s+(\d+)\s+ROWS?\s+ONLY\b", "LIMIT $2 OFFSET $1"),
            // VARCHAR(MAX) / NVARCHAR(MAX): SQLite takes only numbers as a type's length.
            Rewrite(@"\b(N?VARCHAR)\s*\(\s*MAX\s*\)", "$1"),
        };
        // (SELECT x FROM ... FOR XML PATH(''), TYPE).value('...', '...') joins the x of every row:
        // (SELECT group_concat(x, '') FROM ...).
        private static readonly Regex ForXmlPath = new Regex(@"\(\s*SELECT\s+(?<value>(?:(?!\bSELECT\b).)+?)\s+FROM\s+(?<rest>(?:(?!\bSELECT\b).)+?)\s+FOR\s+XML\s+PATH\s*\(\s*'#(?<path>\d+)'\s*\)\s*(?:,\s*TYPE\s*)?\)(?:\s*\.\s*value\s*\(\s*'#\d+'\s*,\s*'#\d+'\s*\))?", Options | RegexOptions.Singleline);
        // a + b + c where an operand is text (a string literal, a CAST/CONVERT to a character type or
        // a text function): string concatenation, || in SQLite. Any other + stays numeric.
        private static readonly Regex PlusChain = new Regex(Operand + @"(?:\s*\+\s*" + Operand + ")+", Options);
        private static readonly Regex NextOperand = new Regex(@"\G(?:\s*\+\s*)?(" + Operand + ")", Options);
        private static readonly Regex Call = new Regex(@"^(?<name>\w*)\s*\((?<args>.*)\)$", Options | RegexOptions.Singleline);
        private static readonly Regex LastAs = new Regex(@"^.*\bAS\s+(?<type>.*)$", Options | RegexOptions.Singleline);
        private static readonly Regex TextType = new Regex(@"^\s*[\[""]?(?:N?VARCHAR|N?CHAR|N?TEXT|SYSNAME)\b", Options);
        private static readonly Regex TextFunction = new Regex(@"^(?:CHAR|NCHAR|LTRIM|RTRIM|TRIM|UPPER|LOWER|SUBSTRING|SUBSTR|LEFT|RIGHT|REPLACE|STUFF|CONCAT|NVARCHAR|TO_VARCHAR|TO_NVARCHAR|GROUP_CONCAT|STRING_AGG)$", Options);

        private static KeyValuePair<Regex, string> Rewrite(string pattern, string replacement)
        {
            return new KeyValuePair<Regex, string>(new Regex(pattern, Options), replacement);
        }

        internal static string Translate(string sql, bool hana)
        {
            List<string> literals = new List<string>();
            sql = Literal.Replace(sql, m => { literals.Add(m.Value); return "'#" + (literals.Count - 1) + "'"; });

            sql = TopToLimit(sql);
            sql = CastTypes(sql);
            sql = UpdateColumns(sql);
            if (!hana)
            {
                foreach (KeyValuePair<Regex, string> rewrite in SqlServerRewrites)
                {
                    sql = rewrite.Key.Replace(sql, rewrite.Value);
                }
                sql = ForXmlPath.Replace(sql, m => literals[int.Parse(m.Groups["path"].Value, CultureInfo.InvariantCulture)] != "''" ? m.Value
                    : "(SELECT group_concat(" + m.Groups["value"].Value + ", '') FROM " + m.Groups["rest"].Value + ")");
                sql = Concatenation(sql);
            }

            return MaskedLiteral.Replace(sql, m => literals[int.Parse(m.Groups[1].Value, CultureInfo.InvariantCulture)]);
        }

        private static string TopToLimit(string sql)
        {
            for (Match m = Top.Match(sql); m.Success; m = Top.Match(sql))
            {
                string count = m.Groups[2].Success ? m.Groups[2].Value : m.Groups[3].Value;
                int end = LevelEnd(sql, m.Index + m.Length);
                sql = sql.Substring(0, end) + " LIMIT " + count + " " + sql.Substring(end);
                sql = sql.Substring(0, m.Index) + "SELECT" + m.Groups[1].Value + m.Groups[4].Value + " " + sql.Substring(m.Index + m.Length);
            }
            return sql;
        }

        private static string CastTypes(string sql)
        {
            MatchCollection starts = CastStart.Matches(sql);
            // From the last CAST back, so a rewrite never moves a CAST still to be looked at.
            for (int k = starts.Count - 1; k >= 0; k--)
            {
                int open = starts[k].Index + starts[k].Length - 1;
                int close = LevelEnd(sql, open + 1);
                string inside = close < sql.Length ? sql.Substring(open + 1, close - open - 1) : string.Empty;
                Match date = CastToDate.Match(inside);
                Match number = CastToNumber.Match(inside);
                if (date.Success || number.Success)
                {
                    string call = date.Success ? "CAST_DATETIME(" + date.Groups["value"].Value + ")"
                        : "ROUND(" + number.Groups["value"].Value + ", " + number.Groups["scale"].Value + ")";
                    sql = sql.Substring(0, starts[k].Index) + call + sql.Substring(close + 1);
                }
            }
            return sql;
        }

        // UPDATE t SET [t].[c] = .. FROM a, t WHERE ..: the table prefix goes from the SET columns, and
        // the target named again at the end of the FROM list (HANA 1.x asks for that) is dropped, as
        // SQLite would take it for a second copy of the table.
        private static string UpdateColumns(string sql)
        {
            Match update = UpdateTarget.Match(sql);
            if (!update.Success)
            {
                return sql;
            }
            string table = update.Groups["table"].Value.Trim('[', ']', '"');
            sql = QualifiedSetColumn.Replace(sql, string.Empty);
            return Regex.Replace(sql, @",\s*[\[""]?" + Regex.Escape(table) + @"[\]""]?(?=\s*(?:\bWHERE\b|$))", " ", Options);
        }

        private static string Concatenation(string sql)
        {
            return PlusChain.Replace(sql, chain =>
            {
                List<string> operands = new List<string>();
                for (Match m = NextOperand.Match(chain.Value); m.Success; m = m.NextMatch())
                {
                    operands.Add(Concatenation(m.Groups[1].Value));
                }
                return string.Join(operands.Exists(IsText) ? " || " : " + ", operands);
            });
        }

        private static bool IsText(string operand)
        {
            operand = operand.Trim();
            if (operand.StartsWith("'", StringComparison.Ordinal))
            {
                return true;
            }
            Match call = Call.Match(operand);
            if (!call.Success)
            {
                return false;
            }
            string name = call.Groups["name"].Value.ToUpperInvariant();
            List<string> args = SplitArguments(call.Groups["args"].Value);
            switch (name)
            {
                case "":
                    return operand.Contains("||") || IsText(call.Groups["args"].Value);
                case "CAST":
                    Match type = LastAs.Match(call.Groups["args"].Value);
                    return type.Success && TextType.IsMatch(type.Groups["type"].Value);
                case "CONVERT":
                    return TextType.IsMatch(args[0]);
                case "IFNULL":
                case "COALESCE":
                    return args.Exists(IsText);
                default:
                    return TextFunction.IsMatch(name);
            }
        }

        private static List<string> SplitArguments(string text)
        {
            List<string> args = new List<string>();
            int start = 0;
            int depth = 0;
            for (int i = 0; i < text.Length; i++)
            {
                if (text[i] == '(')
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
            args.Add(text.Substring(start));
            return args;
        }

        // The index of the ')' that closes the level holding start, of a ';' on that level, or the
        // end of the text. [names] and "names" are skipped (literals are masked).
        private static int LevelEnd(string sql, int start)
        {
            int depth = 0;
            for (int i = start; i < sql.Length; i++)
            {
                char c = sql[i];
                if (c == '[' || c == '"')
                {
                    int close = sql.IndexOf(c == '[' ? ']' : '"', i + 1);
                    i = close < 0 ? sql.Length : close;
                }
                else if (c == '(')
                {
                    depth++;
                }
                else if (c == ')' && depth-- == 0)
                {
                    return i;
                }
                else if (c == ';' && depth == 0)
                {
                    return i;
                }
            }
            return sql.Length;
        }

        // The functions of both dialects that the plug-in's SQL calls and SQLite lacks.
        internal static void RegisterFunctions(SqliteConnection connection)
        {
            // SQL Server: GETDATE(), DATEDIFF(DAY, x, y), CONVERT(NVARCHAR(n), x[, style]), STUFF.
            connection.CreateFunction("GETDATE", () => DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff", CultureInfo.InvariantCulture));
            connection.CreateFunction<object, object, object, object>("DATEDIFF", DateDiff);
            connection.CreateFunction<object, object>("NVARCHAR", length => "NVARCHAR(" + length + ")");
            connection.CreateFunction<object>("CONVERT", SqlConvert);
            connection.CreateFunction<object, object, object, object, object>("STUFF", Stuff);
            connection.CreateFunction<object, object>("CAST_DATETIME", value =>
            {
                DateTime date;
                return TryDate(value, out date) ? date.ToString(date.TimeOfDay == TimeSpan.Zero ? "yyyy-MM-dd" : "yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture) : null;
            });
            // HANA: TO_VARCHAR / TO_NVARCHAR(x[, format]), DAYS_BETWEEN(x, y).
            connection.CreateFunction<object>("TO_VARCHAR", ToVarchar);
            connection.CreateFunction<object>("TO_NVARCHAR", ToVarchar);
            connection.CreateFunction<object, object, object>("DAYS_BETWEEN", (from, to) => Days(from, to));
            // Dates are stored as text; SAPDATE, the collation of the schema's DATETIME columns, compares
            // them as dates whatever form the other side has ('2026-12-10', '2026-12-10T00:00:00', '12/10/2026').
            connection.CreateCollation("SAPDATE", CompareDates);
        }

        private static int CompareDates(string left, string right)
        {
            DateTime leftDate;
            DateTime rightDate;
            return TryDate(left, out leftDate) && TryDate(right, out rightDate)
                ? leftDate.CompareTo(rightDate)
                : string.CompareOrdinal(left, right);
        }

        private static object DateDiff(object part, object from, object to)
        {
            string unit = Convert.ToString(part, CultureInfo.InvariantCulture).ToUpperInvariant();
            if (unit != "DAY" && unit != "DD" && unit != "D")
            {
                throw new NotSupportedException("DATEDIFF(" + unit + ", ...) is not in the stand-in; only DAY is.");
            }
            return Days(from, to);
        }

        // Days from one date to the other, counting date boundaries as both dialects do.
        private static object Days(object from, object to)
        {
            DateTime start;
            DateTime end;
            if (!TryDate(from, out start) || !TryDate(to, out end))
            {
                return null;
            }
            return (long)(end.Date - start.Date).TotalDays;
        }

        // CONVERT(NVARCHAR(n), value[, style]): style 126 writes a date as yyyy-MM-ddTHH:mm:ss[.fff];
        // any other value is its text. The text is cut to n characters.
        private static object SqlConvert(object[] args)
        {
            if (args.Length < 2 || args[1] == null || args[1] is DBNull)
            {
                return null;
            }
            DateTime date;
            string text = args.Length > 2 && Convert.ToInt32(args[2], CultureInfo.InvariantCulture) == 126 && TryDate(args[1], out date)
                ? date.ToString(date.Millisecond == 0 ? "yyyy-MM-dd'T'HH:mm:ss" : "yyyy-MM-dd'T'HH:mm:ss.fff", CultureInfo.InvariantCulture)
                : Convert.ToString(args[1], CultureInfo.InvariantCulture);
            Match length = Regex.Match(Convert.ToString(args[0], CultureInfo.InvariantCulture), @"\((\d+)\)");
            int max = length.Success ? int.Parse(length.Groups[1].Value, CultureInfo.InvariantCulture) : text.Length;
            return text.Length > max ? text.Substring(0, max) : text;
        }

        // STUFF(text, start, length, insert): the length characters from start (1-based) replaced.
        private static object Stuff(object value, object start, object length, object insert)
        {
            if (value == null || value is DBNull)
            {
                return null;
            }
            string text = Convert.ToString(value, CultureInfo.InvariantCulture);
            int from = Convert.ToInt32(start, CultureInfo.InvariantCulture) - 1;
            if (from < 0 || from >= text.Length)
            {
                return null;
            }
            int count = Math.Min(Convert.ToInt32(length, CultureInfo.InvariantCulture), text.Length - from);
            return text.Remove(from, count).Insert(from, Convert.ToString(insert, CultureInfo.InvariantCulture));
        }

        // TO_VARCHAR(value[, format]): a date in a HANA date format (YYYY MM DD HH24 MI SS, "text"
        // copied as it is), else the value's text.
        private static object ToVarchar(object[] args)
        {
            if (args.Length == 0 || args[0] == null || args[0] is DBNull)
            {
                return null;
            }
            DateTime date;
            if (args.Length < 2 || !TryDate(args[0], out date))
            {
                return Convert.ToString(args[0], CultureInfo.InvariantCulture);
            }
            string format = Convert.ToString(args[1], CultureInfo.InvariantCulture);
            StringBuilder text = new StringBuilder();
            for (int i = 0; i < format.Length;)
            {
                if (format[i] == '"')
                {
                    int close = format.IndexOf('"', i + 1);
                    close = close < 0 ? format.Length : close;
                    text.Append(format, i + 1, close - i - 1);
                    i = close + 1;
                    continue;
                }
                string part = null;
                foreach (string[] token in HanaDateTokens)
                {
                    if (string.Compare(format, i, token[0], 0, token[0].Length, StringComparison.OrdinalIgnoreCase) == 0)
                    {
                        part = token[0];
                        text.Append(date.ToString(token[1], CultureInfo.InvariantCulture));
                        break;
                    }
                }
                if (part == null)
                {
                    text.Append(format[i]);
                }
                i += part == null ? 1 : part.Length;
            }
            return text.ToString();
        }

        private static readonly string[][] HanaDateTokens =
        {
            new[] { "YYYY", "yyyy" }, new[] { "HH24", "HH" }, new[] { "MM", "MM" }, new[] { "DD", "dd" }, new[] { "MI", "mm" }, new[] { "SS", "ss" },
        };

        // A date from the database's text ('yyyy-MM-dd[ HH:mm:ss]', 'yyyyMMdd') or a literal such as
        // '6/1/2024' (month first, as SQL Server reads it by default), else in the culture the
        // plug-in wrote it with (ToShortDateString).
        private static bool TryDate(object value, out DateTime date)
        {
            date = DateTime.MinValue;
            if (value == null || value is DBNull)
            {
                return false;
            }
            string text = Convert.ToString(value, CultureInfo.InvariantCulture).Trim();
            return DateTime.TryParseExact(text, "yyyyMMdd", CultureInfo.InvariantCulture, DateTimeStyles.None, out date)
                || DateTime.TryParse(text, CultureInfo.InvariantCulture, DateTimeStyles.None, out date)
                || DateTime.TryParse(text, CultureInfo.CurrentCulture, DateTimeStyles.None, out date);
        }
    }

    // A set of fields: the columns of a recordset's current row, or the user fields of a business
    // object. Item takes a 0-based position or a field name; foreach yields Field in position order.
    public class Fields : IEnumerable<Field>
    {
        private readonly List<Field> items;

        internal Fields()
        {
            items = new List<Field>();
        }

        internal Fields(List<Field> items)
        {
            this.items = items;
        }

        public int Count
        {
            get { return items.Count; }
        }

        public Field Item(object index)
        {
            string name = index as string;
            if (name != null)
            {
                foreach (Field field in items)
                {
                    if (string.Equals(field.Name, name, StringComparison.OrdinalIgnoreCase))
                    {
                        return field;
                    }
                }
                throw new ArgumentException("Field '" + name + "' not found.");
            }

            int position = Convert.ToInt32(index, CultureInfo.InvariantCulture);
            if (position < 0 || position >= items.Count)
            {
                throw new ArgumentOutOfRangeException("index", "Field index " + position + " is out of range (" + items.Count + " fields).");
            }
            return items[position];
        }

        // Adds a user field to a business object's set.
        internal Field Add(string name, object value)
        {
            Field field = new Field(name, value);
            items.Add(field);
            return field;
        }

        public IEnumerator<Field> GetEnumerator()
        {
            return items.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return items.GetEnumerator();
        }
    }

    public class Field
    {
        private readonly Recordset recordset;
        private readonly int column;
        private object value;

        // A column of a recordset: Value reads the recordset's current row.
        internal Field(Recordset recordset, int column, string name)
        {
            this.recordset = recordset;
            this.column = column;
            Name = name;
        }

        // A user field of a business object: Value is held here.
        internal Field(string name, object value)
        {
            Name = name;
            this.value = value ?? string.Empty;
        }

        public string Name { get; private set; }

        public object Value
        {
            get
            {
                if (recordset != null)
                {
                    return recordset.GetValue(column);
                }
                return value;
            }
            set
            {
                if (recordset != null)
                {
                    recordset.SetValue(column, value);
                }
                else
                {
                    this.value = value ?? string.Empty;
                }
            }
        }
    }

    public class UserFields
    {
        private readonly Fields fields = new Fields();

        internal UserFields()
        {
        }

        public Fields Fields
        {
            get { return fields; }
        }
    }
}
