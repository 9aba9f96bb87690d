using System.Collections.Generic;
using System.Runtime.Serialization;
using Quavilor.ValnoRia.Notification.Data;
using Quavilor.ValnoRia.Notification.DataContracts;

namespace Quavilor.ValnoRia.Notification.Data
{
    /// <summary>
    /// 데이터 클래스.
    /// Client 로 부터 Drag&Drop 메시지가 왔을때 전달받는 정보.
    /// </summary>
    [DataContract]
    public class DragStartEventArgs
    {
        /// <summary>
        /// 드래깅시 나타나는 이미지
        /// </summary>
        [DataMember]
        public string ThumbnailFileName { get; set; }

        /// <summary>
        /// Drag&Drop 되는 파일들
        /// </summary>
        [DataMember]
        public List<FileDataContract> FileList { get; set; }
    }
}
