/*
 * Converts objects to text made of the type name, a separator from Localization.Messages.Fe() and
 * the XML, and back again; it also hashes objects through that text. Serialize and Deserialize
 * both go through GetSerializer, which keeps one XmlSerializer per type name in a list on the
 * lazily created singleton. OnInit fills that list for a fixed set of configuration types when
 * Instance is first read. For a name not yet cached, Deserialize resolves the type through
 * ResolveType before it builds a serializer.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Serialization;
using SeldaLor.UpgradeV30.SeldaLor;
using EcResources.Logger;
using EcSlaveCfgSettings = SeldaLor.EcSlaveCfgSettings;

namespace Topology
{
    /// <summary>
    /// A simple class serializing/deserializing XML with an internal cache.
    /// Cached serializers make sure we can recreate an instance quickly.
    /// </summary>
    class DummyXmlUtils
    {
        /// <summary>
        /// Searched linearly by Name. Entries are only ever added, so the list grows by one for
        /// each distinct type name seen.
        /// </summary>
        private readonly List<DummyxmlSerializerData> cache = new List<DummyxmlSerializerData>();

        private static DummyXmlUtils instance;
        public static DummyXmlUtils Instance
        {
            get
            {
                return instance ?? (instance = new DummyXmlUtils());
            }
        }

        private DummyXmlUtils()
        {
            OnInit();
        }

        #region Serialization/Deserialization

        /// <summary>
        /// Returns null when no serializer could be built for o's runtime type. o must not be null,
        /// because GetType is called on it first.
        /// </summary>
        public string Serialize(object o)
        {
            XmlSerializer serializer = GetSerializer(o.GetType());
            if (serializer == null)
            {
                return null;
            }

            using (StringWriter w = new StringWriter())
            {
                serializer.Serialize(w, o);
                // The runtime type's full name leads the text so that a serializer can be found
                // again from the text alone. For a UInt32, the result starts with System.UInt32,
                // then the separator, then the XML.
                return o.GetType().FullName + Localization.Messages.Fe() + w.ToString();
            }
        }

        /// <summary>
        /// Everything before the first ';' is taken as the type name and everything after it as the
        /// XML. If there is no ';', IndexOf returns -1 and Substring throws
        /// ArgumentOutOfRangeException.
        /// </summary>
        public object Deserialize(string o)
        {
            string type = o.Substring(0, o.IndexOf(';'));
            string xml = o.Substring(o.IndexOf(';') + 1);
            XmlSerializer serializer = GetSerializer(type);
            using (StringReader r = new StringReader(xml))
                return serializer.Deserialize(r);
        }

        #endregion

        #region Serializers

        /// <summary>
        /// Runs from the private constructor. A type whose serializer fails to build is logged
        /// inside GetSerializer, and the loop goes on with the next type.
        /// </summary>
        public void OnInit()
        {
            List<Type> predefinedTypes = new List<Type>
                                 {
                                     typeof (String),
                                     typeof (Boolean),
                                     typeof (UInt32),
                                     typeof (EcConfiguration.ECATConfiguration),
                                     typeof (EcDeviceCfgSettings.DeviceSettings),
                                     typeof (EcDevice.ConfigDisabledSlave),
                                     typeof (EcDevice.ConfigEsiCache),
                                     typeof (EcDevice.ConfigDevice),
                                     typeof (EcSlave.ConfigSlave),
                                     typeof (EcTree.ConfigEntry),
                                     typeof (EcDeviceCfgGroups.Group),
                                     typeof (EcDeviceCfgTraceData.Variable),
                                     typeof (EcSlaveCfgSettings.SlaveSettings),
                                     typeof (EcSlaveCfgCoe.InitCmd),
                                     typeof (EcSlaveCfgPdo.Pdo),
                                     typeof (EcSlaveCfgPdo.PdoEntry),
                                     typeof(EcSlaveCfgAoe.InitCmd),
                                     typeof(EcSlaveCfgDc.DcSettings2),
                                     typeof(EcSlaveCfgEoe.EoeSettings),
                                     typeof(EcSlaveCfgMdp.MdpSettings),
                                 };
            foreach (Type type in predefinedTypes)
            {
                GetSerializer(type);
            }
        }

        public XmlSerializer GetSerializer(Type type)
        {
            try
            {
                DummyxmlSerializerData serializerData = cache.FirstOrDefault(data => data.Name.Equals(type.FullName));
                if (serializerData != null)
                {
                    return serializerData.Serializer;
                }
                // EcDefaultSettings.UseSgenXmlSerializers chooses between the XmlSerializer(Type)
                // constructor and XmlSerializer.FromTypes. FromTypes returns one serializer per
                // array entry, so [0] is the serializer for this single type.
                XmlSerializer xmlSerializer = EcDefaultSettings.UseSgenXmlSerializers
                                     ? new XmlSerializer(type)
                                     : XmlSerializer.FromTypes(new[]
                                                              {
                                                                  type
                                                              })[0];
                cache.Add(new DummyxmlSerializerData
                             {
                                 Name = type.FullName,
                                 Serializer = xmlSerializer
                             });
                return xmlSerializer;
            }
            catch (Exception ex)
            {
                // Any failure while building a serializer is logged and turned into null, which
                // Serialize passes back to its own caller.
                LogManager.GlobalLogger.LogException(Localization.Messages.JV(), ex);
                return null;
            }
        }

        /// <summary>
        /// Counterpart of the Type overload, starting from a name instead of a type. It has no
        /// try/catch, so an error while building the serializer reaches the caller.
        /// </summary>
        private XmlSerializer GetSerializer(string typeName)
        {
            DummyxmlSerializerData serializerData = cache.FirstOrDefault(data => data.Name.Equals(typeName));
            if (serializerData != null)
            {
                return serializerData.Serializer;
            }
            // ResolveType returns an instance rather than a Type, so the serializer is built for
            // instance.GetType(). The entry is cached under the name as given, which need not
            // equal that type's FullName.
            object instance = ResolveType(typeName);
            if (instance == null)
            {
                return null;
            }
            XmlSerializer xmlSerializer2 = EcDefaultSettings.UseSgenXmlSerializers
                                  ? new XmlSerializer(instance.GetType())
                                  : XmlSerializer.FromTypes(new[]
                                                           {
                                                               instance.GetType()
                                                           })[0];
            cache.Add(new DummyxmlSerializerData
                         {
                             Name = typeName,
                             Serializer = xmlSerializer2
                         });
            return xmlSerializer2;
        }

        /// <summary>
        /// A name matched by one of the checks returns a boxed default value, a string or an empty
        /// byte array, and the caller builds a serializer for that value's runtime type; for
        /// example, the first match returns 0u, so GetType() gives UInt32. Any other name goes to
        /// CreateInstance, which searches only the executing assembly and returns null when the
        /// type is not found there.
        /// </summary>
        internal static object ResolveType(string typeName)
        {
            if (typeName.Equals(Localization.Messages.VH()))
            {
                return 0u;
            }
            if (typeName.Equals(Localization.Messages.Vh()))
            {
                return (ushort)0;
            }
            if (typeName.Equals(Localization.Messages.UK()))
            {
                return (byte)0;
            }
            if (typeName.Equals(Localization.Messages.VI()))
            {
                return (short)0;
            }
            if (typeName.Equals(Localization.Messages.Vi()))
            {
                return 0;
            }
            if (typeName.Equals(Localization.Messages.VJ()))
            {
                return false;
            }
            if (typeName.Equals(Localization.Messages.Jv()))
            {
                return Localization.Messages.N();
            }
            if (typeName.Equals(Localization.Messages.JW()))
            {
                return new byte[0];
            }
            return Assembly.GetExecutingAssembly().CreateInstance(typeName);
        }
        #endregion

        #region Hash code for objects

        /// <summary>
        /// Returns null without serializing when the assertion call reports true for the null
        /// check. Otherwise the hash covers the full serialized text, type name included.
        /// </summary>
        public static string Hash(object o)
        {
            if (EcResources.Logger.InternalError.AssertArgument(o != null, Localization.Messages.JY()))
            {
                return null;
            }

            return EcEniEngine.EcHash.Compute(Instance.Serialize(o));
        }

        #endregion

        /// <summary>
        /// Cache entry pairing a lookup name with its serializer; ToString shows the name.
        /// </summary>
        private class DummyxmlSerializerData
        {
            public string Name { get; set; }
            public XmlSerializer Serializer { get; set; }

            public override string ToString()
            {
                return Name;
            }
        }
    }
}
