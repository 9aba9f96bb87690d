/*
 * Wraps the user's PIN confirmation choice and serializes it as a one-key JSON object for use as a
 * request body.
 */
using System.Runtime.Serialization;
using Windows.Data.Json;

namespace Quavilor.ValnoRia.Authentication.Protocol
{
    [DataContract]
    public sealed class CdfPinConfirmRequestBody : IRequestBodyPacket
    {
        /// <summary>
        /// PIN confirmation result chosen by the user.
        /// </summary>
        [DataMember(Name = "confirmPinResult")]
        public ConfirmPinResultType ConfirmPinResult { get; set; }

        public CdfPinConfirmRequestBody(ConfirmPinResultType confirmPinResult)
        {
            this.ConfirmPinResult = confirmPinResult;
        }

        public string ToJson()
        {
            var jsonObject = new JsonObject();
            // The enum is cast through uint to int so that its numeric value, not its name, goes
            // out as confirmPinResult.
            jsonObject.SetNamedValue("confirmPinResult", JsonValue.CreateNumberValue((int)(uint)this.ConfirmPinResult));

            return jsonObject.Stringify();
        }
    }
}
