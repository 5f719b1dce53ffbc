/*
 * Converts a six-byte tag array to and from an integer and a space-separated hex text. Each method
 * returns early, with no effect, an empty text or null, when AssertArgument returns true for its
 * check.
 */
using System;
using Localization;

namespace App.Engine.Codec
{
    class TransitionKind
    {
        /// <summary>
        /// Transform integer to Token
        /// </summary>
        /// <param name="tagValue"></param>
        /// <param name="Tag"></param>
        public static void Encode(uint tagValue, byte[] Tag)
        {
            if (EcResources.Logger.InternalError.AssertArgument(Tag != null && Tag.Length == 6,
                Messages.ErrTagLength()))
            {
                return;
            }

            // Only bytes 0, 4 and 5 are written, and bits above the low 16 of tagValue are
            // dropped; 0x1234 gives Tag[4]=0x12 and Tag[5]=0x34.
            Tag[0] = 0x02;
            Tag[4] = (byte)((tagValue & 0xFF00u) >> 8);
            Tag[5] = (byte)(tagValue & 0xFFu);
        }

        /// <param name="Tag"></param>
        /// <returns></returns>
        public static string Decode(byte[] Tag)
        {
            if (EcResources.Logger.InternalError.AssertArgument(Tag != null && Tag.Length == 6,
                Messages.ErrTagLength()))
            {
                return Messages.EmptyText();
            }

            return string.Format(Messages.FmtTag(), Tag[0], Tag[1], Tag[2], Tag[3], Tag[4], Tag[5]);
        }

        /// <param name="Gm"></param>
        /// <returns></returns>
        public static byte[] Parse(string Gm)
        {
            if (EcResources.Logger.InternalError.AssertArgument(
                !string.IsNullOrEmpty(Gm),
                Messages.ErrTagEmpty()
                )) return null;

            byte[] Tag = new byte[6];
            // At most six space-separated hex pieces are used. An unparsable piece leaves its byte
            // 0, and "1FF" keeps only 0xFF.
            string[] Rslt = Gm.Split(' ');

            for (int i = 0; i < Rslt.Length && i < Tag.Length; i++)
            {
                uint vl = 0;
                if (uint.TryParse(Rslt[i], System.Globalization.NumberStyles.AllowHexSpecifier, null, out vl))
                {
                    Tag[i] = (byte)vl;
                }
            }

            return Tag;
        }
    }
}
