// Stand-in for the SQLite.Net library: the asynchronous connection. Each call runs on the thread
// pool while it holds the connection's lock.
using System;
using System.Collections;
using System.Threading.Tasks;

namespace SQLite.Net.Async
{
    public class SQLiteAsyncConnection
    {
        private readonly Func<SQLiteConnectionWithLock> sqliteConnectionFunc;

        public SQLiteAsyncConnection(Func<SQLiteConnectionWithLock> sqliteConnectionFunc)
        {
            this.sqliteConnectionFunc = sqliteConnectionFunc;
        }

        public SQLiteConnectionWithLock GetConnection()
        {
            return sqliteConnectionFunc();
        }

        public Task<int> CreateTableAsync<T>() where T : class
        {
            return Run(conn => conn.CreateTable(typeof(T)));
        }

        public Task<T> GetAsync<T>(object pk) where T : class
        {
            return Run(conn => conn.Get<T>(pk));
        }

        public AsyncTableQuery<T> Table<T>() where T : class
        {
            return new AsyncTableQuery<T>(this);
        }

        public Task<int> InsertAsync(object item)
        {
            return Run(conn => conn.Insert(item));
        }

        public Task<int> InsertOrReplaceAsync(object item)
        {
            return Run(conn => conn.InsertOrReplace(item));
        }

        public Task<int> InsertAllAsync(IEnumerable items)
        {
            return Run(conn => conn.InsertAll(items, ""));
        }

        public Task<int> InsertOrReplaceAllAsync(IEnumerable items)
        {
            return Run(conn => conn.InsertAll(items, "or replace"));
        }

        public Task<int> InsertOrIgnoreAllAsync(IEnumerable items)
        {
            return Run(conn => conn.InsertAll(items, "or ignore"));
        }

        public Task<int> UpdateAsync(object item)
        {
            return Run(conn => conn.Update(item));
        }

        public Task<int> UpdateAllAsync(IEnumerable items)
        {
            return Run(conn => conn.UpdateAll(items));
        }

        public Task<int> DeleteAsync(object item)
        {
            return Run(conn => conn.Delete(item));
        }

        public Task<int> DeleteAllAsync<T>()
        {
            return Run(conn => conn.DeleteAll(conn.GetMapping(typeof(T))));
        }

        internal Task<TResult> Run<TResult>(Func<SQLiteConnectionWithLock, TResult> action)
        {
            return Task.Run(() =>
            {
                var conn = GetConnection();
                using (conn.Lock())
                {
                    return action(conn);
                }
            });
        }
    }

    /// <summary>
    /// Only counting is offered on this query, while SQLite.Net's table query also filters, orders
    /// and lists rows.
    /// </summary>
    public class AsyncTableQuery<T> where T : class
    {
        private readonly SQLiteAsyncConnection connection;

        internal AsyncTableQuery(SQLiteAsyncConnection connection)
        {
            this.connection = connection;
        }

        public Task<int> CountAsync()
        {
            return connection.Run(conn => conn.Count(conn.GetMapping(typeof(T))));
        }
    }
}
