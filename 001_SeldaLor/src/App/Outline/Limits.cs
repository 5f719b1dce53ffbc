/*
 * Holds three unsigned limits, minimum, maximum and initial, and serializes them as one XML
 * element with three child elements whose names come from localized messages.
 */
using System;
using System.Xml;
namespace App.Outline
{
    // The MG_Timeouts element class
    internal class Limits
    {
        private UInt32 minimum;
        private UInt32 maximum;
        private UInt32 initial;

        public UInt32 Minimum()
        {
            return minimum;
        }

        public void Minimum(UInt32 value)
        {
            minimum = value;
        }

        public UInt32 Maximum()
        {
            return maximum;
        }

        public void Maximum(UInt32 value)
        {
            maximum = value;
        }

        public UInt32 Initial()
        {
            return initial;
        }

        public void Initial(UInt32 value)
        {
            initial = value;
        }

        public Limits()
        {
            Reset();
        }

        /// <summary>
        /// Restores the defaults. The constructor calls this, so a new instance starts with minimum
        /// 1, maximum 100 and initial 100 rather than all zeros.
        /// </summary>
        public void Reset()
        {
            Minimum(1);
            Maximum(100);
            Initial(100);
        }

        /// <summary>
        /// Children are written in the fixed order minimum, maximum, initial inside the limits
        /// element, each as plain decimal digits; for example, the defaults write "1", "100" and
        /// "100".
        /// </summary>
        public void WriteXml(XmlWriter writer)
        {
            writer.WriteStartElement(Localization.Messages.LimitsElement());

            writer.WriteElementString(Localization.Messages.MinimumElement(), Minimum().ToString());
            writer.WriteElementString(Localization.Messages.MaximumElement(), Maximum().ToString());
            writer.WriteElementString(Localization.Messages.InitialElement(), Initial().ToString());

            writer.WriteEndElement();
        }
    }
}
