/*
 * Removes rows of a mapped type from the SQLite database at a given path: one object, a list of
 * objects one at a time, or the whole table. Each method uses the connection that
 * GetAsyncConnection caches per path and awaits the library delete. It then raises Completed
 * through OnCompleted with the command type, the element type and the affected objects. An
 * exception is logged as three lines and becomes false or a negative count rather than
 * propagating.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Quavilor.Foundation.Diagnostics;

namespace Quavilor.Data.SQLite
{
    public partial class SQLiteAsyncManager
    {
        /// <summary>
        /// Delete
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="t"></param>
        /// <param name="databasePath"></param>
        /// <param name="needEvent"></param>
        /// <returns></returns>
        public async static Task<bool> Delete<T>(T t, string databasePath, bool needEvent = true) where T : class
        {
            // A null object returns false before any connection is fetched, and no event is
            // raised.
            if (t == null) return false;

            try
            {
                await GetAsyncConnection(databasePath)
                .DeleteAsync(t);
                // Reached only when the delete did not throw; the one object goes in a one-item
                // list, and the count keeps OnCompleted's default of 1.
                OnCompleted(SQLiteCommandType.Delete, typeof(T), needEvent, new List<object> { t });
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
        /// Delete
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="ts"></param>
        /// <param name="databasePath"></param>
        public async static Task<int> Delete<T>(List<T> ts, string databasePath, bool needEvent = true) where T : class
        {
            // -1 marks a null or empty list, which returns before any event; once the loop starts,
            // the value counts deletes that finished.
            int count = -1;
            if (ts == null) return count;
            if (!ts.Any()) return count;

            try
            {
                var conn = GetAsyncConnection(databasePath);
                count = 0;
                foreach (var t in ts)
                {
                    // Deletes run one after another on the shared connection, and no transaction
                    // is opened here, so a throw partway through leaves the earlier rows deleted.
                    await conn.DeleteAsync(t);
                    count++;
                }
            }
            catch (Exception e)
            {
                LogManager.Instance.Write("Failed");
                LogManager.Instance.Write(e.Message);
                LogManager.Instance.Write(e.StackTrace);
            }

            // Runs whether or not the loop threw, passing the whole input list with the count
            // reached; a throw on the third of five items reports 2.
            OnCompleted(SQLiteCommandType.DeleteList, typeof(T), needEvent, ts.Cast<object>().ToList(), count);
            return count;
        }

        /// <summary>
        /// Delete all
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="databasePath"></param>
        public async static Task<bool> DeleteAll<T>(string databasePath, bool needEvent = true) where T : class
        {
            try
            {
                await GetAsyncConnection(databasePath)
                    .DeleteAllAsync<T>();
                // No object list is passed, so OnCompleted builds the shorter event args without
                // objects or count.
                OnCompleted(SQLiteCommandType.DeleteAll, typeof(T), needEvent);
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
    }
}
