using System;
using System.Linq;

namespace JALVOLIO.GPS
{
    public class GPS_NotepadChannel_Factory
    {
        /// <summary>
        /// Factory method that will generate either a sample based GPS_NotepadChannel or 
        /// a pulse based GPS_Notepad channel based on the notepad channe strategy byte 
        /// value.
        /// </summary>
        /// <param name="trend">TREND LGR</param>
        /// <param name="channelIndex">index of this channel</param>
        /// <returns>a new GPS_NotepadChannel for the given channel index</returns>
        internal static GPS_Channel CreateNotepadChannel(GPS_LGR lgr, int channelIndex)
        {
            // The strategy byte in the channel table picks sample or pulse handling.
            int channelStrategy = lgr.MemoryLow.Channels[channelIndex].Strategy;
            switch (channelStrategy)
            {
                case 0x00:  //LS_STRAT
                case 0x07:  //RC_STRAT
                    return new GPS_NotepadChannel_Pulse(lgr, channelIndex);
                    
                case 0x01:  //STD_RES
                    return new GPS_NotepadChannel_Pulse(lgr, channelIndex);

                case 0x03:  //LASTVAL_STRAT
                case 0x04:  //MEANAGTIME_STRAT
                case 0x06:  //AVERAGE_STRAT
                    return new GPS_NotepadChannel_Sample(lgr, channelIndex);

                case 0x02:  //PEAK_HOLD
                    bool moduloChannel = true;
                    // A peak-hold channel is treated as pulse unless notepad field 7 exists and
                    // does not begin with "/".
                    if (channelIndex < lgr.Notepad.ChannelLines.Count)
                    {
                        var lineDetails = lgr.Notepad.ChannelLines[channelIndex];
                        if (lineDetails.Fields.Count >= 8)
                        {
                            var field7 = lineDetails.Fields[7].Value;
                            if (field7.Length > 0)
                            {
                                moduloChannel = field7[0] == '/';
                            }
                            else
                                moduloChannel = true;
                        }                        
                    }

                    if (moduloChannel == false)
                    {
                        return new GPS_NotepadChannel_Sample(lgr, channelIndex);
                    }

                    return new GPS_NotepadChannel_Pulse(lgr, channelIndex);

                default:
                    // Unknown strategies stop channel creation instead of defaulting.
                    throw new Exception("Unsupported Channel Strategy: " + lgr.MemoryLow.Channels[channelIndex].Strategy);
            }
        }
    }
}
