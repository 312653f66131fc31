// Stand-in for ADO (ADODB): a recordset read from SQL on a connection or from rowset XML.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using Microsoft.Data.Sqlite;

namespace ADODB
{
    public enum CursorTypeEnum { adOpenUnspecified = -1, adOpenKeyset = 1 }

    public enum LockTypeEnum { adLockUnspecified = -1, adLockOptimistic = 3 }

    public enum StringFormatEnum { adClipString = 2 }

    public class Recordset
    {
        private List<string> _names = new List<string>();
        private List<object[]> _rows = new List<object[]>();
        private int _position;
        private string _table;
        private Connection _connection;

        /// <summary>
        /// CursorType, LockType and Options are ignored. A Stream source is read only as this
        /// stub's rowset XML, not as ADO's persisted formats.
        /// </summary>
        public void Open(object Source, object ActiveConnection = null, CursorTypeEnum CursorType = CursorTypeEnum.adOpenUnspecified, LockTypeEnum LockType = LockTypeEnum.adLockUnspecified, int Options = -1)
        {
            if (Source is Stream stream)
            {
                XElement root = XElement.Parse(stream.Text);
                _names = root.Attribute("fields").Value.Split(';').ToList();
                foreach (XElement row in root.Elements("row"))
                {
                    _rows.Add(_names.Select(n => (object)row.Attribute(n)?.Value ?? DBNull.Value).ToArray());
                }
            }
            else
            {
                Load((string)Source, (Connection)ActiveConnection);
            }
        }

        internal int Load(string sql, Connection connection)
        {
            _connection = connection;
            Match from = Regex.Match(sql, @"FROM\s+\[?(\w+)", RegexOptions.IgnoreCase);
            _table = from.Success ? from.Groups[1].Value : null;
            using (SqliteCommand cmd = new SqliteCommand(sql, connection.Sqlite))
            using (SqliteDataReader reader = cmd.ExecuteReader())
            {
                for (int i = 0; i < reader.FieldCount; i++)
                {
                    _names.Add(reader.GetName(i));
                }
                while (reader.Read())
                {
                    object[] values = new object[reader.FieldCount];
                    reader.GetValues(values);
                    _rows.Add(values);
                }
                return reader.RecordsAffected;
            }
        }

        /// <summary>The current row as rowset XML, the form that GetInfo answers in.</summary>
        internal string ToXml()
        {
            XElement root = new XElement("rowset", new XAttribute("fields", string.Join(";", _names)));
            foreach (object[] values in _rows)
            {
                root.Add(new XElement("row", _names.Select((n, i) => values[i] is DBNull ? null : new XAttribute(n, Convert.ToString(values[i], System.Globalization.CultureInfo.InvariantCulture)))));
            }
            return root.ToString();
        }

        public bool EOF
        {
            get { return _position >= _rows.Count; }
        }

        public Fields Fields
        {
            get { return new Fields(this); }
        }

        internal object Value(object index)
        {
            int i = index is string name ? _names.FindIndex(n => string.Equals(n, name, StringComparison.OrdinalIgnoreCase)) : Convert.ToInt32(index);
            if (i < 0)
            {
                throw new IndexOutOfRangeException("No field " + index);
            }
            return _rows[_position][i];
        }

        public void MoveNext()
        {
            _position++;
        }

        public void Close()
        {
            _rows.Clear();
        }

        /// <summary>
        /// Inserts at once into the table named after FROM in the SQL this recordset was loaded
        /// from. Unlike ADO, the new row is neither added to this recordset nor made current.
        /// </summary>
        public void AddNew(object FieldList, object Values)
        {
            object[] names = (object[])FieldList;
            using (SqliteCommand cmd = new SqliteCommand("INSERT INTO [" + _table + "] ([" + string.Join("], [", names) + "]) VALUES (" + string.Join(", ", names.Select((n, i) => "@p" + i)) + ")", _connection.Sqlite))
            {
                object[] values = (object[])Values;
                for (int i = 0; i < values.Length; i++)
                {
                    cmd.Parameters.AddWithValue("@p" + i, values[i] ?? DBNull.Value);
                }
                cmd.ExecuteNonQuery();
            }
        }

        public string GetString(StringFormatEnum StringFormat, int NumRows, string ColumnDelimeter, string RowDelimeter, string NullExpr)
        {
            StringBuilder sb = new StringBuilder();
            for (; !EOF && NumRows != 0; _position++, NumRows--)
            {
                sb.Append(string.Join(ColumnDelimeter, _rows[_position].Select(v => v is DBNull ? NullExpr : Convert.ToString(v)))).Append(RowDelimeter);
            }
            return sb.ToString();
        }
    }

    /// <summary>The fields of a recordset's current row.</summary>
    public class Fields
    {
        private readonly Recordset _recordset;

        internal Fields(Recordset recordset)
        {
            _recordset = recordset;
        }

        public FieldValue this[object index]
        {
            get { return new FieldValue(_recordset.Value(index)); }
        }
    }

    /// <summary>One field of the current row.</summary>
    public class FieldValue
    {
        internal FieldValue(object value)
        {
            Value = value;
        }

        /// <summary>
        /// Read-only here, while ADO lets a field's Value be assigned.
        /// </summary>
        public object Value { get; private set; }
    }
}
