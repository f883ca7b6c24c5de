/*
 * Stream helpers that write a C6_DataSendTime as four single bytes and read them back in the same
 * order: period, option, hour, minute.
 */
using System.IO;

namespace JALVOLIO.Cello6
{
    public static class C6_DataSendTimeExtensions
    {
        /// <summary>Four bytes: period, option, hour, minute.</summary>
        public static void WriteC6DataSendTime(this Stream stream, C6_DataSendTime time)
        {
            stream.WriteByte((byte)time.Period);
            stream.WriteByte((byte)time.Option);
            stream.WriteByte((byte)time.Hour);
            stream.WriteByte((byte)time.Minute);
        }

        public static C6_DataSendTime ReadC6DataSendTime(this Stream stream)
        {
            var period = (C6_DataSendPeriod)stream.ReadByte();
            int option = stream.ReadByte();
            int hour = stream.ReadByte();
            // At the end of the stream ReadByte returns -1, and that value reaches the constructor
            // unchanged.
            return new C6_DataSendTime(period, option, hour, stream.ReadByte());
        }
    }
}
