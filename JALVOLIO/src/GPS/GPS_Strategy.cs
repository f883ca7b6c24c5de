namespace JALVOLIO.GPS
{
    /// <summary>
    /// Channel strategy codes of the memory table that the notepad channels compare against
    /// (0 LS, 1 STD_RES, 2 PEAK_HOLD, 3 LASTVAL, 4 MEANAGTIME, 6 AVERAGE, 7 RC): a sampled channel
    /// logs its history by last value, or its average during each change period.
    /// </summary>
    public static class GPS_Strategy
    {
        public const byte Historical = 0x03;
        public const byte DuringChange = 0x06;
    }
}
