/*
 * Reads rows of a mapped type from the database at a given path through the connection that
 * GetAsyncConnection caches per path. Single lookups go by primary key, either plain or through
 * the with-children call from the imported extensions; the other two methods count a table or load
 * all of it. None of these raise the Completed event. Any exception is logged and replaced by a
 * sentinel result: null for objects and lists, -1 for the count.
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
        /// Get by primarykey
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="primaryKey"></param>
        /// <param name="databasePath"></param>
        /// <returns></returns>
        public async static Task<T> Get<T>(object primaryKey, string databasePath) where T : class
        {
            try
            {
                return await GetAsyncConnection(databasePath)
                   .GetAsync<T>(primaryKey);
            }
            catch (Exception e)
            {
                LogManager.Instance.Write("Failed");
                LogManager.Instance.Write(e.Message);
                LogManager.Instance.Write(e.StackTrace);
            }
            // Reached only after a logged exception, so a null from this path signals a failed
            // lookup.
            return null;
        }

        /// <summary>
        /// Get with children by primarykey
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="primaryKey"></param>
        /// <param name="databasePath"></param>
        /// <returns></returns>
        public async static Task<T> GetWithChildren<T>(object primaryKey, string databasePath) where T : class
        {
            try
            {
                var async = GetAsyncConnection(databasePath);
                // Apart from this extension call, the method follows Get exactly, including
                // returning null after a logged exception.
                return await async.GetWithChildrenAsync<T>(primaryKey);
            }
            catch (Exception e)
            {
                LogManager.Instance.Write("Failed");
                LogManager.Instance.Write(e.Message);
                LogManager.Instance.Write(e.StackTrace);
            }
            return null;
        }

        /// <summary>
        /// Get Count
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="databasePath"></param>
        /// <returns></returns>
        public async static Task<int> GetCount<T>(string databasePath) where T : class
        {
            // -1 survives only when counting throws, so callers can tell a failure from an empty
            // table, which yields 0.
            int count = -1;
            try
            {
                count = await GetAsyncConnection(databasePath)
                   .Table<T>()
                   .CountAsync();
            }
            catch (Exception e)
            {
                LogManager.Instance.Write("Failed");
                LogManager.Instance.Write(e.Message);
                LogManager.Instance.Write(e.StackTrace);
            }
            // The result is never thrown; callers must test for -1 before using it as a row count.
            return count;
        }
        
        /// <summary>
        /// Convert to List for all
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="databasePath"></param>
        /// <returns></returns>
        public async static Task<List<T>> ToList<T>(string databasePath) where T : class
        {
            List<T> ts = null;
            try
            {
                var conn = GetAsyncConnection(databasePath);
                // Loads every row with the with-children call rather than a plain table query. On
                // failure ts stays null, so callers must tell null apart from an empty list.
                ts = await conn.GetAllWithChildrenAsync<T>();
            }
            catch (Exception e)
            {
                LogManager.Instance.Write("Failed");
                LogManager.Instance.Write(e.Message);
                LogManager.Instance.Write(e.StackTrace);
            }

            return ts;
        }
    }
}
