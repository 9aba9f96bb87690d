/*
 * Unit tests on xUnit that fix the exact text of masked log and JSON output, the order in which a
 * two-priority queue serves its items, and the fallback values of list and dictionary lookups.
 * Each test calls the library directly and compares returned strings or the text of the log file.
 * A change to any mask format therefore shows up here as a failing string match.
 */
using System.Collections.Generic;
using System.IO;
using Quavilor.Collections.Generic;
using Quavilor.Foundation.Diagnostics;
using Quavilor.Strings;
using Xunit;

namespace Tests
{
    public class FoundationTests
    {
        [Fact]
        public void LogManagerWritesMaskedLinesToTheChannelLogFile()
        {
            var logFile = TestData.LogFile;
            LogManager.Instance.WriteFlowJsonMessage(
                "{\"MACAddress\":\"AA:BB:CC\",\"deviceName\":\"Galaxy Phone\",\"content\":\"secret text\"}");
            LogManager.Instance.WriteFlowJsonMessage("[{\"deviceName\":\"First Phone\"},{\"deviceName\":\"Second Phone\"}]");

            var log = File.ReadAllText(logFile);
            // Each part of the MAC value keeps its first character and gains a parenthesised
            // suffix (AA:BB:CC gives A*:B*:C* followed by a parenthesis); the check ends at the
            // parenthesis, so the suffix's contents can vary.
            Assert.Contains("\"MACAddress\":\"A*:B*:C* (", log);
            // Each word keeps its first letter and its other letters become stars, one per letter:
            // a six-letter word gives one letter and five stars.
            Assert.Contains("\"deviceName\":\"G***** P****\"", log);
            // The content value becomes four stars even though the original has eleven characters.
            Assert.Contains("\"content\":\"****\"", log);
            Assert.DoesNotContain("secret", log);
            // Masking also reaches the keys inside each object of a top-level array.
            Assert.Contains("\"deviceName\":\"S***** P****\"", log);
        }

        [Fact]
        public void MaskAndHashGivesEqualValuesEqualHashes()
        {
            var first = StringMasker.MaskJson("{\"address\":\"10:20\"}", "address", StringMaskType.MaskAndHash);
            var same = StringMasker.MaskJson("{\"address\":\"10:20\"}", "address", StringMaskType.MaskAndHash);
            var other = StringMasker.MaskJson("{\"address\":\"10:21\"}", "address", StringMaskType.MaskAndHash);

            Assert.Equal(first, same);
            Assert.NotEqual(first, other);
            // Equal inputs give equal output and a one-digit change gives different output, so the
            // parenthesised part depends on the whole value while the masked prefix (1*:2*) does
            // not.
            Assert.StartsWith("{\"address\":\"1*:2* (", first);
        }

        [Fact]
        public void MaskJsonHidesObjectsWholeAndLeavesOtherKeys()
        {
            // An object value is replaced whole by {****}, and a key that is not named, such as b,
            // keeps its value.
            Assert.Equal("{\"a\":{****},\"b\":1}",
                StringMasker.MaskJson("{\"a\":{\"x\":\"y\"},\"b\":1}", "a", StringMaskType.KeepFirstCharacter));
            Assert.Equal("{\"b\":\"v****\"}", StringMasker.MaskJson("{\"b\":\"value\"}", "b", StringMaskType.KeepFirstCharacter));
            // When the key is missing, the JSON comes back unchanged.
            Assert.Equal("{\"c\":1}", StringMasker.MaskJson("{\"c\":1}", "missing"));
        }

        [Fact]
        public void MaskUserNameFromFilePathHidesOnlyTheUserName()
        {
            // Only the segment after Users is masked; a path without that segment is returned as
            // it is.
            Assert.Equal(@"C:\Users\****\Documents\a.txt", StringMasker.MaskUserNameFromFilePath(@"C:\Users\kim\Documents\a.txt"));
            Assert.Equal(@"C:\Temp\a.txt", StringMasker.MaskUserNameFromFilePath(@"C:\Temp\a.txt"));
        }

        [Fact]
        public void DualQueueServesTopPriorityNewestFirstThenNormalInOrder()
        {
            var queue = new DualQueue<int>();
            queue.Enqueue(1);
            queue.Enqueue(2);
            queue.Enqueue(3, true);
            queue.Enqueue(4, true);

            Assert.Equal(4, queue.Count);
            Assert.True(queue.Contains(2));
            // Top-priority items come out newest first (4 before 3), ahead of normal items, which
            // come out oldest first (1 before 2).
            Assert.Equal(new[] { 4, 3, 1, 2 }, new[] { queue.Dequeue(), queue.Dequeue(), queue.Dequeue(), queue.Dequeue() });
            // Dequeuing from an empty queue gives default(int), 0, instead of throwing.
            Assert.Equal(0, queue.Dequeue());
        }

        [Fact]
        public void CollectionHelpersFallBackInsteadOfThrowing()
        {
            var list = new List<string> { "a" };
            Assert.Equal("a", list.GetElement(0));
            Assert.Equal(string.Empty, list.GetElement(1));
            Assert.Equal(string.Empty, list.GetElement(-1));

            var dictionary = new Dictionary<string, string> { { "k", "v" } };
            Assert.Equal("v", dictionary.GetStringValueOrEmptyFromStringKey("k"));
            Assert.Equal(string.Empty, dictionary.GetStringValueOrEmptyFromStringKey("x"));
            // A null dictionary gives null, whereas a missing key gives an empty string.
            Assert.Null(((IDictionary<string, string>)null).GetStringValueOrEmptyFromStringKey("k"));
        }
    }
}
