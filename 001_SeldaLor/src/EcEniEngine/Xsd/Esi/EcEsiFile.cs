using System.IO;
using System.Text;
using System.Xml;
using EcEniEngine.Xml.Esi;

namespace EcEniEngine.Xsd.Esi
{
    /// <summary>
    /// Writes slave descriptions as ESI files.
    /// </summary>
    public class EcEsiFile
    {
        /// <summary>
        /// Writes the description of the slave to the stream as an ESI document.
        /// </summary>
        public bool Save(EcEsiConfigSlave slave, Stream stream, bool noRuntimeIgnoredObj, bool indent)
        {
            if (EcResources.Logger.InternalError.AssertArgument(slave != null && stream != null, "slave or stream is null"))
            {
                return false;
            }

            var converter = new EniImport.EsiXsdConverter();
            converter.ConvertSlaves(new EcEsiConfigSlave[] { slave }, noRuntimeIgnoredObj);
            byte[] bytes = converter.SerializeDocument(false);
            if (bytes == null)
            {
                return false;
            }

            if (indent)
            {
                var document = new XmlDocument();
                using (var input = new MemoryStream(bytes))
                {
                    document.Load(input);
                }
                var settings = new XmlWriterSettings { Indent = true, Encoding = new UTF8Encoding(false), CloseOutput = false };
                using (XmlWriter writer = XmlWriter.Create(stream, settings))
                {
                    document.Save(writer);
                }
                return true;
            }

            stream.Write(bytes, 0, bytes.Length);
            return true;
        }
    }
}
