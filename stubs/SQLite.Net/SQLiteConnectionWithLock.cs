// Stand-in for the SQLite.Net library: a connection whose users take turns through Lock().
using System;
using System.Threading;
using SQLite.Net.Interop;

namespace SQLite.Net
{
    public class SQLiteConnectionWithLock : SQLiteConnection
    {
        private readonly object lockPoint = new object();

        public SQLiteConnectionWithLock(ISQLitePlatform sqlitePlatform, SQLiteConnectionString connectionString)
            : base(sqlitePlatform, connectionString)
        {
        }

        public IDisposable Lock()
        {
            return new LockWrapper(lockPoint);
        }

        private class LockWrapper : IDisposable
        {
            private readonly object lockPoint;

            public LockWrapper(object lockPoint)
            {
                this.lockPoint = lockPoint;
                Monitor.Enter(lockPoint);
            }

            public void Dispose()
            {
                Monitor.Exit(lockPoint);
            }
        }
    }
}
