/*
 * Opens one shared SQLite connection to Strokes.db in a StrokeService folder under the common
 * application data directory, and hands that connection to every data access object it builds.
 * Callers reach the factory through Instance, which creates it on first use, and then call the
 * Create methods. All returned objects share the same connection.
 */
using SQLite;
using StrokeServiceLib.DataAccessLayer.SQLite;
using System;
using System.IO;

namespace StrokeServiceLib.DataAccessLayer
{
    public class DALFactory
    {
        private static DALFactory instance = null;
        private SQLiteConnection _connection;

        private DALFactory()
        {
            // The folder is created before the connection opens, so that Strokes.db can be created
            // inside it on first run.
            string sDbPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "galrotix", "StrokeService");
            if (!Directory.Exists(sDbPath))
            {
                Directory.CreateDirectory(sDbPath);
            }
            _connection = new SQLiteConnection(Path.Combine(sDbPath, "Strokes.db"), false);
        }

        public static DALFactory Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = new DALFactory();
                }
                return instance;
            }
        }

        /// <summary>
        /// Each call builds a new data access object on the shared connection, and its constructor
        /// creates the table if it does not exist yet.
        /// </summary>
        public IPenEventDao CreatePenEventDao()
        {
            return new SQLitePenEventDao(_connection);
        }

        public ISubscriberDao CreateSubscriberDao()
        {
            return new SQLiteSubscriberDao(_connection);
        }

        public IPenInfoDao CreatePenInfoDao()
        {
            return new SQLitePenInfoDao(_connection);
        }
    }
}
