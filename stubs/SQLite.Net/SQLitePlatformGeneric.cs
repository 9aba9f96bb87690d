// Stand-in for the SQLite.Net library: the platform object. Microsoft.Data.Sqlite finds the native
// sqlite3 library itself, so the platform carries nothing.
using SQLite.Net.Interop;

namespace SQLite.Net.Interop
{
    public interface ISQLitePlatform
    {
    }
}

namespace SQLite.Net.Platform.Generic
{
    public class SQLitePlatformGeneric : ISQLitePlatform
    {
    }
}
