// Stand-in for ADO (ADODB): a connection over one SQLite database.
using Microsoft.Data.Sqlite;

namespace ADODB
{
    public class Connection
    {
        internal SqliteConnection Sqlite { get; private set; }

        internal Connection(string file)
        {
            Sqlite = new SqliteConnection("Data Source=" + file);
            Sqlite.Open();
        }

        /// <summary>
        /// Options is ignored, unlike ADO, where it types CommandText.
        /// </summary>
        public Recordset Execute(string CommandText, out object RecordsAffected, int Options)
        {
            Recordset rs = new Recordset();
            RecordsAffected = rs.Load(CommandText, this);
            return rs;
        }
    }
}
