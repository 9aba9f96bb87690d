namespace Quavilor.ValnoRia.Authentication.Protocol
{
    /// <summary>
    /// Provides methods for convert request body to json
    /// </summary>
    public interface IRequestBodyPacket
    {
        /// <summary>
        /// Convert request body to json
        /// </summary>
        string ToJson();
    }
}
