/*
 * Sorts SQLiteCommandType values into insert, update-or-replace, update and delete families. The
 * public predicates OR together private ones, each of which matches one to three enum values.
 * Every method is a pure comparison with no shared state, so calls can run in any order. Families
 * overlap: InsertOrReplace and InsertOrReplaceWithChildren pass both ForInsert and
 * ForUpdateOrReplace. A value named in no predicate, such as InsertOrUpdate for the update checks,
 * returns false there.
 */
namespace Quavilor.Data.SQLite
{
    public static class SQLiteCommandTypeExtension
    {
        /// <summary>
        /// The union of single, multiple and with-children inserts. For example, InsertOrIgnoreAll
        /// fails ForSingleInsert, passes ForInsertOrAll inside ForMultipleInsert, and so returns
        /// true.
        /// </summary>
        public static bool ForInsert(this SQLiteCommandType commandType)
        {
            return ForSingleInsert(commandType) || ForMultipleInsert(commandType) || ForInsertWithChildren(commandType);
        }

        static bool ForSingleInsert(this SQLiteCommandType commandType)
        {
            return ForInsertOnly(commandType) || ForInsertOr(commandType);
        }

        static bool ForMultipleInsert(this SQLiteCommandType commandType)
        {
            return ForInsertAllOnly(commandType) || ForInsertOrAll(commandType);
        }

        static bool ForInsertOnly(this SQLiteCommandType commandType)
        {
            return commandType == SQLiteCommandType.Insert;
        }

        /// <summary>
        /// InsertOrUpdate counts as a single insert here, but ForUpdate and ForInsertOrReplace do
        /// not list it, so ForUpdateOrReplace returns false for it.
        /// </summary>
        static bool ForInsertOr(this SQLiteCommandType commandType)
        {
            return commandType == SQLiteCommandType.InsertOrUpdate || commandType == SQLiteCommandType.InsertOrReplace
            || commandType == SQLiteCommandType.InsertOrIgnore;
        }

        static bool ForInsertAllOnly(this SQLiteCommandType commandType)
        {
            return commandType == SQLiteCommandType.InsertAll;
        }

        static bool ForInsertOrAll(this SQLiteCommandType commandType)
        {
            return commandType == SQLiteCommandType.InsertOrReplaceAll || commandType == SQLiteCommandType.InsertOrIgnoreAll;
        }

        /// <summary>
        /// InsertOrReplaceWithChildren also appears in ForInsertOrReplace, which puts it in both
        /// the insert and update-or-replace families.
        /// </summary>
        static bool ForInsertWithChildren(this SQLiteCommandType commandType)
        {
            return commandType == SQLiteCommandType.InsertWithChildren || commandType == SQLiteCommandType.InsertOrReplaceWithChildren ||
                commandType == SQLiteCommandType.InsertAllWithChildren;
        }



        /// <summary>
        /// Trace for InsertOrReplace: ForUpdate is false and ForInsertOrReplace is true, so the
        /// result is true. For InsertOrReplaceAll both parts are false.
        /// </summary>
        public static bool ForUpdateOrReplace(this SQLiteCommandType commandType)
        {
            return ForUpdate(commandType) || ForInsertOrReplace(commandType);
        }

        public static bool ForUpdate(this SQLiteCommandType commandType)
        {
            return ForUpdateOnly(commandType) || ForUpdateAllOnly(commandType) || ForUpdateWithChildren(commandType);
        }

        static bool ForUpdateOnly(this SQLiteCommandType commandType)
        {
            return commandType == SQLiteCommandType.Update;
        }

        static bool ForUpdateAllOnly(this SQLiteCommandType commandType)
        {
            return commandType == SQLiteCommandType.UpdateAll;
        }

        static bool ForUpdateWithChildren(this SQLiteCommandType commandType)
        {
            return commandType == SQLiteCommandType.UpdateWithChildren || commandType == SQLiteCommandType.UpdateAllWithChildren;
        }

        /// <summary>
        /// The "All" replace variants are left out, so only the single-object and with-children
        /// replaces count as replacing here.
        /// </summary>
        static bool ForInsertOrReplace(this SQLiteCommandType commandType)
        {
            return commandType == SQLiteCommandType.InsertOrReplace || commandType == SQLiteCommandType.InsertOrReplaceWithChildren;
        }



        /// <summary>
        /// Delete, DeleteAll, DeleteWithChildren and DeleteAllWithChildren return true. Every other
        /// value returns false.
        /// </summary>
        public static bool ForDelete(this SQLiteCommandType commandType)
        {
            return ForDeleteOnly(commandType) || ForDeleteAllOnly(commandType) || ForDeleteWithChildren(commandType);
        }

        static bool ForDeleteOnly(this SQLiteCommandType commandType)
        {
            return commandType == SQLiteCommandType.Delete;
        }

        static bool ForDeleteAllOnly(this SQLiteCommandType commandType)
        {
            return commandType == SQLiteCommandType.DeleteAll;
        }

        static bool ForDeleteWithChildren(this SQLiteCommandType commandType)
        {
            return commandType == SQLiteCommandType.DeleteWithChildren || commandType == SQLiteCommandType.DeleteAllWithChildren;
        }
    }
}
