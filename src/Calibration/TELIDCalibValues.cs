/*
 * Decodes a TELID calibration block into pressure and temperature ranges, amplitude and offset, a
 * calibration date and mode, and two two-byte customer IDs. The list constructor checks the
 * header, unpacks the date word, splits off the trailing four ID bytes, then reads six big-endian
 * floats. The parameterless constructor gives zeroed, empty values.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace BelveLia.Calibration
{
    public partial class TELIDCalibValues
    {
        public DateTime CalibrationTime;
        /// <summary>
        /// Set from the low two bits of the packed date word: 0 PR, 1 PA, 2 PAA, 3 AUX.
        /// </summary>
        public string CalibrationMode;

        public float Pmin;
        public float Pmax;
        public float Tmin;
        public float Tmax;

        public float Amp;
        public float Offset;

        /// <summary>
        /// Copies of the last four input bytes: Cust_ID0 gets the first pair and Cust_ID1 the final
        /// pair, each in input order.
        /// </summary>
        public List<byte> Cust_ID0;
        public List<byte> Cust_ID1;

        public TELIDCalibValues()
        {
            ////Dummy Values
            CalibrationTime = new DateTime();
            CalibrationMode = "";
            Pmin = Pmax = 0;
            Tmin = Tmax = 0;
            Amp = 0;
            Offset = 0;
            Cust_ID0 = new List<byte>();
            Cust_ID1 = new List<byte>();
        }

        /// <summary>
        /// RemoveRange and Reverse both change the caller's list, leaving it four bytes shorter
        /// and, on little-endian hosts, reversed.
        /// </summary>
        public TELIDCalibValues(List<byte> _calibBytes)
        {
            if (_calibBytes.Count < 32)
            {
                throw new Exception("Not enough calibration bytes");
            }

            //// Byte 0 : Physical Unit
            //// 4 => hPa
            if (_calibBytes[0] != 4)
            {
                throw new Exception("Error Phy.Groß calib");
            }

            //// Byte 1 : Sensortyp
            //// 1 => PRESSURE_SENSORTYPE_ABSOLUTE
            //// 2 => PRESSURE_SENSORTYPE_GAGE
            if (_calibBytes[1] != 1 && _calibBytes[1] != 2)
            {
                throw new Exception("Error Sensor Typ Calib");
            }

            //// Byte 2-3 : Date, CalibMode
            UInt16 dateCalib = (UInt16)(_calibBytes[2] * 256 + _calibBytes[3]);
            // The date word is read big-endian: bits 15-11 are years after 2010, bits 10-7 the
            // month, bits 6-2 the day and bits 1-0 the mode. For example, bytes 0x29 0xD5 give
            // 0x29D5, which is 2015-03-21 with mode 1 (PA). A month or day of zero makes the
            // DateTime constructor throw.
            CalibrationTime = new DateTime(((dateCalib & 0xF800) >> 11) + 2010, ((dateCalib & 0x0780) >> 7), ((dateCalib & 0x7C) >> 2));
            switch (dateCalib & 0x3)
            {
                case 0:
                    CalibrationMode = "PR";
                    break;
                case 1:
                    CalibrationMode = "PA";
                    break;
                case 2:
                    CalibrationMode = "PAA";
                    break;
                case 3:
                    CalibrationMode = "AUX";
                    break;
                default:
                    CalibrationMode = "X";
                    break;
            }

            //// Cust_ID0 bzw Cust_ID1
            //// 16 Bit im INT32
            //// Byte 28-29 & 30-31
            Cust_ID0 = _calibBytes.GetRange(_calibBytes.Count - 4, 2);
            Cust_ID1 = _calibBytes.GetRange(_calibBytes.Count - 2, 2);
            _calibBytes.RemoveRange(_calibBytes.Count - 4, 4);

            ////Userspace: LittleEndian, IEEEE 754
            ////Telid: MSB (not LittleEndian)
            if (BitConverter.IsLittleEndian)
            {
                // Reversing puts each big-endian float into host order but also flips the field
                // order. For a 32-byte input, Offset then comes from original bytes 24-27, Amp
                // from 20-23, Tmax from 16-19, Tmin from 12-15, Pmax from 8-11 and Pmin from 4-7.
                _calibBytes.Reverse();
            }

            Offset = BitConverter.ToSingle(_calibBytes.GetRange(0, 4).ToArray(), 0);
            Amp = BitConverter.ToSingle(_calibBytes.GetRange(4, 4).ToArray(), 0);

            Tmax = BitConverter.ToSingle(_calibBytes.GetRange(8, 4).ToArray(), 0);
            Tmin = BitConverter.ToSingle(_calibBytes.GetRange(12, 4).ToArray(), 0);

            Pmax = BitConverter.ToSingle(_calibBytes.GetRange(16, 4).ToArray(), 0);
            Pmin = BitConverter.ToSingle(_calibBytes.GetRange(20, 4).ToArray(), 0);
        }
    }
}
