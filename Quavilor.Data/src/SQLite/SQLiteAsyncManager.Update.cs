/*
 * Rewrites existing rows of a mapped type in the database at a given path, for one object or a
 * collection, with variants that use the with-children extension calls. Each method takes the
 * per-path connection from GetAsyncConnection, awaits the update and then raises Completed through
 * OnCompleted. An exception is logged and turned into false with no event. The collection form
 * with children has no batch call here, so it loops and updates one object at a time.
 */
using Quavilor.Data.SQLite.Extensions;
using Quavilor.Foundation.Diagnostics;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Quavilor.Data.SQLite
{
    public partial class SQLiteAsyncManager
    {
        /// <summary>
        /// Update
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="t"></param>
        /// <param name="databasePath"></param>
        /// <param name="needEvent"></param>
        /// <returns></returns>
        public async static Task<bool> Update<T>(T t, string databasePath, bool needEvent = true) where T : class
        {
            // Null returns false before the connection is fetched; the other single-object update
            // does the same.
            if (t == null) return false;

            try
            {
                await GetAsyncConnection(databasePath)
                .UpdateAsync(t);
                // Fires only after the update returns, with the object in a one-item list and the
                // default count of 1.
                OnCompleted(SQLiteCommandType.Update, typeof(T), needEvent, new List<object> { t });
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
        /// Update with children
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="t"></param>
        /// <param name="databasePath"></param>
        /// <param name="needEvent"></param>
        /// <returns></returns>
        public async static Task<bool> UpdateWithChildren<T>(T t, string databasePath, bool needEvent = true) where T : class
        {
            if (t == null) return false;

            try
            {
                var conn = GetAsyncConnection(databasePath);
                // Only this extension call and the command type differ from Update.
                await conn.UpdateWithChildrenAsync(t);
                OnCompleted(SQLiteCommandType.UpdateWithChildren, typeof(T), needEvent, new List<object> { t });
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
        /// Update all
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="ts"></param>
        /// <param name="databasePath"></param>
        /// <param name="needEvent"></param>
        /// <returns></returns>
        public async static Task<bool> UpdateAll<T>(IEnumerable<T> ts, string databasePath, bool needEvent = true) where T : class
        {
            try
            {
                // The collection is updated in one library call, whose returned value is forwarded
                // as the completed count.
                var count = await GetAsyncConnection(databasePath)
                    .UpdateAllAsync(ts);

                OnCompleted(SQLiteCommandType.UpdateAll, typeof(T), needEvent, ts.Cast<object>().ToList(), count);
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
        /// Update all with children
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="ts"></param>
        /// <param name="databasePath"></param>
        /// <param name="needEvent"></param>
        /// <returns></returns>
        public async static Task<bool> UpdateAllWithChildren<T>(IEnumerable<T> ts, string databasePath, bool needEvent = true) where T : class
        {
            try
            {
                var conn = GetAsyncConnection(databasePath);

                // Each object is updated in turn on the shared connection. A throw on one item
                // stops the loop, keeps the updates already done and returns false without an
                // event.
                foreach (var t in ts)
                {
                    await conn.UpdateWithChildrenAsync(t);
                }
                // Reports ts.Count(), the number of input items, because the loop gathers no
                // per-item result.
                OnCompleted(SQLiteCommandType.UpdateAllWithChildren, typeof(T), needEvent, ts.Cast<object>().ToList(), ts.Count());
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
