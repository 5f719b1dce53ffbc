using System;
using System.Net.Sockets;

namespace EcEniEngine
{
    public class EcAoEHelper
    {
        /// <summary>
        /// Generates a default AmsNetId using a physical address.
        /// </summary>
        /// <param name="physAddr">16 bit EtherCAT address of a slave</param>
        /// <returns>an AmsNetId</returns>
        public static byte[] GenerateDefaultNetId(UInt32 physAddr)
        {
            // The first four bytes are fixed at 1; the last two hold the slave address in
            // big-endian order.
            byte[] AmsNetIdDev = new byte[6];
            AmsNetIdDev[0] = 1;
            AmsNetIdDev[1] = 1; 
            AmsNetIdDev[2] = 1;
            AmsNetIdDev[3] = 1;
            // Only the low 16 bits of physAddr are used; for example 0x03E9 gives 1.1.1.1.3.233.
            AmsNetIdDev[4] = (byte)((physAddr & 0xFF00) >> 8);
            AmsNetIdDev[5] = (byte)(physAddr & 0x00FF);

            return AmsNetIdDev;
        }


    }
}
