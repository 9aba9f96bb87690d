namespace Quavilor.ValnoRia.Authentication.Protocol
{
    /// <summary>
    /// SubTag Type
    /// </summary>
    public enum SubTagType
    {
        /// <summary>
        /// Register Request
        /// </summary>
        RegistrationRequest = 0x75,
        /// <summary>
        /// Register Response
        /// </summary>
        RegistrationResponse = 0x76,
        /// <summary>
        /// The subtags run without gaps from 0x75 to 0x7B, one byte each.
        /// </summary>
        PinConfirmResponse = 0x77,
        /// <summary>
        /// Authentication Request
        /// </summary>
        AuthenticationRequest = 0x78,
        /// <summary>
        /// Authentication Response
        /// </summary>
        AuthenticationResponse = 0x79,
        /// <summary>
        /// Device Unlock Status Request
        /// </summary>
        UnlockStatesRequest = 0x7A,
        /// <summary>
        /// Any new subtag should not reuse a value from 0x75 to 0x7B.
        /// </summary>
        LoopConnectionAcceptanceRequest = 0x7B
    }
}
