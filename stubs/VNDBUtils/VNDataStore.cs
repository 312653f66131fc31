// Stand-in for Census's VNDBUtils library: .NET access to a data store.
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Microsoft.Data.Sqlite;
using MqDBTools404;

namespace VNDBUtils
{
    public class VNDataStore
    {
        public enum DataStoreType
        {
            Dts,
            Work,
            MainDB,
            Action,
            CMGroups,
            LaborDB,
            users
        }

        public VNDataStore(CMqDataStore dataStore)
        {
            MQDataStore = dataStore;
        }

        public CMqDataStore MQDataStore { get; private set; }

        /// <summary>The session that handed the store out, where one did.</summary>
        internal MqCenCore.MqCensusSessionCore Session { get; set; }

        public int ProviderType
        {
            get { return 0; }
        }

        private SqliteCommand Command(string sql)
        {
            cenDSConnectionReturnEnum mode = cenDSConnectionReturnEnum.cenDSEnsureOpenConnection;
            return new SqliteCommand(sql, MQDataStore.GetConnection(ref mode).Sqlite);
        }

        public DataSet ExecuteQuery(string sql)
        {
            DataTable table = new DataTable();
            using (SqliteCommand cmd = Command(sql))
            using (SqliteDataReader reader = cmd.ExecuteReader())
            {
                for (int i = 0; i < reader.FieldCount; i++)
                {
                    table.Columns.Add(reader.GetName(i), typeof(object));
                }
                object[] values = new object[reader.FieldCount];
                while (reader.Read())
                {
                    reader.GetValues(values);
                    table.Rows.Add(values);
                }
            }
            DataSet ds = new DataSet();
            ds.Tables.Add(table);
            return ds;
        }

        public DataSet ExecuteQuery(SQLStatementBuilder sql)
        {
            return ExecuteQuery(sql.ToString());
        }

        public int[] Execute_GetIDs(string sql)
        {
            return ExecuteQuery(sql).Tables[0].Rows.Cast<DataRow>().Select(r => Convert.ToInt32(r[0])).ToArray();
        }

        public object ExecuteScalar(string sql)
        {
            using (SqliteCommand cmd = Command(sql))
            {
                return cmd.ExecuteScalar();
            }
        }

        /// <summary>Writes the values to the record of that ID, or to a new one when the ID is 0; returns the record's ID.</summary>
        internal int Write(string table, int id, IDictionary<string, object> values)
        {
            string[] names = values.Keys.ToArray();
            string sql = id > 0
                ? "UPDATE [" + table + "] SET " + string.Join(", ", names.Select((n, i) => "[" + n + "]=@p" + i)) + " WHERE [nID]=" + id
                : "INSERT INTO [" + table + "] (" + string.Join(", ", names.Select(n => "[" + n + "]")) + ") VALUES (" + string.Join(", ", names.Select((n, i) => "@p" + i)) + "); SELECT last_insert_rowid()";
            using (SqliteCommand cmd = Command(sql))
            {
                for (int i = 0; i < names.Length; i++)
                {
                    cmd.Parameters.AddWithValue("@p" + i, values[names[i]] ?? DBNull.Value);
                }
                object newID = cmd.ExecuteScalar();
                return id > 0 ? id : Convert.ToInt32(newID);
            }
        }
    }

    public static class VNDataRow
    {
        public static int GetL(this DataRow row, string name)
        {
            return MqUtilsNET.MqCenUtils.IfNullL(row[name]);
        }

        public static decimal GetC(this DataRow row, string name)
        {
            return row[name] is DBNull ? 0 : Convert.ToDecimal(row[name]);
        }

        public static DateTime GetD(this DataRow row, string name)
        {
            return row[name] is DBNull ? DateTime.MinValue : DateTime.Parse(Convert.ToString(row[name]));
        }
    }

    public class Field
    {
        public Field(int id)
        {
            ID = id;
        }

        public int ID { get; private set; }
    }

    public class DtsFieldDef : Field
    {
        public DtsFieldDef(int id, string name) : base(id)
        {
            Name = name;
        }

        public string Name { get; private set; }
    }

    /// <summary>A field that the code names, by its ID and column.</summary>
    public class DeclaredDtsField : DtsFieldDef
    {
        public DeclaredDtsField(int id, string name) : base(id, name)
        {
        }
    }
}
