/*
 * Typed accessors for pressure-control settings. ModuloPressureControl reads four limit values
 * from a block at 0xFBF1 to 0xFBFA. ModuloSettings reads and writes flags and single-byte settings
 * at fixed addresses through the inherited TableByteEditor helpers. Neither class keeps state of
 * its own: every property goes straight to the bytes of the table given at construction.
 */
namespace JALVOLIO.GPS.Types
{
    using JALVOLIO.Utils;
    /// <summary>
    /// Read-only view: two floats at 0xFBF1 and 0xFBF5, four bytes apart, then two bytes at 0xFBF9
    /// and 0xFBFA right after the second float.
    /// </summary>
    public class ModuloPressureControl : TableByteEditor
    {
        public ModuloPressureControl(TableBase table, ushort startAddress)
            : base(table, startAddress)
        {
        }

        public float Fmax
        {
            get
            {
                return GetFloat(0xFBF1, true);
            }
        }

        public float Fmin
        {
            get
            {
                return GetFloat(0xFBF5, true);
            }
        }

        /// <summary>
        /// Pmax and Pmin are whole bytes with no setter, unlike the writable pressure range bytes
        /// in ModuloSettings.
        /// </summary>
        public byte Pmax
        {
            get
            {
                return GetByte(0xFBF9, 0, 255);
            }
        }

        public byte Pmin
        {
            get
            {
                return GetByte(0xFBFA, 0, 255);
            }
        }
    }

    /// <summary>
    /// Groups the profile and control switches in byte 0x95 (bits 1, 3, 4 and 7), single-byte
    /// levels and timings in 0x1C0 to 0x1CB, and the QCL flags in bits 0 and 4 of 0x1D6.
    /// </summary>
    public class ModuloSettings : TableByteEditor
    {
        public ModuloSettings(TableBase table, ushort startAddress)
            : base(table, startAddress)
        {
        }

        public bool FlowProfile
        {
            get
            {
                return GetBool(0x95, 1);
            }
            set
            {
                SetBool(0x95, 1, value);
            }
        }

        public bool StartProfiling
        {
            get
            {
                return GetBool(0x95, 3);
            }
            set
            {
                SetBool(0x95, 3, value);
            }
        }

        public bool UseControlProfile
        {
            get
            {
                return GetBool(0x95, 4);
            }
            set
            {
                SetBool(0x95, 4, value);
            }
        }

        public bool EnablePressureControl
        {
            get
            {
                return GetBool(0x95, 7);
            }
            set
            {
                SetBool(0x95, 7, value);
            }
        }

        /// <summary>
        /// The hysteresis byte at 0x1C0 comes just before the threshold byte at 0x1C1; both use the
        /// full 0 to 255 mask.
        /// </summary>
        public byte ReservoirPressureThresholdHysteresis
        {
            get
            {
                return GetByte(0x01C0, 0, 255);
            }
            set
            {
                SetByte(0x01C0, 0, 255, value);
            }
        }

        public byte ReservoirPressureThreshold
        {
            get
            {
                return GetByte(0x01C1, 0, 255);
            }
            set
            {
                SetByte(0x01C1, 0, 255, value);
            }
        }

        /// <summary>
        /// QCLActive and QCLAdaptive share byte 0x1D6, using bits 0 and 4.
        /// </summary>
        public bool QCLActive
        {
            get
            {
                return GetBool(0x01D6, 0);
            }
            set
            {
                SetBool(0x01D6, 0, value);
            }
        }

        public bool QCLAdaptive
        {
            get
            {
                return GetBool(0x01D6, 4);
            }
            set
            {
                SetBool(0x01D6, 4, value);
            }
        }

        /// <summary>
        /// Bytes 0x1C5 to 0x1CB run in order: low point count, max and min pressure, gain targets
        /// for increase and decrease, low point timeout and pump-on time. Each is a whole byte.
        /// </summary>
        public byte QCLNumLowPoints
        {
            get
            {
                return GetByte(0x01C5, 0, 255);
            }
            set
            {
                SetByte(0x01C5, 0, 255, value);
            }
        }

        public byte MaxPressureInControlRange
        {
            get
            {
                return GetByte(0x01C6, 0, 255);
            }
            set
            {
                SetByte(0x01C6, 0, 255, value);
            }
        }

        public byte MinPressureInControlRange
        {
            get
            {
                return GetByte(0x01C7, 0, 255);
            }
            set
            {
                SetByte(0x01C7, 0, 255, value);
            }
        }

        public byte QCLGainTargetInc
        {
            get
            {
                return GetByte(0x01C8, 0, 255);
            }
            set
            {
                SetByte(0x01C8, 0, 255, value);
            }
        }

        public byte QCLGainTargetDec
        {
            get
            {
                return GetByte(0x01C9, 0, 255);
            }
            set
            {
                SetByte(0x01C9, 0, 255, value);
            }
        }

        public byte LowPointTimout
        {
            get
            {
                return GetByte(0x01CA, 0, 255);
            }
            set
            {
                SetByte(0x01CA, 0, 255, value);
            }
        }

        public byte MaxPumpOnTime
        {
            get
            {
                return GetByte(0x01CB, 0, 255);
            }
            set
            {
                SetByte(0x01CB, 0, 255, value);
            }
        }
    }
}
