/*
 * Packages the state of one file transfer so it can be sent to another process and rebuilt there.
 * A sender uses the parameterless FileMessageBuilder, which stamps a tick-based ID and an
 * activation URI, then fills fields through chained setters or SetTransferInfo before calling
 * Build. A receiver passes the received ValueSet to the other constructor, whose SetValues
 * restores each property by name. GetTransferInfo and SetTransferInfo convert between the
 * message's arrays and the lists of a FileTransferInfo, while the ID, title, body, type and the
 * three counts travel only on the message itself. Whenever a builder sets or restores the ID, it
 * recomputes LaunchUri from it.
 */
using Quavilor.Foundation.Collections;
using Quavilor.ValnoRia.Notification.Data;

using System;
using System.Linq;
using System.Linq.Expressions;

namespace Quavilor.ValnoRia.Notification.Messages
{
    using Windows.Foundation;
    using Windows.Foundation.Collections;

    /// <summary>
    /// Carries one file transfer between processes; instances come only from FileMessageBuilder
    /// because the constructor is private.
    /// </summary>
    public class FileMessage : IInterProcessMessage
    {
        /// <summary>
        /// The parameterless builder sets this to the FileTransfer name; a ValueSet can carry any
        /// string, and SetValues stores it as received.
        /// </summary>
        public string NotiType { get; private set; }
        public string Title { get; private set; }
        public string Body { get; private set; }
        /// <summary>
        /// Nothing in the builder checks that FileNames, FileSizes or the other per-file arrays
        /// have equal lengths; each array is stored exactly as given.
        /// </summary>
        public string[] FileNames { get; private set; }
        public ulong[] FileSizes { get; private set; }
        public Guid[] FileGuids { get; private set; }
        public Guid[] FolderGuids { get; private set; }
        public string[] FileTokens { get; private set; }
        /// <summary>
        /// Holds UtcNow ticks (100-nanosecond units) for a new builder, or the value given through
        /// SetID, SetTransferInfo or a ValueSet; GetTag and LaunchUri are both derived from it.
        /// </summary>
        public long ID { get; private set; }
        public bool IsSending { get; private set; }
        public int SavedCount { get; private set; }
        public int SucceedCount { get; private set; }
        public int FailedCount { get; private set; }
        public string[] RelativeFilePaths { get; private set; }
        public string[] DropFolderPaths { get; private set; }
        public Point DropPoint { get; private set; }
        /// <summary>
        /// Kept as text and never parsed here, unlike ID, which is a long.
        /// </summary>
        public string CreatedTicks { get; private set; }
        public Guid[] UniqueIds { get; private set; }
        public bool IsOnlyForUIUpdate { get; private set; }
        public bool AddItemByForce { get; private set; }
        /// <summary>
        /// This is the only property with a public setter, so any holder of the message can replace
        /// it; the builder overwrites it again whenever SetID or SetValues runs.
        /// </summary>
        public Uri LaunchUri { get; set; }
        public Guid PackageId { get; private set; }
        public string[] IvStrings { get; private set; }

        private FileMessage()
        {
        }

        /// <summary>
        /// Every file message reports the same shared-contents group, whatever its files, so
        /// messages can be told apart only by their tag.
        /// </summary>
        public string GetGroup()
        {
            return NotificationData.SharedContentsGroupName;
        }

        public string GetTag()
        {
            // The tag groups messages per second of the ID: with a ticks-based ID of
            // 638000000012345678, the tag is "638000000012345".
            return (ID / 1000).ToString();
        }

        /// <summary>
        /// FileNames and FileSizes are read without a null check, so a message built without them
        /// throws here; the other arrays may be null and stay null.
        /// </summary>
        public FileTransferInfo GetTransferInfo()
        {
            // ToList builds new lists, so changes to the returned lists do not reach the message's
            // arrays. ID, Title, Body, NotiType, LaunchUri and the three counts are not in the
            // result, which is why SetTransferInfo takes the ID as a separate argument.
            return new FileTransferInfo
            {
                UniqueIds = UniqueIds?.ToList(),
                CreatedTicks = CreatedTicks,
                FileNames = FileNames.ToList(),
                FileSizes = FileSizes.ToList(),
                FileGuids = FileGuids?.ToList(),
                FolderGuids = FolderGuids?.ToList(),
                FileTokens = FileTokens?.ToList(),
                RelativeFilePaths = RelativeFilePaths?.ToList(),
                DropFolderPaths = DropFolderPaths?.ToList(),
                DropPoint = DropPoint,
                IsSending = IsSending,
                IsOnlyForUIUpdate = IsOnlyForUIUpdate,
                AddItemByForce = AddItemByForce,
                PackageId = PackageId,
                IvStrings = IvStrings?.ToList(),
            };
        }

        /// <summary>
        /// Either starts a new transfer from default values or rebuilds one from a ValueSet
        /// received from another process.
        /// </summary>
        public sealed class FileMessageBuilder : InterProcessMessageBuilder<FileMessage>
        {
            /// <summary>
            /// The transfer ID is placed into this activation URI, so LaunchUri must be rebuilt
            /// whenever the ID changes.
            /// </summary>
            private const string FileTransferProtocolPrefix = "sec-uap-valnoria:share?Tag=FileTransfer;ID={0}";

            /// <summary>
            /// A field initializer creates this instance, and C# runs field initializers before the
            /// base constructor. Every setter then changes this one instance, and Build returns it.
            /// </summary>
            private FileMessage fileMessage = new FileMessage();

            /// <summary>
            /// A new transfer takes the current UTC ticks as its ID, so two builders created within
            /// the same tick share an ID and a LaunchUri.
            /// </summary>
            public FileMessageBuilder()
            {
                // Example: a builder created at UTC ticks 638000000012345678 gets that ID, and
                // SetLaunchUri below produces a URI ending in ID=638000000012345678.
                this.fileMessage.ID = DateTime.UtcNow.Ticks;
                this.fileMessage.NotiType = InterProcessMessageDetailType.FileTransfer.ToString();
                this.fileMessage.Title = string.Empty;
                this.fileMessage.Body = string.Empty;
                // The three counts start at 0 and change only through their setters or a ValueSet.
                this.fileMessage.SavedCount = 0;
                this.fileMessage.SucceedCount = 0;
                this.fileMessage.FailedCount = 0;
                // (-1, -1) marks that no drop location was given.
                this.fileMessage.DropPoint = new Point(-1, -1);
                // Guid.Empty stays in place until SetPackageId, SetTransferInfo or a ValueSet
                // supplies another value.
                this.fileMessage.PackageId = Guid.Empty;

                // This must come after the ID is assigned, because the URI embeds whatever ID the
                // message holds at the moment of the call.
                SetLaunchUri();
            }

            private void SetLaunchUri()
            {
                // string.Format writes the long in decimal digits into the {0} slot. A new Uri is
                // created on each call and replaces the previous one.
                fileMessage.LaunchUri = new Uri(string.Format(FileTransferProtocolPrefix, fileMessage.ID));
            }

            /// <summary>
            /// The base constructor calls SetValues before this class's field initializers are
            /// skipped, so fileMessage already exists when the ValueSet is read.
            /// </summary>
            public FileMessageBuilder(ValueSet valueSet)
                : base(valueSet)
            {
            }

            /// <summary>
            /// Build hands out the same instance each time, so setters called after Build still
            /// change an earlier result.
            /// </summary>
            public override FileMessage Build()
            {
                return fileMessage;
            }

            /// <summary>
            /// Each value is looked up by the name of the property in the lambda, so renaming a
            /// property breaks reading messages written under the old name.
            /// </summary>
            protected override void SetValues(ValueSet valueSet)
            {
                // ID is read first because the SetLaunchUri call after the last read builds the
                // URI from it. If any read throws, that call is not reached and LaunchUri stays
                // null, because this constructor path never runs the parameterless constructor.
                this.fileMessage.ID = (long)ValueSetConverter.GetData<long>(valueSet, () => this.fileMessage.ID);
                this.fileMessage.UniqueIds = ValueSetConverter.GetData<Guid[]>(valueSet, () => this.fileMessage.UniqueIds) as Guid[];
                this.fileMessage.NotiType = ValueSetConverter.GetData<string>(valueSet, () => this.fileMessage.NotiType) as string;
                this.fileMessage.Title = ValueSetConverter.GetData<string>(valueSet, () => this.fileMessage.Title) as string;
                this.fileMessage.Body = ValueSetConverter.GetData<string>(valueSet, () => this.fileMessage.Body) as string;
                this.fileMessage.CreatedTicks = ValueSetConverter.GetData<string>(valueSet, () => this.fileMessage.CreatedTicks) as string;
                this.fileMessage.FileNames = ValueSetConverter.GetData<string[]>(valueSet, () => this.fileMessage.FileNames) as string[];
                this.fileMessage.FileSizes = ValueSetConverter.GetData<ulong[]>(valueSet, () => this.fileMessage.FileSizes) as ulong[];
                this.fileMessage.FileGuids = ValueSetConverter.GetData<Guid[]>(valueSet, () => this.fileMessage.FileGuids) as Guid[];
                this.fileMessage.FolderGuids = ValueSetConverter.GetData<Guid[]>(valueSet, () => this.fileMessage.FolderGuids) as Guid[];
                this.fileMessage.FileTokens = ValueSetConverter.GetData<string[]>(valueSet, () => this.fileMessage.FileTokens) as string[];
                this.fileMessage.IsSending = (bool)ValueSetConverter.GetData<bool>(valueSet, () => this.fileMessage.IsSending);
                this.fileMessage.SavedCount = (int)ValueSetConverter.GetData<int>(valueSet, () => this.fileMessage.SavedCount);
                this.fileMessage.SucceedCount = (int)ValueSetConverter.GetData<int>(valueSet, () => this.fileMessage.SucceedCount);
                this.fileMessage.FailedCount = (int)ValueSetConverter.GetData<int>(valueSet, () => this.fileMessage.FailedCount);
                this.fileMessage.RelativeFilePaths = ValueSetConverter.GetData<string[]>(valueSet, () => this.fileMessage.RelativeFilePaths) as string[];
                this.fileMessage.DropFolderPaths = ValueSetConverter.GetData<string[]>(valueSet, () => this.fileMessage.DropFolderPaths) as string[];
                this.fileMessage.DropPoint = (Point)ValueSetConverter.GetData<Point>(valueSet, () => this.fileMessage.DropPoint);
                this.fileMessage.IsOnlyForUIUpdate = (bool)ValueSetConverter.GetData<bool>(valueSet, () => this.fileMessage.IsOnlyForUIUpdate);
                this.fileMessage.AddItemByForce = (bool)ValueSetConverter.GetData<bool>(valueSet, () => this.fileMessage.AddItemByForce);
                this.fileMessage.PackageId = (Guid)ValueSetConverter.GetData<Guid>(valueSet, () => this.fileMessage.PackageId);
                this.fileMessage.IvStrings = ValueSetConverter.GetData<string[]>(valueSet, () => this.fileMessage.IvStrings) as string[];

                // LaunchUri is not read from the ValueSet; it is derived again from the restored
                // ID.
                SetLaunchUri();
            }

            /// <summary>
            /// long.Parse throws on null or non-numeric text and leaves the previous ID and
            /// LaunchUri in place.
            /// </summary>
            public FileMessageBuilder SetID(string id)
            {
                this.fileMessage.ID = long.Parse(id);

                // This keeps LaunchUri in step with the new ID; SetTransferInfo depends on it as
                // well, since it routes its ID through this method.
                SetLaunchUri();

                return this;
            }

            public FileMessageBuilder SetUniqueIds(Guid[] guids)
            {
                // Array setters store the caller's array itself, so later changes to that array
                // show up in the message. A null is accepted and later turns into a null list in
                // GetTransferInfo.
                this.fileMessage.UniqueIds = guids;
                return this;
            }

            public FileMessageBuilder SetTitle(string title)
            {
                // Title and Body start as empty strings and accept any value here, including null.
                // Neither is carried by FileTransferInfo.
                this.fileMessage.Title = title;
                return this;
            }

            public FileMessageBuilder SetBody(string body)
            {
                this.fileMessage.Body = body;
                return this;
            }

            public FileMessageBuilder SetCreatedTicks(string createdTicks)
            {
                this.fileMessage.CreatedTicks = createdTicks;
                return this;
            }

            public FileMessageBuilder SetFileNames(string[] fileNames)
            {
                this.fileMessage.FileNames = fileNames;
                return this;
            }

            public FileMessageBuilder SetFileSizes(ulong[] fileSizes)
            {
                this.fileMessage.FileSizes = fileSizes;
                return this;
            }

            public FileMessageBuilder SetFileGuids(Guid[] fileGuids)
            {
                this.fileMessage.FileGuids = fileGuids;
                return this;
            }

            public FileMessageBuilder SetFolderGuids(Guid[] folderGuids)
            {
                this.fileMessage.FolderGuids = folderGuids;
                return this;
            }

            public FileMessageBuilder SetFileTokens(string[] fileTokens)
            {
                this.fileMessage.FileTokens = fileTokens;
                return this;
            }

            public FileMessageBuilder SetIsSending(bool isSending)
            {
                this.fileMessage.IsSending = isSending;
                return this;
            }

            public FileMessageBuilder SetRelativeFilePaths(string[] relativeFilePaths)
            {
                this.fileMessage.RelativeFilePaths = relativeFilePaths;
                return this;
            }

            public FileMessageBuilder SetDropFolderPaths(string[] dropFolderPaths)
            {
                this.fileMessage.DropFolderPaths = dropFolderPaths;
                return this;
            }

            public FileMessageBuilder SetDropPoint(Point dropPoint)
            {
                this.fileMessage.DropPoint = dropPoint;
                return this;
            }

            public FileMessageBuilder SetIsOnlyForUIUpdate(bool isOnlyForUIUpdate)
            {
                this.fileMessage.IsOnlyForUIUpdate = isOnlyForUIUpdate;
                return this;
            }

            public FileMessageBuilder SetAddItemByForce(bool addItemByForce)
            {
                this.fileMessage.AddItemByForce = addItemByForce;
                return this;
            }

            public FileMessageBuilder SetSavedCount(int savedCount)
            {
                // The three counts are stored without any check against the number of files or
                // against each other, and none of them is part of FileTransferInfo.
                this.fileMessage.SavedCount = savedCount;
                return this;
            }

            public FileMessageBuilder SetSucceedCount(int succeedCount)
            {
                this.fileMessage.SucceedCount = succeedCount;
                return this;
            }

            public FileMessageBuilder SetFailedCount(int failedCount)
            {
                this.fileMessage.FailedCount = failedCount;
                return this;
            }

            public FileMessageBuilder SetPackageId(Guid packageId)
            {
                this.fileMessage.PackageId = packageId;
                return this;
            }

            public FileMessageBuilder SetIvStrings(string[] ivStrings)
            {
                this.fileMessage.IvStrings = ivStrings;
                return this;
            }

            /// <summary>
            /// The id argument replaces any ID from earlier; FileNames and FileSizes in
            /// transferInfo must not be null.
            /// </summary>
            public FileMessageBuilder SetTransferInfo(FileTransferInfo transferInfo, long id)
            {
                // The long ID is formatted as text and parsed back by SetID, so it arrives
                // unchanged and LaunchUri is rebuilt. Each list is copied into a new array with
                // ToArray. Title, Body, NotiType and the counts keep whatever values the builder
                // already held.
                SetID(id.ToString())
                    .SetUniqueIds(transferInfo.UniqueIds?.ToArray())
                    .SetCreatedTicks(transferInfo.CreatedTicks)
                    .SetFileNames(transferInfo.FileNames.ToArray())
                    .SetFileSizes(transferInfo.FileSizes.ToArray())
                    .SetFileGuids(transferInfo.FileGuids?.ToArray())
                    .SetFolderGuids(transferInfo.FolderGuids?.ToArray())
                    .SetFileTokens(transferInfo.FileTokens?.ToArray())
                    .SetRelativeFilePaths(transferInfo.RelativeFilePaths?.ToArray())
                    .SetDropFolderPaths(transferInfo.DropFolderPaths?.ToArray())
                    .SetDropPoint(transferInfo.DropPoint)
                    .SetIsSending(transferInfo.IsSending)
                    .SetIsOnlyForUIUpdate(transferInfo.IsOnlyForUIUpdate)
                    .SetAddItemByForce(transferInfo.AddItemByForce)
                    .SetPackageId(transferInfo.PackageId)
                    .SetIvStrings(transferInfo.IvStrings?.ToArray());
                return this;
            }
        }
    }
}
