// Stand-in for the SQLite.Net library: maps a class to its table. The table is named after the
// class; its columns are the public read/write properties of the stored types.
using System;
using System.Linq;
using System.Reflection;
using SQLite.Net.Attributes;

namespace SQLite.Net
{
    public class TableMapping
    {
        private static readonly Type[] StoredTypes =
        {
            typeof(string), typeof(bool), typeof(int), typeof(long), typeof(ulong), typeof(double),
            typeof(Guid), typeof(DateTime), typeof(byte[])
        };

        public TableMapping(Type type)
        {
            MappedType = type;
            TableName = type.Name;
            // Properties of other types, such as nullable values, float, short, decimal or
            // TimeSpan, are left out without notice in this stub, while SQLite.Net maps those
            // types to columns too.
            Columns = type.GetProperties(BindingFlags.Public | BindingFlags.Instance)
                .Where(p => p.GetGetMethod() != null && p.GetSetMethod() != null
                    && (p.PropertyType.IsEnum || StoredTypes.Contains(p.PropertyType)))
                .Select(p => new Column(p))
                .ToArray();
            PK = Columns.FirstOrDefault(c => c.IsPK);
        }

        public Type MappedType { get; }

        public string TableName { get; }

        public Column[] Columns { get; }

        public Column PK { get; }

        public bool HasAutoIncPK => PK != null && PK.IsAutoInc;

        public Column FindColumnWithPropertyName(string propertyName)
        {
            return Columns.FirstOrDefault(c => c.Name == propertyName);
        }

        public class Column
        {
            private readonly PropertyInfo property;

            public Column(PropertyInfo property)
            {
                this.property = property;
                IsPK = property.GetCustomAttribute<PrimaryKeyAttribute>() != null;
                IsAutoInc = property.GetCustomAttribute<AutoIncrementAttribute>() != null;
                IsNullable = !IsPK && property.GetCustomAttribute<NotNullAttribute>() == null;
            }

            public string Name => property.Name;

            public Type ColumnType => property.PropertyType;

            public bool IsPK { get; }

            public bool IsAutoInc { get; }

            public bool IsNullable { get; }

            public object GetValue(object obj)
            {
                return property.GetValue(obj);
            }

            public void SetValue(object obj, object value)
            {
                property.SetValue(obj, value);
            }
        }
    }
}
