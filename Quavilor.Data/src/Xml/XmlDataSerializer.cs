/*
 * Hands out one XmlSerializer per type, building it with XmlSerializer.FromTypes on first request
 * and storing it in a static dictionary guarded by SyncRootCache. The cache lock is released while
 * the serializer is built. Two callers that miss at once can each build one, and the later store
 * wins.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Quavilor.Data.Xml
{
    public sealed class XmlDataSerializer
    {
        public static Dictionary<Type, XmlSerializer> _cache = new Dictionary<Type, XmlSerializer>();
        private static Object SyncRootCache = new Object();

        public static XmlSerializer Create(Type type)
        {
            XmlSerializer serializer;

            lock (SyncRootCache)
            {
                if (_cache.TryGetValue(type, out serializer))
                {
                    return serializer;
                }
            }

            lock (type)
            {
                serializer = XmlSerializer.FromTypes(new[] { type })[0];
            }

            lock (SyncRootCache)
            {
                _cache[type] = serializer;
            }

            return serializer;
        }
    }
}
