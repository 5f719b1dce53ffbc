/*
 * Converts six-byte MAC addresses between byte arrays and text, and builds a default address from
 * a physical address. Each method returns early when InternalError.AssertArgument returns true for
 * a bad argument: the generator writes nothing, the formatter returns a fallback string and the
 * parser returns null.
 */
namespace EcEniEngine
{
    using System;
    using System.Globalization;
    using EcResources.Logger;
    using za;

    public class EcEoEHelper
    {
        #region EcEoEHelper Members

        public static void GenerateDefaultMacAddress(uint physAddr, byte[] macAddress)
        {
            if (InternalError.AssertArgument(macAddress != null && macAddress.Length == 6,
                aoq.mu()))
                return;

            // Byte 0 becomes 0x02, a locally administered unicast address, and bytes 1 to 3 keep
            // whatever the caller's array held.
            macAddress[0] = 0x02;
            // Only the low 16 bits of physAddr are used: 0x51234 gives bytes 4 and 5 the values
            // 0x12 and 0x34.
            macAddress[4] = (byte)((physAddr & 0xff00) >> 8);
            macAddress[5] = (byte)(physAddr & 0xff);
        }

        public static string MacAddressToString(byte[] macAddress)
        {
            if (InternalError.AssertArgument(macAddress != null && macAddress.Length == 6,
                aoq.mu()))
                return aoq.d();

            return String.Format(aoq.mV(),
                macAddress[0],
                macAddress[1],
                macAddress[2],
                macAddress[3],
                macAddress[4],
                macAddress[5]);
        }

        public static byte[] MacAddressFromString(string macAddressAsString)
        {
            if (InternalError.AssertArgument(!String.IsNullOrEmpty(macAddressAsString),
                aoq.mv()))
                return null;

            var retVal = new byte[6];
            string[] bytesAsString = macAddressAsString.Split(' ');

            uint value;
            // Tokens past the sixth are ignored; fewer leaves the trailing bytes at 0.
            for (int i = 0; i < bytesAsString.Length && i < retVal.Length; i++)
            {

                if (UInt32.TryParse(bytesAsString[i], NumberStyles.AllowHexSpecifier, null, out value))
                {
                    // The cast keeps the low byte, so token 1FF stores 0xFF. Unparseable tokens,
                    // including the empty tokens from adjacent spaces, leave their byte at 0.
                    retVal[i] = (byte)value;
                }
            }
            return retVal;
        }
        #endregion
    }
}
