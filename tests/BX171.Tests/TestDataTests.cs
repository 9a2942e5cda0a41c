/*
 * xUnit tests for TestData.ParseTestData on 13-byte records: a good record must parse, and a
 * record with a changed data byte or an impossible month must give null.
 */
using System;
using Xunit;

namespace BX171.Tests
{
    public class TestDataTests
    {
        // 13-байтовая запись прибора; 3c be - CRC-16/MODBUS байтов 1..9, младший байт первым
        private static byte[] GoodRecord() =>
            new byte[] { 0x7c, 0x1a, 0x0c, 0x0a, 0x15, 0x22, 0x1b, 0x01, 0x04, 0xd2, 0x3c, 0xbe, 0x7e };

        [Fact]
        public void ParsesRecord()
        {
            var testData = TestData.ParseTestData(GoodRecord());

            Assert.NotNull(testData);
            // Bytes 1 to 6 are 26, 12, 10, 21, 34, 27, byte 7 equals 高报's enum value 1, and bytes
            // 8 and 9 make 0x04d2, which is 1234.
            Assert.Equal(new DateTime(2026, 12, 10, 21, 34, 27), testData.DateTime);
            Assert.Equal(DeviceState.高报, testData.DeviceState);
            Assert.Equal(123.4f, testData.Desity);
        }

        [Fact]
        public void RejectsBadRecords()
        {
            var changedByte = GoodRecord();
            // Byte 9 lies inside the CRC-covered range, but the stored CRC bytes stay as they
            // were.
            changedByte[9] = 0xd3;
            Assert.Null(TestData.ParseTestData(changedByte));

            // Byte 2 is 0x0d, month 13, and the CRC bytes differ from the good record's.
            var month13 = new byte[] { 0x7c, 0x1a, 0x0d, 0x0a, 0x15, 0x22, 0x1b, 0x01, 0x04, 0xd2, 0xfd, 0x72, 0x7e };
            Assert.Null(TestData.ParseTestData(month13));
        }
    }
}
