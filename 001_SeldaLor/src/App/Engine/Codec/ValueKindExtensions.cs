/*
 * Maps Direction values to and from text: ToXmlValue gives a message string for Second, Third or
 * any other value, and ParseValueKind turns a number into a Direction.
 */
#pragma warning disable 1591
namespace App.Engine.Codec
{
    using Topology;

    internal static class ValueKindExtensions
    {
        public static string ToXmlValue(this Direction TheType)
        {
            switch (TheType)
            {
                case Direction.Second:
                    return global::Localization.Messages.so();
                case Direction.Third:
                    return global::Localization.Messages.sP();
                default:
                    return global::Localization.Messages.S();
            }
        }
        
        /// <summary>
        /// The receiver is ignored; only 402 gives Second and 5001 gives Third, and any other
        /// number gives First.
        /// </summary>
        public static Direction ParseValueKind(this Direction TheType, string Src)
        {
            Direction retVal = Direction.First;
            switch (EniFileWriter.ParseUInt32(Src, null, null))
            {
                case 402:
                    retVal = Direction.Second;
                    break;
                case 5001:
                    retVal = Direction.Third;
                    break;
            }
            return retVal;
        }
    }
}
