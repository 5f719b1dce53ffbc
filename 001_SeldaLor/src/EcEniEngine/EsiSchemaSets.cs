using System;
using System.IO;
using System.Xml;
using System.Xml.Schema;

namespace EcEniEngine
{
    /// <summary>
    /// Provides the schema sets that description files are validated against, read from the
    /// schema folder of the file access. Without schema files one empty set is given, so files are
    /// read without validation.
    /// </summary>
    public class EsiSchemaSets
    {
        public enum SchemaKind
        {
            A
        }

        private static readonly EsiSchemaSets Instance = new EsiSchemaSets();

        public static EsiSchemaSets GetInstance()
        {
            return Instance;
        }

        public XmlSchemaSet[] GetSchemaSets(SchemaKind kind)
        {
            XmlSchemaSet set = new XmlSchemaSet();
            IEcDataIo io = EcEniFile.GlobalIoManager;
            string schemaPath = io != null ? io.GetSchemaPath() : null;
            if (!string.IsNullOrEmpty(schemaPath) && Directory.Exists(schemaPath))
            {
                foreach (string file in Directory.GetFiles(schemaPath, "*.xsd"))
                {
                    try
                    {
                        using (XmlReader reader = XmlReader.Create(file))
                        {
                            set.Add(null, reader);
                        }
                    }
                    catch (Exception e)
                    {
                        EcResources.Logger.LogManager.GlobalLogger.LogException(file, e);
                    }
                }
            }
            return new[] { set };
        }
    }
}
