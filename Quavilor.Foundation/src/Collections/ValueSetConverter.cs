/*
 * Reads and writes entries of a Windows ValueSet, using the member name taken from a lambda such
 * as () => settings.Volume as the key ("Volume"). GetData returns null and GetStringOrDefault
 * returns an empty string when the set is null or lacks the key.
 */
using System;
using System.Linq.Expressions;
using Windows.Foundation.Collections;
using Quavilor.Strings;

namespace Quavilor.Foundation.Collections
{
    public sealed class ValueSetConverter
    {
        public static void AddData<T>(ref ValueSet valueset, Expression<Func<T>> exp, object data)
        {
            string propertyName = ExtractPropertyName<T>(exp);

            valueset[propertyName] = data;
        }

        public static object GetData<T>(ValueSet valueset, Expression<Func<T>> exp)
        {
            string propertyName = ExtractPropertyName<T>(exp);

            // A null set and a missing key both give null, so a caller can't tell them apart from
            // a stored null.
            if (valueset != null && valueset.ContainsKey(propertyName))
            {
                return valueset[propertyName];
            }
            else
            {
                return null;
            }
        }

        public static string GetStringOrDefault(ValueSet valueset, string key)
        {
            if (valueset != null && valueset.ContainsKey(key))
            {
                // A key holding a non-string value yields null here, not the empty string.
                return valueset[key] as string;
            }
            else
            {
                return string.Empty;
            }
        }

        private static string ExtractPropertyName<T>(Expression<Func<T>> propertyExpression)
        {
            if (propertyExpression == null)
            {
                throw new ArgumentNullException("propertyExpression");
            }

            // Only a bare member access is accepted; a method call such as () => obj.GetName() has
            // a MethodCallExpression body and throws ArgumentException.
            MemberExpression memberExpression = propertyExpression.Body as MemberExpression;
            if (memberExpression == null)
            {
                throw new ArgumentException("propertyExpression");
            }

            return memberExpression.Member.Name;
        }
    }
}
