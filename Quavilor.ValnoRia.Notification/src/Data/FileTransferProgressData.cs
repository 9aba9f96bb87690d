/*
 * Tracks the byte progress of one transfer in a serializable form. Percent is kept in step with
 * CompletedBytes because that setter recomputes it. Reset and ResetCompletedBytes return the
 * object to a starting state, and Create copies another instance.
 */
using System.Runtime.Serialization;

namespace Quavilor.ValnoRia.Notification.Data
{
    [DataContract]
    public class FileTransferProgressData
    {
        [DataMember]
        public string Id { get; set; } = string.Empty;

        [DataMember]
        public long TotalBytes { get; set; }

        /// <summary>
        /// Starts at -1, and ResetCompletedBytes puts -1 back.
        /// </summary>
        [DataMember]
        public long PreviousCompletedBytes { get; set; } = -1;

        private long completedBytes = 0;

        [DataMember]
        public long CompletedBytes
        {
            get
            {
                return completedBytes;
            }
            set
            {
                completedBytes = value;
                SetPercent();
            }
        }

        [DataMember]
        public int Status { get; set; }

        [DataMember]
        public int Percent { get; set; }

        public void SetStatus(FileShareStatus status)
        {
            Status = (int) status;
        }

        public FileShareStatus GetStatus()
        {
            return (FileShareStatus) Status;
        }

        public void Reset()
        {
            Id = string.Empty;
            TotalBytes = 0;
            Status = (int)FileShareStatus.Connecting;
            ResetCompletedBytes();
        }

        public void ResetCompletedBytes()
        {
            CompletedBytes = 0;
            PreviousCompletedBytes = -1;
        }

        /// <summary>
        /// Changing TotalBytes alone does not call this. The division is done on longs before
        /// rounding, so 2 of 3 bytes gives 200 / 3 = 66. A negative total gives -1 and a zero total
        /// gives 0.
        /// </summary>
        public void SetPercent()
        {
            if (TotalBytes < 0)
            {
                Percent = -1;
            }
            else if (TotalBytes > 0)
            {
                Percent = (int)System.Math.Round(System.Convert.ToDouble((CompletedBytes * 100) / TotalBytes));
            }
            else
            {
                Percent = 0;
            }
        }
        public static FileTransferProgressData Create(FileTransferProgressData source)
        {
            // TotalBytes is assigned before CompletedBytes, so the percent recomputed by that
            // setter uses the copied total. Percent itself is not copied.
            return new FileTransferProgressData
            {
                Id = source.Id,
                TotalBytes = source.TotalBytes,
                PreviousCompletedBytes = source.PreviousCompletedBytes,
                CompletedBytes = source.CompletedBytes,
                Status = source.Status
            };
        }
    }
}
