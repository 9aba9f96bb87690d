// Stand-in for the SQLite.Net library: the synchronous connection, handing on to
// Microsoft.Data.Sqlite. Every value goes in as a parameter; "?" in a query marks one.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using Microsoft.Data.Sqlite;
using SQLite.Net.Interop;

namespace SQLite.Net
{
    public class SQLiteConnection
    {
        private readonly SqliteConnection connection;
        private readonly Dictionary<Type, TableMapping> mappings = new Dictionary<Type, TableMapping>();
        private SqliteTransaction transaction;

        public SQLiteConnection(ISQLitePlatform sqlitePlatform, SQLiteConnectionString connectionString)
        {
            StoreDateTimeAsTicks = connectionString.StoreDateTimeAsTicks;
            // The callers build Windows paths; "\" separates folders there.
            var builder = new SqliteConnectionStringBuilder
            {
                DataSource = connectionString.DatabasePath.Replace('\\', Path.DirectorySeparatorChar)
            };
            connection = new SqliteConnection(builder.ToString());
            connection.Open();
        }

        public bool StoreDateTimeAsTicks { get; }

        public TableMapping GetMapping(Type type)
        {
            lock (mappings)
            {
                TableMapping map;
                if (!mappings.TryGetValue(type, out map))
                {
                    map = new TableMapping(type);
                    mappings[type] = map;
                }

                return map;
            }
        }

        public int CreateTable(Type type)
        {
            var map = GetMapping(type);
            var columns = map.Columns.Select(c => "\"" + c.Name + "\" " + SqlType(c.ColumnType)
                + (c.IsPK ? " primary key" : "") + (c.IsAutoInc ? " autoincrement" : "") + (c.IsNullable ? "" : " not null"));
            // An existing table keeps the columns it already has in this stub, while SQLite.Net's
            // CreateTable also adds a column for each mapped property the table lacks.
            return Execute("create table if not exists \"" + map.TableName + "\" (" + string.Join(", ", columns) + ")");
        }

        public int Execute(string query, params object[] args)
        {
            using (var command = CreateCommand(query, args))
            {
                return command.ExecuteNonQuery();
            }
        }

        public List<object> Query(TableMapping map, string query, params object[] args)
        {
            var result = new List<object>();
            using (var command = CreateCommand(query, args))
            using (var reader = command.ExecuteReader())
            {
                while (reader.Read())
                {
                    var obj = Activator.CreateInstance(map.MappedType);
                    for (int i = 0; i < reader.FieldCount; i++)
                    {
                        var column = map.FindColumnWithPropertyName(reader.GetName(i));
                        if (column != null && !reader.IsDBNull(i))
                        {
                            column.SetValue(obj, FromSql(reader.GetValue(i), column.ColumnType));
                        }
                    }

                    result.Add(obj);
                }
            }

            return result;
        }

        public object Find(object pk, TableMapping map)
        {
            return Query(map, "select * from \"" + map.TableName + "\" where \"" + map.PK.Name + "\" = ?", pk).FirstOrDefault();
        }

        public T Get<T>(object pk) where T : class
        {
            var obj = (T)Find(pk, GetMapping(typeof(T)));
            if (obj == null)
            {
                throw new InvalidOperationException("Sequence contains no elements");
            }

            return obj;
        }

        public int Count(TableMapping map)
        {
            using (var command = CreateCommand("select count(*) from \"" + map.TableName + "\"", new object[0]))
            {
                return Convert.ToInt32(command.ExecuteScalar());
            }
        }

        public int Insert(object obj)
        {
            return Insert(obj, "");
        }

        public int InsertOrReplace(object obj)
        {
            return Insert(obj, "or replace");
        }

        internal int InsertAll(IEnumerable objects, string extra)
        {
            var count = 0;
            RunInTransaction(() =>
            {
                foreach (var obj in objects)
                {
                    count += Insert(obj, extra);
                }
            });
            return count;
        }

        public int Update(object obj)
        {
            var map = GetMapping(obj.GetType());
            if (map.PK == null)
            {
                throw new NotSupportedException("Cannot update " + map.TableName + ": it has no PK");
            }

            var columns = map.Columns.Where(c => !c.IsPK).ToList();
            var values = columns.Select(c => c.GetValue(obj)).Concat(new[] { map.PK.GetValue(obj) }).ToArray();
            return Execute("update \"" + map.TableName + "\" set " + string.Join(", ", columns.Select(c => "\"" + c.Name + "\" = ?"))
                + " where \"" + map.PK.Name + "\" = ?", values);
        }

        public int UpdateAll(IEnumerable objects)
        {
            var count = 0;
            RunInTransaction(() =>
            {
                foreach (var obj in objects)
                {
                    count += Update(obj);
                }
            });
            return count;
        }

        public int Delete(object obj)
        {
            var map = GetMapping(obj.GetType());
            if (map.PK == null)
            {
                throw new NotSupportedException("Cannot delete " + map.TableName + ": it has no PK");
            }

            return Execute("delete from \"" + map.TableName + "\" where \"" + map.PK.Name + "\" = ?", map.PK.GetValue(obj));
        }

        public int DeleteAll(TableMapping map)
        {
            return Execute("delete from \"" + map.TableName + "\"");
        }

        public void RunInTransaction(Action action)
        {
            // A RunInTransaction call made from inside the action fails here, because
            // Microsoft.Data.Sqlite does not nest transactions; SQLite.Net nests such calls
            // through savepoints.
            transaction = connection.BeginTransaction();
            try
            {
                action();
                transaction.Commit();
            }
            catch (Exception)
            {
                transaction.Rollback();
                throw;
            }
            finally
            {
                transaction.Dispose();
                transaction = null;
            }
        }

        private int Insert(object obj, string extra)
        {
            var map = GetMapping(obj.GetType());
            // An AutoIncrement key is left to SQLite, except when a replace names an existing row.
            var columns = map.Columns.Where(c => !c.IsAutoInc || (extra == "or replace" && Convert.ToInt64(c.GetValue(obj)) != 0)).ToList();
            // When a replace carries an AutoIncrement key of 0, the row gets a new key from SQLite
            // in this stub, while SQLite.Net writes every column on a replace and so stores the
            // key 0.
            var count = Execute("insert " + extra + " into \"" + map.TableName + "\" (" + string.Join(", ", columns.Select(c => "\"" + c.Name + "\""))
                + ") values (" + string.Join(", ", columns.Select(c => "?")) + ")", columns.Select(c => c.GetValue(obj)).ToArray());
            if (count > 0 && map.HasAutoIncPK)
            {
                using (var command = CreateCommand("select last_insert_rowid()", new object[0]))
                {
                    map.PK.SetValue(obj, Convert.ChangeType(command.ExecuteScalar(), map.PK.ColumnType));
                }
            }

            return count;
        }

        private SqliteCommand CreateCommand(string query, object[] args)
        {
            var command = connection.CreateCommand();
            command.Transaction = transaction;
            // The query is cut at every ?, so a ? inside a quoted literal also takes an argument
            // in this stub, unlike SQLite, which binds only the ? marks outside literals.
            var parts = query.Split('?');
            var text = new StringBuilder(parts[0]);
            for (int i = 1; i < parts.Length; i++)
            {
                text.Append("@p" + i).Append(parts[i]);
                command.Parameters.AddWithValue("@p" + i, ToSql(args[i - 1]));
            }

            command.CommandText = text.ToString();
            return command;
        }

        private string SqlType(Type type)
        {
            if (type == typeof(string)) return "varchar";
            if (type == typeof(Guid)) return "varchar(36)";
            if (type == typeof(long) || type == typeof(ulong)) return "bigint";
            if (type == typeof(double)) return "float";
            if (type == typeof(byte[])) return "blob";
            if (type == typeof(DateTime)) return StoreDateTimeAsTicks ? "bigint" : "datetime";
            return "integer";
        }

        private object ToSql(object value)
        {
            if (value == null) return DBNull.Value;
            if (value is Guid) return value.ToString();
            if (value is bool) return (bool)value ? 1L : 0L;
            if (value is Enum) return Convert.ToInt64(value);
            if (value is ulong) return unchecked((long)(ulong)value);
            if (value is DateTime)
            {
                var time = (DateTime)value;
                return StoreDateTimeAsTicks ? (object)time.Ticks : time.ToString("yyyy-MM-dd HH:mm:ss.fff", CultureInfo.InvariantCulture);
            }

            return value;
        }

        private object FromSql(object value, Type type)
        {
            if (type == typeof(string)) return Convert.ToString(value, CultureInfo.InvariantCulture);
            if (type == typeof(Guid)) return new Guid((string)value);
            if (type == typeof(bool)) return Convert.ToInt64(value) != 0;
            if (type.IsEnum) return Enum.ToObject(type, Convert.ToInt64(value));
            if (type == typeof(ulong)) return unchecked((ulong)Convert.ToInt64(value));
            if (type == typeof(DateTime))
            {
                return StoreDateTimeAsTicks ? new DateTime(Convert.ToInt64(value)) : DateTime.Parse((string)value, CultureInfo.InvariantCulture);
            }

            if (type == typeof(byte[])) return value;
            return Convert.ChangeType(value, type, CultureInfo.InvariantCulture);
        }
    }
}
