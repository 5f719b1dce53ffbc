using System;
using System.IO;
using System.Xml;
using System.Xml.Schema;
using EcEniEngine;

namespace B
{
    /// <summary>
    /// Provides the schema sets that description files are validated against, read from the
    /// schema folder of the file access. Without schema files one empty set is given, so files are
    /// read without validation.
    /// </summary>
    public class b
    {
        public enum ajl
        {
            A
        }

        private static readonly b Instance = new b();

        public static b A()
        {
            return Instance;
        }

        public XmlSchemaSet[] A(ajl kind)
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
