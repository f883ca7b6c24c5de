namespace JALVOLIO.TELVOTRO
{
    /// <summary>
    /// Bits of a TELVOTRO table header's edited flags.
    /// </summary>
    public static class TELVOTRO_TableEditState
    {
        /// <summary>The table holds local edits not yet sent: the bit that Save writes tables for.</summary>
        public const int UnsentEdits = 0x02;
    }
}
