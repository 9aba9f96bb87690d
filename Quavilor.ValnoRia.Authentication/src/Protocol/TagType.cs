namespace Quavilor.ValnoRia.Authentication.Protocol
{
    /// <summary>
    /// Tag type
    /// </summary>
    public enum TagType
    {
        /// <summary>
        /// FIDO - Fast Identity Online
        /// </summary>
        Fido,
        /// <summary>
        /// CDF - Companion Device Framework
        /// </summary>
        Cdf
    }
}
