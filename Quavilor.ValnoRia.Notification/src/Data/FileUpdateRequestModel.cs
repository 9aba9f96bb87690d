/*
 * Builds a serializable request that names a package and lists share id and token pairs for it.
 * Both setters are private, so values come only from the constructors and SetDetail, which appends
 * a pair without checking for duplicates.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Quavilor.ValnoRia.Notification.Data
{
    [DataContract]
    public class FileUpdateRequestModel
    {
        [DataMember]
        public string PackageId { get; private set; }

        [DataMember]
        public List<FileUpdateRequestDetailModel> Details { get; private set; }

        public FileUpdateRequestModel(string packageId)
        {
            PackageId = packageId;
            // Starts empty so SetDetail can add to it at once.
            Details = new List<FileUpdateRequestDetailModel>();
        }

        public void SetDetail(string shareId, string token)
        {
            Details.Add(new FileUpdateRequestDetailModel(shareId, token));
        }
    }

    [DataContract]
    public class FileUpdateRequestDetailModel
    {
        [DataMember]
        public string ShareId { get; private set; }

        [DataMember]
        public string Token { get; private set; }

        public FileUpdateRequestDetailModel(string shareId, string token)
        {
            ShareId = shareId;
            Token = token;
        }
    }
}
