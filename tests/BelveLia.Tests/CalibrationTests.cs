/*
 * Checks TELIDCalibValues on its two inputs. The first is an 84-byte reply whose status byte
 * decides whether GainValues is filled. The second is a calibration block of bytes that must
 * decode to a date, a mode, six floats and two customer IDs, or throw when it is short or its
 * first two bytes differ. Helpers build both inputs from known big-endian values, so each
 * assertion can name the exact number expected.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BelveLia.Calibration;
using Xunit;

namespace BelveLia.Tests
{
    public class CalibrationTests
    {
        /// <summary>
        /// Writes the most significant byte first: for 0x0102030405060700 it writes 01 02 03 04 05
        /// 06 07 00 at offset to offset+7.
        /// </summary>
        private static void PutBigEndian(byte[] reply, int offset, ulong value)
        {
            for (int i = 0; i < 8; i++)
            {
                reply[offset + i] = (byte)(value >> (56 - 8 * i));
            }
        }

        internal static byte[] CalibReply(byte status)
        {
            // Status at 0, gain data at 4: Gain, ZeroValue, MinValue, MaxValue1, MaxValue2, MaxValue3; linearity after.
            byte[] reply = new byte[84];
            reply[0] = status;
            for (int slot = 0; slot < 6; slot++)
            {
                // Slot i holds 0x0102030405060700 + i, so slot 0 (Gain) ends in 00 and slot 5
                // (MaxValue3) ends in 05. The slots start at offsets 4, 12, …, 44, so the last
                // byte written is 51.
                PutBigEndian(reply, 4 + 8 * slot, 0x0102030405060700UL + (ulong)slot);
            }
            return reply;
        }

        [Fact]
        public void CalibrationReplyWithStatusZeroGivesTheFiveGainValues()
        {
            CalibGainValues gain = new TELIDCalibValues(CalibReply(0)).GainValues;

            Assert.NotNull(gain);
            Assert.Equal(0x0102030405060700L, gain.Gain);
            Assert.Equal(0x0102030405060701UL, gain.ZeroValue);
            Assert.Equal(0x0102030405060702UL, gain.MinValue);
            Assert.Equal(0x0102030405060703UL, gain.MaxValue1);
            // Slot 4, ending in 04, is not asserted, and MaxValue3 comes from slot 5.
            Assert.Equal(0x0102030405060705UL, gain.MaxValue3);
        }

        [Fact]
        public void CalibrationReplyWithErrorStatusLeavesGainValuesNull()
        {
            // A nonzero status, here 1, is expected to leave GainValues null rather than throw.
            Assert.Null(new TELIDCalibValues(CalibReply(1)).GainValues);
        }

        private static List<byte> CalibBlock()
        {
            // Unit hPa, absolute sensor, 0x1A85 = 2013-05-01 mode PA, then big-endian floats and the customer IDs.
            List<byte> block = new List<byte> { 4, 1, 0x1A, 0x85 };
            foreach (float value in new[] { 300f, 1100f, -20f, 70f, 1.5f, -0.25f })
            {
                // BitConverter gives machine-order bytes, and reversing them gives big-endian on a
                // little-endian machine. The block then holds 4 header bytes, 24 float bytes and 4
                // ID bytes, 32 in all.
                block.AddRange(BitConverter.GetBytes(value).Reverse());
            }
            block.AddRange(new byte[] { 0x12, 0x34, 0x56, 0x78 });
            return block;
        }

        [Fact]
        public void CalibrationBlockGivesItsValues()
        {
            TELIDCalibValues calib = new TELIDCalibValues(CalibBlock());

            Assert.Equal(new DateTime(2013, 5, 1), calib.CalibrationTime);
            Assert.Equal("PA", calib.CalibrationMode);
            Assert.Equal(new[] { 300f, 1100f, -20f, 70f, 1.5f, -0.25f }, new[] { calib.Pmin, calib.Pmax, calib.Tmin, calib.Tmax, calib.Amp, calib.Offset });
            Assert.Equal(new byte[] { 0x12, 0x34 }, calib.Cust_ID0);
            Assert.Equal(new byte[] { 0x56, 0x78 }, calib.Cust_ID1);
        }

        [Fact]
        public void CalibrationBlockThatIsShortOrOfAnotherSensorThrows()
        {
            // 31 bytes, one short of the full 32-byte block built above.
            List<byte> shortBlock = CalibBlock().GetRange(0, 31);
            List<byte> otherUnit = CalibBlock();
            otherUnit[0] = 3;
            List<byte> otherSensor = CalibBlock();
            otherSensor[1] = 3;

            // Assert.Throws passes only for the exact type Exception, not for a subclass of it.
            Assert.Throws<Exception>(() => new TELIDCalibValues(shortBlock));
            Assert.Throws<Exception>(() => new TELIDCalibValues(otherUnit));
            Assert.Throws<Exception>(() => new TELIDCalibValues(otherSensor));
        }
    }
}
