namespace Tellano
{
    /// <summary>
    /// The kind of logger a .lgr file describes; each value is the character of its device code.
    /// The second group of names are those the plug-ins use for the same families: the TELVOTRO
    /// logger, the four kinds that open as GPS_LGR and the two that open as C6_LGR.
    /// </summary>
    public enum Device
    {
        UNDEFINED = 0,
        UNKNOWN = '?',
        All = 'A',
        CELLO = 'C',
        DELTA = 'D',
        FAT = 'F',
        LunchBox = 'L',
        MODULO = 'M',
        GPS = 'N',
        REGULO = 'R',
        DU_400 = 'T',
        USM = 'U',
        C6 = '6',
        C6_W = 'W',

        TELVOTRO_500 = DU_400,
        NEWLOG_4_LGR = DU_400,
        C6_CRC = GPS,
        Radar_80GHz_Above_Ground_Level_Transmitter_RADAR = CELLO,
        Pressure_Sensor = DELTA,
        GPS_Bus_Reporter_ = UNKNOWN,
        CELLO4_PDA_LEVEL_METER_LGR = GPS,
        CELLO4_PDA_PULSE_METER_LGR = CELLO,
        PLS_GSM_SATELLITE_LGR = DELTA,
        RETRIEVE_OLD_LGR = UNKNOWN,
        UGC = C6,
        C6_UGC = C6_W,
        CELLO6_PACKEDROUTINE_NO_CALIBRATION_LGR = C6,
        CELLO6_UNPACKEDROUTINE_LGR = C6_W
    }
}
