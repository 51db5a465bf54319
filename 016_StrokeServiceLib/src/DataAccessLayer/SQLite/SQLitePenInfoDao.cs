/*
 * Keeps pen details in the PenInfo table on the shared connection. Saving replaces the pen's whole
 * row, and lookups go by serial.
 */
using SQLite;
using StrokeServiceLib.DataAccessLayer.Domain;
using System.Linq;

namespace StrokeServiceLib.DataAccessLayer.SQLite
{
    public class SQLitePenInfoDao : IPenInfoDao
    {
        private SQLiteConnection _connection;

        public SQLitePenInfoDao(SQLiteConnection connection)
        {
            _connection = connection;
            _connection.CreateTable<PenInfo>();
        }

        public void InsertOrUpdatePenInfo(PenInfo penInfo)
        {
            _connection.InsertOrReplace(penInfo);
        }

        public PenInfo GetPenInfo(string penSerial)
        {
            PenInfo pen = null;

            var pens = _connection.Table<PenInfo>().Where(s => s.Serial.Equals(penSerial));
            // Returns null unless exactly one row matches. Since Serial is the primary key, null
            // means the pen is unknown.
            if (pens.Count() == 1)
            {
                pen = pens.First();
            }
            return pen;
        }
    }
}
