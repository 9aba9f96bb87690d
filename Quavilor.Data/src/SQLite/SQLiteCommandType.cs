namespace Quavilor.Data.SQLite
{
    /// <summary>
    /// Kind of database write reported by SQLiteAsyncManager.Completed. The values are sent to the
    /// app as int, so the order is kept.
    /// </summary>
    public enum SQLiteCommandType
    {
        Insert,
        InsertOrUpdate,
        InsertOrReplace,
        InsertOrIgnore,
        InsertAll,
        InsertOrReplaceAll,
        InsertOrIgnoreAll,
        InsertWithChildren,
        InsertOrReplaceWithChildren,
        InsertAllWithChildren,
        Update,
        UpdateAll,
        UpdateWithChildren,
        UpdateAllWithChildren,
        Delete,
        DeleteList,
        DeleteAll,
        DeleteWithChildren,
        DeleteAllWithChildren
    }
}
