/*
 * Reads a list element by index without throwing: a null list, or an index below zero or at or
 * past Count, returns the fallback, which is string.Empty for string lists.
 */
using System.Collections.Generic;

namespace Quavilor.Collections.Generic
{
    public static class ListExtension
    {
        public static T GetElement<T>(this List<T> list, int index,  T defaultValue = default(T))
        {
            if (list != null && index >= 0 && list.Count > index)
            {
                return list[index];
            }
            return defaultValue;
        }

        public static string GetElement(this List<string> list, int index)
        {
            return list.GetElement(index, string.Empty);
        }
    }
}
