using System.Collections.Generic;
using System.Linq;
using microsensys.DevTools;

namespace BelveLia.Calibration
{
    //Gain values
    public class CalibGainValues
    {
        public long Gain { get; set; }
        public ulong ZeroValue { get; set; }
        public ulong MinValue { get; set; }
        public ulong MaxValue1 { get; set; }
        public ulong MaxValue3 { get; set; }
    }

    //Linearity Correction factors
    public class CalibLMcfValues
    {
        public long Mcf0 { get; set; }
        public long Mcf1 { get; set; }
        public long Mcf2 { get; set; }
        public long Mcf3 { get; set; }
        public long Mcf4 { get; set; }
        public long Mcf5 { get; set; }
        public long Mcf6 { get; set; }
    }

    /// <summary>
    /// Calibration values
    /// </summary>
    public partial class TELIDCalibValues
    {
        //Gain Value Info
        public static int GAIN_STATUS_OFFSET { get; set; }
        public static int GAIN_STATUS_SIZE { get; set; }
        public static int GAIN_DATA_OFFSET { get; set; }
        public static int GAIN_DATA_SIZE { get; set; }

        //Linearity Correction FactorInfo
        public static int MCF_STATUS_OFFSET { get; set; }
        public static int MCF_STATUS_SIZE { get; set; }
        public static int MCF_DATA_OFFSET { get; set; }
        public static int MCF_DATA_SIZE { get; set; }


        /// <summary>
        /// Never set by this class.
        /// </summary>
        public TELIDCalibValues StructCalib { get; set; }
        public List<byte> DataCalib { get; set; }

        public CalibGainValues GainValues { get; set; }
        public CalibLMcfValues LMcfValues { get; set; }

        public TELIDCalibValues(byte[] _DataCalib)
        {
            // Sets the shared static layout values again on each construction; all instances share
            // them.
            this.SetParameters();

            this.DataCalib = new List<byte>(_DataCalib.Length);
            DataCalib.AddRange(_DataCalib);
            this.Determine_Gain_Values();
        }

        /// <summary>
        /// Layout of the reply: gain status byte at 0, gain data at 4 for 48 bytes, linearity
        /// status at 52, its data at 56 for 28 bytes.
        /// </summary>
        private void SetParameters()
        {
            GAIN_STATUS_OFFSET = 0;
            GAIN_STATUS_SIZE = 1;
            GAIN_DATA_OFFSET = 4;
            GAIN_DATA_SIZE = 48;

            MCF_STATUS_OFFSET = 52;
            MCF_STATUS_SIZE = 1;
            MCF_DATA_OFFSET = 56;
            MCF_DATA_SIZE = 28;
        }

        /// <summary>
        /// Determine and set all gain values into List<<b>byte</b>>
        /// </summary>
        /// <returns></returns>
        private bool Determine_Gain_Values()
        {
            List<byte> _data = new List<byte>();
            bool res = false;
            int totalSize = GAIN_STATUS_SIZE + GAIN_DATA_SIZE;

            // Gain values are filled only when the status byte is 0 and the reply has more than 49
            // bytes; otherwise GainValues stays null.
            if (((this.DataCalib[GAIN_STATUS_OFFSET]) == 0) && ((this.DataCalib.Count - 1) >= totalSize))
            {
                // GetRange(4, 48) needs at least 52 bytes, which the length check above does not
                // ensure.
                _data.AddRange(DataCalib.GetRange(GAIN_DATA_OFFSET, GAIN_DATA_SIZE));
                // Each value is 8 bytes read in host order and then swapped; the slot at 32 holds a
                // MaxValue2 that is not read.
                this.GainValues = new CalibGainValues
                {
                    Gain = System.BitConverter.ToInt64(_data.GetRange(0, 8).ToArray(), 0).Swap(),
                    ZeroValue = System.BitConverter.ToUInt64(_data.GetRange(8, 8).ToArray(), 0).Swap(),
                    MinValue = System.BitConverter.ToUInt64(_data.GetRange(16, 8).ToArray(), 0).Swap(),
                    MaxValue1 = System.BitConverter.ToUInt64(_data.GetRange(24, 8).ToArray(), 0).Swap(),
                    MaxValue3 = System.BitConverter.ToUInt64(_data.GetRange(40, 8).ToArray(), 0).Swap(),
                };
                res = true;
            }

            return res;
        }
    }
}
