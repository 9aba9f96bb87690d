using System;

namespace Quavilor.Data.SQLite.Extensions.Attributes
{
    /// <summary>
    /// Which operations follow a relationship from the object that holds it.
    /// </summary>
    [Flags]
    public enum CascadeOperation
    {
        CascadeRead = 1,
        CascadeInsert = 2,
        CascadeDelete = 4
    }

    /// <summary>
    /// Marks the column that holds the primary key of a row of ForeignType.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class ForeignKeyAttribute : Attribute
    {
        public ForeignKeyAttribute(Type foreignType)
        {
            ForeignType = foreignType;
        }

        public Type ForeignType { get; }
    }

    /// <summary>
    /// The object whose primary key is in this row's [ForeignKey] column of the property's type.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class ManyToOneAttribute : Attribute
    {
        public CascadeOperation CascadeOperations { get; set; }
    }

    /// <summary>
    /// A List of the rows whose [ForeignKey] column of this type holds this row's primary key.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class OneToManyAttribute : Attribute
    {
        public CascadeOperation CascadeOperations { get; set; }
    }
}
