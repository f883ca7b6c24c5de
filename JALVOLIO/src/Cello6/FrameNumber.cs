/*
 * Supplies the frame number written into Cello6 packets; the value is 0xC000 for every instance,
 * as nothing here changes it.
 */
namespace JALVOLIO.Cello6
{
    class FrameNumber
    {
        ushort number;

        public FrameNumber()
        {
            number = 0xC000;
        }

        #region Properties
        
        public ushort Value
        {
            get { return number; }
        }
        
        #endregion
    }
}
