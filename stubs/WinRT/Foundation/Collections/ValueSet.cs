// Stand-in for the WinRT property sets: a string-keyed dictionary whose values keep their CLR types.
using System.Collections.Generic;

namespace Windows.Foundation.Collections
{
    public interface IPropertySet : IDictionary<string, object>
    {
    }

    public sealed class ValueSet : Dictionary<string, object>, IPropertySet
    {
        public void Add(KeyValuePair<string, object> item)
        {
            Add(item.Key, item.Value);
        }
    }
}
