// Stand-in for Windows.Storage.FileProperties: a file's item date is the time it was last written.
using System;

namespace Windows.Storage.FileProperties
{
    public sealed class BasicProperties
    {
        internal BasicProperties(DateTimeOffset itemDate)
        {
            ItemDate = itemDate;
        }

        public DateTimeOffset ItemDate { get; }
    }
}
