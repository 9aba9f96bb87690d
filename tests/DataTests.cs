/*
 * Runs SQLiteAsyncManager against a database file in the test data folder, with a Parcel parent
 * table and ParcelFile child rows joined by a foreign key and cascade attributes. Record creates
 * both tables, then collects each Completed event raised while the test's actions run, so each
 * test can compare the operations the manager reported. The first test walks through insert, read,
 * update and delete with children, and the second checks which calls raise no event.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Quavilor.Data.SQLite;
using Quavilor.Data.SQLite.Extensions.Attributes;
using SQLite.Net.Attributes;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Stored in a NotNull column, so a status never set reads back as Connecting.
    /// </summary>
    public enum ParcelStatus
    {
        Connecting,
        Received
    }

    // Shaped like Quavilor.ValnoRia.Notification's NotificationData and FileData.
    public class Parcel
    {
        /// <summary>
        /// The caller sets the key, so inserting the same object twice breaks the primary key
        /// constraint.
        /// </summary>
        [PrimaryKey]
        public Guid UniqueID { get; set; }
        public string Title { get; set; }
        public bool IsRead { get; set; }
        public long Ticks { get; set; }

        /// <summary>
        /// Children are read, inserted and deleted together with their parent.
        /// </summary>
        [OneToMany(CascadeOperations = CascadeOperation.CascadeRead | CascadeOperation.CascadeInsert | CascadeOperation.CascadeDelete)]
        public List<ParcelFile> Files { get; set; }
    }

    public class ParcelFile
    {
        /// <summary>
        /// Ids are assigned on insert and increase in insert order, and the inserted objects
        /// receive them in place.
        /// </summary>
        [PrimaryKey, AutoIncrement]
        public int Id { get; set; }

        /// <summary>
        /// Holds the parent's UniqueID, which the cascades use to match children to their parent.
        /// </summary>
        [ForeignKey(typeof(Parcel))]
        public Guid ParcelId { get; set; }

        /// <summary>
        /// With cascade read only, reading a child also loads its parent object.
        /// </summary>
        [ManyToOne(CascadeOperations = CascadeOperation.CascadeRead)]
        public Parcel Parent { get; set; }

        public string Name { get; set; }

        [NotNull]
        public ParcelStatus Status { get; set; }
    }

    public class DataTests
    {
        // SQLiteAsyncManager keeps the connection of the first path it is given. The path is built
        // like Quavilor.ValnoRia.Notification's, with a Windows separator.
        private static readonly string DatabasePath = TestData.Folder + @"\Notifications.db";

        private static async Task<List<SQLiteCompletedEventArgs>> Record(Func<Task> action)
        {
            var events = new List<SQLiteCompletedEventArgs>();
            EventHandler<SQLiteCompletedEventArgs> handler = (sender, e) => events.Add(e);
            // The tables are created before the handler is attached, so creating them adds nothing
            // to the recorded events.
            Assert.True(await SQLiteAsyncManager.CreateTable<Parcel>(DatabasePath));
            Assert.True(await SQLiteAsyncManager.CreateTable<ParcelFile>(DatabasePath));
            SQLiteAsyncManager.Completed += handler;
            try
            {
                await action();
            }
            finally
            {
                // Detaching in finally stops a failed action from leaving the handler attached for
                // later tests.
                SQLiteAsyncManager.Completed -= handler;
            }

            return events;
        }

        [Fact]
        public async Task ManagerWritesReadsAndDeletesRowsWithTheirChildren()
        {
            var first = new Parcel { UniqueID = Guid.NewGuid(), Title = "first", IsRead = true, Ticks = long.MaxValue,
                Files = new List<ParcelFile> { new ParcelFile { Name = "a.txt" }, new ParcelFile { Name = "b.txt", Status = ParcelStatus.Received } } };
            var second = new Parcel { UniqueID = Guid.NewGuid(), Title = "second", Files = new List<ParcelFile> { new ParcelFile { Name = "c.txt" } } };

            var events = await Record(async () =>
            {
                Assert.True(await SQLiteAsyncManager.InsertOrReplaceWithChildren(first, DatabasePath));
                Assert.True(await SQLiteAsyncManager.InsertAllWithChildren(new List<Parcel> { second }, DatabasePath));
                // Insertion writes the child ids back into the objects, in increasing order.
                Assert.True(first.Files[0].Id > 0 && first.Files[1].Id > first.Files[0].Id);
                Assert.True(File.Exists(Path.Combine(TestData.Folder, "Notifications.db")));

                var read = (await SQLiteAsyncManager.ToList<Parcel>(DatabasePath)).Single(p => p.UniqueID == first.UniqueID);
                // long.MaxValue checks that the full 64-bit range survives the round trip.
                Assert.Equal(new[] { "first", "True", long.MaxValue.ToString() }, new[] { read.Title, read.IsRead.ToString(), read.Ticks.ToString() });
                Assert.Equal(new[] { "a.txt", "b.txt" }, read.Files.Select(f => f.Name));
                Assert.Equal(ParcelStatus.Received, read.Files[1].Status);
                // The child's Parent is the same object as the row that was read, not a second
                // copy.
                Assert.Same(read, read.Files[0].Parent);

                // The parent row, its changed child and a new child are written; then one child alone.
                read.Title = "first again";
                read.Files[0].Status = ParcelStatus.Received;
                read.Files.Add(new ParcelFile { Name = "d.txt" });
                Assert.True(await SQLiteAsyncManager.UpdateWithChildren(read, DatabasePath));
                second.Files[0].Name = "c2.txt";
                Assert.True(await SQLiteAsyncManager.Update(second.Files[0], DatabasePath));

                // Only children whose parent was loaded are kept.
                var files = (await SQLiteAsyncManager.ToList<ParcelFile>(DatabasePath)).Where(f => f.Parent != null).ToList();
                // d.txt was never given a status, so it reads back as Connecting.
                Assert.Equal(new[] { "a.txt Received first again", "b.txt Received first again", "c2.txt Connecting second", "d.txt Connecting first again" },
                    files.Select(f => f.Name + " " + f.Status + " " + f.Parent.Title).OrderBy(s => s));

                // Deleting second also removes c2.txt through the cascade, and deleting the list
                // removes the three remaining children of first while leaving its row.
                Assert.True(await SQLiteAsyncManager.Delete(second, DatabasePath));
                Assert.Equal(3, await SQLiteAsyncManager.Delete(read.Files, DatabasePath));
                var parcels = await SQLiteAsyncManager.ToList<Parcel>(DatabasePath);
                Assert.Equal(new[] { "first again" }, parcels.Where(p => p.UniqueID == first.UniqueID || p.UniqueID == second.UniqueID).Select(p => p.Title));
                // With its children deleted, the cascade read of the surviving parent gives an
                // empty list.
                Assert.Empty(parcels.Single(p => p.UniqueID == first.UniqueID).Files);
            });

            // One event per successful write, carrying its row count, and none of the ToList reads
            // appears, so reads raise no event; a list delete is reported as DeleteList.
            Assert.Equal(new[]
            {
                "InsertOrReplaceWithChildren Parcel 1", "InsertAllWithChildren Parcel 1", "UpdateWithChildren Parcel 1",
                "Update ParcelFile 1", "Delete Parcel 1", "DeleteList ParcelFile 3"
            }, events.Select(e => e.Type + " " + e.DataType + " " + e.CompletedCount));
        }

        [Fact]
        public async Task NothingToDoOrAFailedWriteRaisesNoEvent()
        {
            var parcel = new Parcel { UniqueID = Guid.NewGuid() };

            var events = await Record(async () =>
            {
                // An empty list gives -1, a null row gives false, and neither raises an event.
                Assert.Equal(-1, await SQLiteAsyncManager.Delete(new List<Parcel>(), DatabasePath));
                Assert.False(await SQLiteAsyncManager.Insert<Parcel>(null, DatabasePath));
                // The third argument false still raises an event, but that event carries NeedEvent
                // false.
                Assert.True(await SQLiteAsyncManager.Insert(parcel, DatabasePath, false));
                // A second row with the same primary key breaks the table's constraint.
                Assert.False(await SQLiteAsyncManager.Insert(parcel, DatabasePath));
            });

            // The single event is the successful insert, so the failed duplicate raised none.
            var inserted = Assert.Single(events);
            Assert.Equal(SQLiteCommandType.Insert, inserted.Type);
            Assert.False(inserted.NeedEvent);
        }
    }
}
