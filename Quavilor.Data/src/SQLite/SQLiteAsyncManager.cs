using SQLite.Net;
using SQLite.Net.Async;
using SQLite.Net.Platform.Generic;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Quavilor.Data.SQLite.Extensions;
using Quavilor.Foundation.Diagnostics;

namespace Quavilor.Data.SQLite
{
    public partial class SQLiteAsyncManager
    {
        private static readonly Dictionary<string, SQLiteAsyncConnection> sqliteAsyncConnections = new Dictionary<string, SQLiteAsyncConnection>();

        /// <summary>
        /// Event for completed
        /// </summary>
        public static event EventHandler<SQLiteCompletedEventArgs> Completed;

        /// <summary>
        /// Get Asynchronous connection
        /// </summary>
        /// <param name="databasePath"></param>
        /// <returns></returns>
        private static SQLiteAsyncConnection GetAsyncConnection(string databasePath)
        {
            // A connection is created once per databasePath and reused for every later call
            // with the same databasePath.
            if (!sqliteAsyncConnections.TryGetValue(databasePath, out SQLiteAsyncConnection sqliteAsyncConnection))
            {
                var connectionWithLock = new SQLiteConnectionWithLock(
                   new SQLitePlatformGeneric(),
                   new SQLiteConnectionString(databasePath, true));

                // The factory always hands back the same locked connection, so all async
                // operations on this database share one underlying SQLite connection.
                sqliteAsyncConnection = new SQLiteAsyncConnection(() => connectionWithLock);
                sqliteAsyncConnections[databasePath] = sqliteAsyncConnection;
            }

            return sqliteAsyncConnection;
        }

        /// <summary>
        /// Create Table
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="databasePath"></param>
        /// <returns></returns>
        public async static Task<bool> CreateTable<T>(string databasePath) where T : class
        {
            // Returns false instead of throwing when table creation fails; the error is only
            // written to the log.
            try
            {
                await GetAsyncConnection(databasePath)
                   .CreateTableAsync<T>();
            }
            catch (Exception e)
            {
                LogManager.Instance.Write("Failed");
                LogManager.Instance.Write(e.Message);
                LogManager.Instance.Write(e.StackTrace);
                return false;
            }
            return true;
        }
        
        /// <summary>
        /// On Completed
        /// </summary>
        /// <param name="type"></param>
        /// <param name="dataType"></param>
        /// <param name="needEvent"></param>
        /// <param name="completedObjects"></param>
        /// <param name="completedCount"></param>
        private static void OnCompleted(SQLiteCommandType type, Type dataType, bool needEvent, List<Object> completedObjects = null, int completedCount = 1)
        {
            if (completedObjects == null)
            {
                // The null-conditional invoke skips raising when no handler is subscribed.
                Completed?.Invoke(null, new SQLiteCompletedEventArgs(type, dataType, needEvent));
            }
            else
            {
                Completed?.Invoke(null, new SQLiteCompletedEventArgs(type, dataType, needEvent, completedObjects, completedCount));
            }
        }
    }
}
