// Stand-in for SAP Business One's DI API (SAPbobsCOM): Recordset, Fields, Field and UserFields.
// Recordset runs its SQL for real on the company's SQLite database (the Company's one connection):
// DoQuery loads every row of a SELECT into memory and also runs UPDATE, INSERT and DELETE.
// Fields/Field serve both a recordset's current row and a business object's user fields.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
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

        // The single place where the SQL text is prepared for SQLite. For now it is run unchanged.
        private string Translate(string sql)
        {
            return sql;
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
