// Stand-in for Census's MqDBTools404 COM library: a data store is one SQLite file of the installation.
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using Microsoft.Data.Sqlite;

namespace MqDBTools404
{
    [ComImport, Guid("AC25F5E2-4227-11D4-9703-00105AA730A1")]
    public interface CMqDataStore
    {
        ADODB.Connection GetConnection([In, Out] ref cenDSConnectionReturnEnum enumConnectionReturn);
    }

    public class CMqDataStoreClass : CMqDataStore
    {
        private static readonly Dictionary<string, CMqDataStoreClass> _opened = new Dictionary<string, CMqDataStoreClass>();
        private readonly ADODB.Connection _connection;

        private CMqDataStoreClass(string file)
        {
            _connection = new ADODB.Connection(file);
        }

        /// <summary>Opens the database of that name in the folder, creating it from its schema (or Project.sql) when missing.</summary>
        public static CMqDataStore Open(string folder, string name)
        {
            string file = Path.GetFullPath(Path.Combine(folder, name + ".db"));
            lock (_opened)
            {
                if (!_opened.TryGetValue(file, out CMqDataStoreClass store) || !File.Exists(file))
                {
                    bool created = !File.Exists(file);
                    Directory.CreateDirectory(folder);
                    store = new CMqDataStoreClass(file);
                    if (created)
                    {
                        Assembly asm = typeof(CMqDataStoreClass).Assembly;
                        using (Stream schema = asm.GetManifestResourceStream(name + ".sql") ?? asm.GetManifestResourceStream("Project.sql"))
                        using (SqliteCommand cmd = new SqliteCommand(new StreamReader(schema).ReadToEnd(), store._connection.Sqlite))
                        {
                            cmd.ExecuteNonQuery();
                        }
                    }
                    _opened[file] = store;
                }
                return store;
            }
        }

        public ADODB.Connection GetConnection(ref cenDSConnectionReturnEnum enumConnectionReturn)
        {
            return _connection;
        }
    }

    public class CMqDataStoreCollection
    {
        private readonly List<CMqDataStore> _items = new List<CMqDataStore>();
        private readonly List<int> _keys = new List<int>();

        public void Add(cenDataStoreType type, CMqDataStore store)
        {
            _keys.Add((int)type);
            _items.Add(store);
        }

        public object ItemsArray()
        {
            return _items.ToArray();
        }

        public object Keys()
        {
            return _keys.ToArray();
        }
    }
}
