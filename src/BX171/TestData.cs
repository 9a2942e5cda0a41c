/*
 * Decodes one 13-byte device frame into a timestamp, device state and density. ParseTestData reads
 * the fields in order and checks a CRC16 Modbus code. It returns null for a CRC mismatch or any
 * exception. The private constructor leaves that method as the only way to create an instance.
 */
using System;
using System.IO;
using System.Linq;
using Tako.CRC;

namespace BX171
{
    public class TestData
    {
        public static TestData ParseTestData(byte[] sourceBytes)
        {
            try
            {
                using (var ms = new MemoryStream(sourceBytes))
                {
                    using (var reader = new BinaryReader(ms))
                    {
                        // Byte 0, the start byte, is skipped unchecked.
                        reader.ReadByte();
                        // An impossible month, day or time makes the DateTime constructor throw,
                        // and the catch turns that into null.
                        var year = reader.ReadByte()+2000;
                        var month = reader.ReadByte();
                        var day = reader.ReadByte();
                        var hour = reader.ReadByte();
                        var min = reader.ReadByte();
                        var sec = reader.ReadByte();
                        DateTime dateTime = new DateTime(year,month,day,hour, min, sec);
                        var deviceState = (DeviceState) reader.ReadByte();
                        // Bytes 8 and 9 are read high byte first on any machine and divided by
                        // ten: 0x01 0x2C gives 300, so 30.0.
                        float desity = BitConverter.ToUInt16(
                            BitConverter.GetBytes(reader.ReadUInt16())
                                .Reverse()
                                .ToArray(), 0) / 10f;

                        // Bytes 10 and 11 are read low byte first and must equal the CRC of bytes
                        // 1 to 9.
                        ushort crc16 = reader.ReadUInt16();
                        CRCProviderBase crcProvider = new CRCManager().CreateCRCProvider(EnumCRCProvider.CRC16Modbus);
                        CRCStatus crcStatus = crcProvider.GetCRC(sourceBytes.Skip(1).Take(9).ToArray());
                        if (crc16 != crcStatus.CrcDecimal)//checking our CRC16 code       computation
                        {
                            return null;
                        }


                        return new TestData
                        {
                            DateTime = dateTime,
                            DeviceState = deviceState,
                            Desity = desity 
                        };

                    }
                }

            }
            catch (Exception)
            {
                return null;
            }
        }

        private TestData()
        {
        }

        public long Id { get; set; }

        public DateTime DateTime { get; set; }

        public DeviceState DeviceState { get; set; }

        public float Desity { get; set; }

    }
}
