/*
 * Holds one InterChar entry and writes it as XML. WriteXml reads the settable properties in a
 * single pass, writes the byte arrays as hex strings and leaves out the optional parts that are
 * unset.
 */
using System.Xml;
using EcEniEngine;
using EcResources;
using Topology;
using Logger = EcResources.Logger;

namespace App.Outline
{
    internal class ValidationRecord
    {
        private byte[] InterCharFixe;
        
        private byte[] InterCharVar;
        
        private uint? InterCharPos;
        
        private EcValidateType Type;
        
        private bool? FullJustified;
        
        public byte[] Data
        {
            get { return InterCharFixe; }
            set { InterCharFixe = value; }
        }
        
        public byte[] Signature
        {
            get { return InterCharVar; }
            set { InterCharVar = value; }
        }
        
        public uint? Limit
        {
            get { return InterCharPos; }
            set { InterCharPos = value; }
        }
        
        public EcValidateType ValidateType
        {
            get { return Type; }
            set { Type = value; }
        }
        
        public bool? IsEnabled
        {
            get { return FullJustified; }
            set { FullJustified = value; }
        }
        
        public void WriteXml(XmlWriter aEnvolopeV3)
        {
            // When the assert call returns true, nothing is written.
            if (Logger.InternalError.AssertArgument(aEnvolopeV3 != null, Localization.Messages.WriterArgumentMessage()))
            {
                return;
            }

            aEnvolopeV3.WriteStartElement("InterChar");
            {
                // Type is omitted for the enum default. It precedes the child elements because
                // XmlWriter takes attributes only while the start tag is open.
                if (this.ValidateType != default(EcValidateType))
                {
                    EniFileWriter.WriteAttribute(aEnvolopeV3, "type", EcValidateTypeHelper.GetName(this.ValidateType));
                }
                
                EniFileWriter.WriteOptionalBoolean(aEnvolopeV3, "fullJustified", this.IsEnabled);
                
                // fixecontent is written every time. varcontent and position appear only when
                // Signature or Limit is set, and they keep this order.
                aEnvolopeV3.WriteElementString("fixecontent", EniFileWriter.ToHexString(this.Data));
                
                if ((this.Signature != null))
                {
                    aEnvolopeV3.WriteElementString("varcontent", EniFileWriter.ToHexString(this.Signature));
                }
                
                if ((this.Limit != null))
                {
                    // The nullable's ToString gives the plain decimal value, so 12 is written as
                    // "12".
                    aEnvolopeV3.WriteElementString("position", this.Limit.ToString());
                }
            }
            aEnvolopeV3.WriteEndElement();
        }
    }
}
