/*
 * Loads rows and fills their relationship properties by reflection over the relationship
 * attributes. Each public method hands its work to Run, which does it on a thread-pool task while
 * holding the connection's lock. The loaded rows then go through GetChildren, which queries the
 * related rows for every [OneToMany] and [ManyToOne] property. Related rows are not expanded in
 * turn. ForeignKey and PrimaryKey are shared with WriteOperations.
 */
using System;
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
    /// Reads rows with their relationships, one level deep: a [OneToMany] list gets the rows whose
    /// foreign key holds the row's primary key (each pointing back at the row through its
    /// [ManyToOne] property), and a [ManyToOne] property gets the row its foreign key names.
    /// </summary>
    public static class ReadOperations
    {
        public static Task<T> GetWithChildrenAsync<T>(this SQLiteAsyncConnection conn, object primaryKey) where T : class
        {
            return Run(conn, connection =>
            {
                var element = connection.Get<T>(primaryKey);
                GetChildren(connection, element);
                return element;
            });
        }

        public static Task<List<T>> GetAllWithChildrenAsync<T>(this SQLiteAsyncConnection conn) where T : class
        {
            return Run(conn, connection =>
            {
                var map = connection.GetMapping(typeof(T));
                // Query with a mapping yields plain objects, hence the Cast; the table name comes
                // from the mapping and is quoted as an identifier.
                var elements = connection.Query(map, "select * from \"" + map.TableName + "\"").Cast<T>().ToList();
                // Each row runs its own child queries, so 50 rows with one list and one parent
                // each cost 1 + 50 × 2 = 101 queries.
                elements.ForEach(element => GetChildren(connection, element));
                return elements;
            });
        }

        internal static Task<TResult> Run<TResult>(SQLiteAsyncConnection conn, Func<SQLiteConnection, TResult> action)
        {
            return Task.Run(() =>
            {
                var connection = conn.GetConnection();
                // The lock is held for the whole action, so the several queries of one call run
                // without other Run calls on this connection in between.
                using (connection.Lock())
                {
                    return action(connection);
                }
            });
        }

        /// <summary>
        /// The column of childType marked [ForeignKey(typeof(parentType))].
        /// </summary>
        internal static TableMapping.Column ForeignKey(SQLiteConnection connection, Type childType, Type parentType)
        {
            // First throws InvalidOperationException when childType has no property marked with
            // parentType, so every relationship needs that [ForeignKey] on the child side.
            var property = childType.GetProperties().First(p => p.GetCustomAttribute<ForeignKeyAttribute>()?.ForeignType == parentType);
            return connection.GetMapping(childType).FindColumnWithPropertyName(property.Name);
        }

        internal static object PrimaryKey(SQLiteConnection connection, object element)
        {
            return connection.GetMapping(element.GetType()).PK.GetValue(element);
        }

        private static void GetChildren(SQLiteConnection connection, object element)
        {
            var type = element.GetType();
            foreach (var property in type.GetProperties())
            {
                if (property.GetCustomAttribute<OneToManyAttribute>() != null)
                {
                    // The list property must be generic with the child type as its first argument,
                    // such as List<Child>.
                    var childType = property.PropertyType.GetGenericArguments()[0];
                    var childMap = connection.GetMapping(childType);
                    var foreignKey = ForeignKey(connection, childType, type);
                    // The back-reference is optional; without a matching [ManyToOne] property the
                    // children are added without it.
                    var inverse = childType.GetProperties().FirstOrDefault(p => p.PropertyType == type && p.GetCustomAttribute<ManyToOneAttribute>() != null);
                    // A new list of the property's own type replaces whatever the property held,
                    // so earlier contents are dropped.
                    var children = (IList)Activator.CreateInstance(property.PropertyType);
                    var query = "select * from \"" + childMap.TableName + "\" where \"" + foreignKey.Name + "\" = ?";
                    foreach (var child in connection.Query(childMap, query, PrimaryKey(connection, element)))
                    {
                        inverse?.SetValue(child, element);
                        children.Add(child);
                    }

                    property.SetValue(element, children);
                }
                else if (property.GetCustomAttribute<ManyToOneAttribute>() != null)
                {
                    // Here the foreign key lives on this row's own type; a property with both
                    // attributes is only handled as [OneToMany].
                    var foreignKey = ForeignKey(connection, type, property.PropertyType);
                    // The parent is found by the key stored in this row, and its own relationships
                    // are left unfilled.
                    property.SetValue(element, connection.Find(foreignKey.GetValue(element), connection.GetMapping(property.PropertyType)));
                }
            }
        }
    }
}
