/*
 * Reorders an ObservableCollection in place through Move calls instead of replacing it. Each sort
 * builds a sorted copy with LINQ, then walks that copy one position at a time, moving the first
 * matching item found at or after the position into it.
 */
using System.Collections.ObjectModel;
using System.Linq;

#pragma warning disable CA1000
namespace Quavilor.Collections.ObjectModel
{
    public static class ObservableCollectionExtension
    {
        public static void Sort<T>(this ObservableCollection<T> collection) where T: System.IComparable
        {
            var sortableList = collection.OrderBy(x => x).ToList();
            for (int i = 0; i < sortableList.Count(); i++)
            {
                // Slots before i already hold sorted items, so the search starts at i: for
                // [3,1,2], 1 moves from index 1 to 0, giving [1,3,2], then 2 moves from index 2 to
                // 1.
                collection.Move(IndexOfFrom(collection, sortableList[i], i), i);
            }
        }

        public static void SortByDescending<T>(this ObservableCollection<T> collection) where T : System.IComparable
        {
            var sortableList = collection.OrderByDescending(x => x).ToList();
            for (int i = 0; i < sortableList.Count(); i++)
            {
                collection.Move(IndexOfFrom(collection, sortableList[i], i), i);
            }
        }

        public static void SortWithCondition<T>(this ObservableCollection<T> collection, System.Func<T, bool> condition) where T : System.IComparable
        {
            // Ordering by a bool puts items that fail the condition (false) before items that pass
            // it, and sorts each group ascending.
            var sortableList = collection.OrderBy(condition).ThenBy(y => y).ToList();
            for (int i = 0; i < sortableList.Count(); i++)
            {
                collection.Move(IndexOfFrom(collection, sortableList[i], i), i);
            }
        }

        public static void SortByDescendingWithCondition<T>(this ObservableCollection<T> collection, System.Func<T, bool> condition) where T : System.IComparable
        {
            // Here items that pass come first, and each group sorts descending.
            var sortableList = collection.OrderByDescending(condition).ThenByDescending(y => y).ToList();
            for (int i = 0; i < sortableList.Count(); i++)
            {
                collection.Move(IndexOfFrom(collection, sortableList[i], i), i);
            }
        }

        private static int IndexOfFrom<T>(ObservableCollection<T> collection, T item, int start)
        {
            var comparer = System.Collections.Generic.EqualityComparer<T>.Default;
            for (int j = start; j < collection.Count; j++)
            {
                if (comparer.Equals(collection[j], item))
                {
                    return j;
                }
            }
            return -1;
        }
    }
}
