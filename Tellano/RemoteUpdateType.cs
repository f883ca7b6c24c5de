namespace Tellano
{
    /// <summary>
    /// How a change to a logger's memory is sent to the device: bytes as they are (None), one bit
    /// set or cleared, or a group of bits cleared or changed under a mask (CHANGE_BITS with mask
    /// 0xFF rewrites whole bytes).
    /// </summary>
    public enum RemoteUpdateType
    {
        None = 0,
        SetBit = 1,
        ClearBit = 2,
        CLEAR_BITS = 3,
        CHANGE_BITS = 4,
        Unknown = 0xFF
    }
}
