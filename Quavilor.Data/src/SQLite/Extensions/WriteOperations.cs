/*
 * Writes rows and their related rows through the same Run helper as ReadOperations, so each call
 * runs on a thread-pool task under the connection lock. Inside the transaction, RefreshForeignKeys
 * copies parent keys into the row, and the row is written. Children then stamps the row's key into
 * each child before the children are written. The [ManyToOne] objects themselves are never
 * written, only their keys.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Quavilor.Data.SQLite.Extensions.Attributes;
using SQLite.Net;
using SQLite.Net.Async;

namespace Quavilor.Data.SQLite.Extensions
{
    /// <summary>
    /// Writes rows with their relationships, each call in one transaction. A [ManyToOne] object
    /// gives its primary key to the row's foreign key, and the children of a [OneToMany] list get
    /// the row's primary key in theirs. Inserts then insert the children of lists marked
    /// CascadeInsert; an update writes every child, inserting those that have no row yet.
    /// </summary>
    public static class WriteOperations
    {
        public static Task InsertWithChildrenAsync(this SQLiteAsyncConnection conn, object element)
        {
            return ReadOperations.Run(conn, connection =>
            {
                // RunInTransaction commits when the lambda returns and rolls back when it throws,
                // so a failing child leaves none of the call's rows written; the 0 only satisfies
                // Run's result type.
                connection.RunInTransaction(() => InsertWithChildren(connection, element, false));
                return 0;
            });
        }

        public static Task InsertOrReplaceWithChildrenAsync(this SQLiteAsyncConnection conn, object element)
        {
            return ReadOperations.Run(conn, connection =>
            {
                connection.RunInTransaction(() => InsertWithChildren(connection, element, true));
                return 0;
            });
        }

        /// <summary>
        /// All elements share one transaction, so one failure undoes every earlier element too.
        /// </summary>
        public static Task InsertAllWithChildrenAsync(this SQLiteAsyncConnection conn, IEnumerable elements)
        {
            return ReadOperations.Run(conn, connection =>
            {
                connection.RunInTransaction(() =>
                {
                    foreach (var element in elements)
                    {
                        InsertWithChildren(connection, element, false);
                    }
                });
                return 0;
            });
        }

        public static Task UpdateWithChildrenAsync(this SQLiteAsyncConnection conn, object element)
        {
            return ReadOperations.Run(conn, connection =>
            {
                connection.RunInTransaction(() =>
                {
                    RefreshForeignKeys(connection, element);
                    connection.Update(element);
                    // Children gets false here, so every [OneToMany] list is written whatever its
                    // cascade flags.
                    foreach (var child in Children(connection, element, false))
                    {
                        // Update returns the number of rows changed; 0 means no row has the
                        // child's primary key, as for a child newly added to the list, so it is
                        // inserted.
                        if (connection.Update(child) == 0)
                        {
                            connection.Insert(child);
                        }
                    }
                });
                return 0;
            });
        }

        private static void InsertWithChildren(SQLiteConnection connection, object element, bool replace)
        {
            // Keys are copied before the insert so the row is written with its parent's current
            // key.
            RefreshForeignKeys(connection, element);
            Insert(connection, element, replace);
            // Children runs after the insert so the children read the element's primary key as it
            // stands once its row is written.
            foreach (var child in Children(connection, element, true))
            {
                // Children take the same replace choice as their parent, but their own lists and
                // parents are not followed.
                Insert(connection, child, replace);
            }
        }

        private static void Insert(SQLiteConnection connection, object element, bool replace)
        {
            if (replace)
            {
                connection.InsertOrReplace(element);
            }
            else
            {
                connection.Insert(element);
            }
        }

        private static void RefreshForeignKeys(SQLiteConnection connection, object element)
        {
            var type = element.GetType();
            foreach (var property in type.GetProperties().Where(p => p.GetCustomAttribute<ManyToOneAttribute>() != null))
            {
                var parent = property.GetValue(element);
                // A null parent leaves the row's foreign key as it was.
                if (parent != null)
                {
                    ReadOperations.ForeignKey(connection, type, property.PropertyType).SetValue(element, ReadOperations.PrimaryKey(connection, parent));
                }
            }
        }

        /// <summary>
        /// The children in the element's [OneToMany] lists (only those marked CascadeInsert when
        /// cascadeInsertOnly), with the element's primary key set in their foreign key.
        /// </summary>
        private static List<object> Children(SQLiteConnection connection, object element, bool cascadeInsertOnly)
        {
            var type = element.GetType();
            var result = new List<object>();
            foreach (var property in type.GetProperties())
            {
                var oneToMany = property.GetCustomAttribute<OneToManyAttribute>();
                var children = property.GetValue(element) as IEnumerable;
                // Lists that are null or not IEnumerable are skipped, along with unmarked
                // properties.
                if (oneToMany == null || children == null
                    || (cascadeInsertOnly && !oneToMany.CascadeOperations.HasFlag(CascadeOperation.CascadeInsert)))
                {
                    continue;
                }

                // The child type must carry [ForeignKey(typeof(parent type))], or ForeignKey
                // throws.
                var foreignKey = ReadOperations.ForeignKey(connection, property.PropertyType.GetGenericArguments()[0], type);
                foreach (var child in children)
                {
                    // Each child's foreign key is overwritten with the element's key, even if it
                    // held another value before.
                    foreignKey.SetValue(child, ReadOperations.PrimaryKey(connection, element));
                    result.Add(child);
                }
            }

            return result;
        }
    }
}
