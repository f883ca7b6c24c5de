namespace Tellano
{
    /// <summary>
    /// The protocol in bits 0-6 of a .lgr file's first byte. 0 is none of them. NewLOG and CELLO
    /// are the names of the gps and ethernet_gps families' loggers, CELLO6 that of cello.
    /// </summary>
    public enum Logger_Protocol
    {
        gps = 1,
        ethernet_gps = 2,
        serial_telvotro = 3,
        cello = 4,
        NewLOG = gps,
        CELLO = ethernet_gps,
        CELLO6 = cello
    }
}
