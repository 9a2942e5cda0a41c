// Stand-in for the Tako.CRC library, which no package registry here serves:
// only the members BX171 calls, computing the real CRC-16/MODBUS.
using System;

namespace Tako.CRC
{
    public enum EnumCRCProvider
    {
        CRC16Modbus
    }

    public class CRCStatus
    {
        public ushort CrcDecimal { get; set; }
    }

    public abstract class CRCProviderBase
    {
        public abstract CRCStatus GetCRC(byte[] bytes);
    }

    public class CRCManager
    {
        public CRCProviderBase CreateCRCProvider(EnumCRCProvider provider)
        {
            switch (provider)
            {
                case EnumCRCProvider.CRC16Modbus:
                    return new Crc16ModbusProvider();
                default:
                    throw new ArgumentOutOfRangeException(nameof(provider));
            }
        }

        private class Crc16ModbusProvider : CRCProviderBase
        {
            public override CRCStatus GetCRC(byte[] bytes)
            {
                ushort crc = 0xFFFF;
                foreach (var b in bytes)
                {
                    crc ^= b;
                    for (var bit = 0; bit < 8; bit++)
                    {
                        crc = (crc & 1) != 0 ? (ushort)((crc >> 1) ^ 0xA001) : (ushort)(crc >> 1);
                    }
                }

                return new CRCStatus { CrcDecimal = crc };
            }
        }
    }
}
