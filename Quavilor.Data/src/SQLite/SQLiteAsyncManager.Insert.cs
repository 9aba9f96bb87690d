/*
 * Writes objects of a mapped type into the database at a given path as plain inserts,
 * insert-or-replace or insert-or-ignore, singly or in batches. Variants route through the
 * with-children extension calls. Every method takes the per-path connection from
 * GetAsyncConnection and awaits one library call. Only after that call returns does it raise
 * Completed through OnCompleted with a command type, the element type and the objects written. A
 * thrown exception is logged as three lines and becomes false, and no event is raised in that
 * case.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Quavilor.Data.SQLite.Extensions;
using Quavilor.Foundation.Diagnostics;

namespace Quavilor.Data.SQLite
{
    public partial class SQLiteAsyncManager
    {
        /// <summary>
        /// Insert
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="t"></param>
        /// <param name="databasePath"></param>
        /// <param name="needEvent"></param>
        /// <returns></returns>
        public async static Task<bool> Insert<T>(T t, string databasePath, bool needEvent = true) where T : class
        {
            // A null object returns false at once: no connection is fetched and no event fires.
            // The other single-object methods below begin with the same test.
            if (t == null) return false;

            try
            {
                await GetAsyncConnection(databasePath)
                .InsertAsync(t);
                // The event follows the awaited insert, so listeners only hear of rows the call
                // completed. The object is wrapped in a one-item list, and the count stays at
                // OnCompleted's default of 1.
                OnCompleted(SQLiteCommandType.Insert, typeof(T), needEvent, new List<object> { t });
            }
            catch (Exception e)
            {
                LogManager.Instance.Write("Failed");
                LogManager.Instance.Write(e.Message);
                LogManager.Instance.Write(e.StackTrace);
                return false;
            }
            // True means the library call returned without throwing and the event has already been
            // raised.
            return true;
        }

        /// <summary>
        /// Insert with children
        /// ex) use ForeignKey
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="t"></param>
        /// <param name="databasePath"></param>
        /// <returns></returns>
        public async static Task<bool> InsertWithChildren<T>(T t, string databasePath, bool needEvent = true) where T : class
        {
            if (t == null) return false;

            try
            {
                var conn = GetAsyncConnection(databasePath);
                // Apart from this extension call and its command type, the method follows Insert
                // step for step.
                await conn.InsertWithChildrenAsync(t);
                OnCompleted(SQLiteCommandType.InsertWithChildren, typeof(T), needEvent, new List<object> { t });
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
        /// Insert or replace the data 
        /// If this method is success, the row is inserted or replaced in the table.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="t"></param>
        /// <param name="databasePath"></param>
        /// <param name="needEvent"></param>
        /// <returns></returns>
        public async static Task<bool> InsertOrReplace<T>(T t, string databasePath, bool needEvent = true) where T : class
        {
            if (t == null) return false;

            try
            {
                // With SQLite's INSERT OR REPLACE rule, a row that conflicts on a unique key is
                // removed and the new one inserted. The call therefore succeeds for both new and
                // existing keys.
                await GetAsyncConnection(databasePath)
                .InsertOrReplaceAsync(t);
                OnCompleted(SQLiteCommandType.InsertOrReplace, typeof(T), needEvent, new List<object> { t });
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
        /// Insert or replace the data with foreign keys
        /// If this method is success, the row is inserted or replaced in the table.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="t"></param>
        /// <param name="databasePath"></param>
        /// <param name="needEvent"></param>
        /// <returns></returns>
        public async static Task<bool> InsertOrReplaceWithChildren<T>(T t, string databasePath, bool needEvent = true) where T : new()
        {
            // Unlike its siblings, T is constrained by new() rather than class; the null test and
            // the rest of the flow are the same.
            if (t == null) return false;

            try
            {
                var conn = GetAsyncConnection(databasePath);
                await conn.InsertOrReplaceWithChildrenAsync(t);
                OnCompleted(SQLiteCommandType.InsertOrReplaceWithChildren, typeof(T), needEvent, new List<object> { t });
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
        /// Insert all data
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="ts"></param>
        /// <param name="databasePath"></param>
        /// <param name="needEvent"></param>
        /// <returns></returns>
        public async static Task<bool> InsertAll<T>(IEnumerable<T> ts, string databasePath, bool needEvent = true) where T : class
        {
            try
            {
                // The whole collection goes to the library in one call, and its returned value
                // becomes the completed count given to listeners.
                var count = await GetAsyncConnection(databasePath)
                    .InsertAllAsync(ts);

                // The input is materialized into an object list for the event. A null ts throws at
                // the latest in Cast, so it is logged and yields false like any other failure.
                OnCompleted(SQLiteCommandType.InsertAll, typeof(T), needEvent, ts.Cast<object>().ToList(), count);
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
        /// Insert all with children
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="ts"></param>
        /// <param name="databasePath"></param>
        /// <param name="needEvent"></param>
        /// <returns></returns>
        public async static Task<bool> InsertAllWithChildren<T>(IEnumerable<T> ts, string databasePath, bool needEvent = true) where T : class
        {
            try
            {
                await GetAsyncConnection(databasePath)
                    .InsertAllWithChildrenAsync(ts);
                // The count passed here is ts.Count(), the number of input items, not a value
                // returned by the library call.
                OnCompleted(SQLiteCommandType.InsertAllWithChildren, typeof(T), needEvent, ts.Cast<object>().ToList(), ts.Count());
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
        /// Insert or Replace All 
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="ts"></param>
        /// <param name="databasePath"></param>
        /// <param name="needEvent"></param>
        /// <returns></returns>
        public async static Task<bool> InsertOrReplaceAll<T>(IEnumerable<T> ts, string databasePath, bool needEvent = true) where T : class
        {
            try
            {
                // Same shape as InsertAll but with the replace conflict rule; listeners receive
                // the count the library returns.
                int count = await GetAsyncConnection(databasePath)
                    .InsertOrReplaceAllAsync(ts);

                OnCompleted(SQLiteCommandType.InsertOrReplace, typeof(T), needEvent, ts.Cast<object>().ToList(), count);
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
        /// Insert or ignore all
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="ts"></param>
        /// <param name="databasePath"></param>
        /// <param name="needEvent"></param>
        /// <returns></returns>
        public async static Task<bool> InsertOrIgnoreAll<T>(IEnumerable<T> ts, string databasePath, bool needEvent = true) where T : class
        {
            try
            {
                // Under SQLite's INSERT OR IGNORE rule, a conflicting row is skipped rather than
                // failing the batch. The method therefore still returns true when some items
                // already exist.
                int count = await GetAsyncConnection(databasePath)
                    .InsertOrIgnoreAllAsync(ts);

                OnCompleted(SQLiteCommandType.InsertOrIgnoreAll, typeof(T), needEvent, ts.Cast<object>().ToList(), count);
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
