/*
 * Reads the confirmPinResult value out of a response body by deserializing into a temporary
 * instance and copying its single field.
 */
using System.Runtime.Serialization;
using Quavilor.Data.Json;

namespace Quavilor.ValnoRia.Authentication.Protocol
{
    [DataContract]
    public sealed class CdfPinConfirmResponseBody
    {
        [DataMember(Name = "confirmPinResult")]
        public ConfirmPinResultType ConfirmPinResult { get; set; }

        public CdfPinConfirmResponseBody(string body)
        {
            var bodyClass = JsonDataSerializer.Deserialize<CdfPinConfirmResponseBody>(body);
            this.ConfirmPinResult = bodyClass.ConfirmPinResult;
        }
    }
}
