using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Serialization;
using static SeldaLor.UpgradeV30.SeldaLor.EcConfiguration;
using static SeldaLor.UpgradeV30.SeldaLor.EcDevice;
using static SeldaLor.UpgradeV30.SeldaLor.EcDeviceCfgGroups;
using static SeldaLor.UpgradeV30.SeldaLor.EcDeviceCfgSettings;
using static SeldaLor.UpgradeV30.SeldaLor.EcDeviceCfgTraceData;
using EcEniEngine;
using EcResources.Logger;
using static SeldaLor.UpgradeV30.SeldaLor.EcSlave;
using static SeldaLor.UpgradeV30.SeldaLor.EcSlaveCfgAoe;
using static SeldaLor.UpgradeV30.SeldaLor.EcSlaveCfgCoe;
using static SeldaLor.UpgradeV30.SeldaLor.EcSlaveCfgDc;
using static SeldaLor.UpgradeV30.SeldaLor.EcSlaveCfgEoe;
using static SeldaLor.UpgradeV30.SeldaLor.EcSlaveCfgMdp;
using static SeldaLor.UpgradeV30.SeldaLor.EcSlaveCfgPdo;
using static SeldaLor.EcSlaveCfgSettings;
using static SeldaLor.UpgradeV30.SeldaLor.EcTree;

namespace SeldaLor.UpgradeV30.SeldaLor
{
    /// <summary>
    /// Provides methods to serialize objects (contains your parameter values, e.g. "voltageThreshold" or "trigonometric function wave form file")
    ///  "into" types needed by this application, so that they contain the correct index and subindex number
    /// </summary>
    public class EcTypeSerializer
    {
        /// <summary>
        /// Pairs a type's full name with its cached serializer; lookups match on that name string.
        /// </summary>
        class SerializerMap
        {
            public override string ToString()
            {
                return TypeName;
            }

            private string _typeName;

            public string TypeName
            {
                get
                {
                    return _typeName;
                }
                set
                {
                    _typeName = value;
                }
            }

            private XmlSerializer _serializer;

            public XmlSerializer Serializer
            {
                get
                {
                    return _serializer;
                }
                set
                {
                    _serializer = value;
                }
            }
        }


        private static EcTypeSerializer _instance;

        /// <summary>
        /// instance of this singleton-class
        /// </summary>
        public static EcTypeSerializer Instance
        {
            get
            {
                // The instance is created lazily without a lock, so two threads racing on first
                // use can each build one.
                return _instance ?? (_instance = new EcTypeSerializer());
            }
        }

        List<SerializerMap> _xmlSerMap = new List<SerializerMap>();
        /// <summary>
        /// Use static method Instance to get instance of this singleton-class
        /// </summary>
        private EcTypeSerializer()
        {
            LoadAllTypes();
        }

        /// <summary>
        ///  serializes the passed object to a string, only for types that have been loaded by the LoadAllTypes() method
        /// </summary>
        /// <param name="toSerialize"></param>
        /// <returns></returns>
        public string Serialize(Object toSerialize)
        {
            // Throws if toSerialize is null, and returns null if no serializer could be built for
            // its type.
            XmlSerializer serializer = SerializerFromType(toSerialize.GetType());
            if (serializer == null) return null;

            using (StringWriter sw = new StringWriter())
            {
                serializer.Serialize(sw, toSerialize);
                // The output is "<full type name>;<xml>", so that Deserialize can pick the right
                // serializer; the type name holds no ';', so the first ';' always splits the two
                // parts.
                return toSerialize.GetType().FullName + ";" + sw;
            }
        }

        /// <summary>
        /// deserializes the passed string to an object value, only for types that have been loaded by the LoadAllTypes() method
        /// otherwise the deserialization will fail, throws exception in that case
        /// the passed string must be a string object that was created by a former call of Serialize().
        /// </summary>
        /// <param name="toDeserialize">string created by Serialize method, must include the also generated type-definition</param>
        /// <returns>the deserialized object</returns>
        public Object Deserialize(string toDeserialize)
        {
            // Relies on the "<type>;" prefix from Serialize; a string without ';' throws here.
            string typeName = toDeserialize.Substring(0, toDeserialize.IndexOf(';'));
            string serializedObject = toDeserialize.Substring(toDeserialize.IndexOf(';') + 1);
            // The lookup is by name, so serializers built earlier by LoadAllTypes or Serialize are
            // reused.
            XmlSerializer serializer = SerializerFromType(typeName);

            using (StringReader sr = new StringReader(serializedObject))
            {
                // If no serializer was found, serializer is null and this line throws.
                return serializer.Deserialize(sr);
            }
        }

        /// <summary>
        /// Loads all types to this singleton-instance that this serializer needs to serialize or deserialize a string to an object value
        /// </summary>
        public void LoadAllTypes()
        {
            List<Type> typesToSerialize = new List<Type>();

            typesToSerialize.Add(typeof(string));
            typesToSerialize.Add(typeof(bool));
            typesToSerialize.Add(typeof(UInt32));

            typesToSerialize.Add(typeof(ECATConfiguration));

            typesToSerialize.Add(typeof(DeviceSettings));

            typesToSerialize.Add(typeof(ConfigDisabledSlave));
            typesToSerialize.Add(typeof(ConfigEsiCache));
            typesToSerialize.Add(typeof(ConfigDevice));

            typesToSerialize.Add(typeof(ConfigSlave));

            typesToSerialize.Add(typeof(ConfigEntry));

            typesToSerialize.Add(typeof(Group));

            typesToSerialize.Add(typeof(Variable));

            typesToSerialize.Add(typeof(SlaveSettings));

            typesToSerialize.Add(typeof(EcSlaveCfgCoe.InitCmd)); //COE

            typesToSerialize.Add(typeof(Pdo));  //COE
            typesToSerialize.Add(typeof(PdoEntry));  //COE

            typesToSerialize.Add(typeof(EcSlaveCfgAoe.InitCmd)); //AoE

            typesToSerialize.Add(typeof(EcSlaveCfgDc.DcSettings2));

            typesToSerialize.Add(typeof(EcSlaveCfgEoe.EoeSettings));
            typesToSerialize.Add(typeof(EcSlaveCfgMdp.MdpSettings));
            // The returned serializers are thrown away; each call only fills the cache.
            foreach (var tType in typesToSerialize)
            {
                SerializerFromType(tType);
            }
        }

        /// <summary>
        /// returns a serializer from type, if the serializer wasn't known or created yet, the needed types are loaded into the internal-map
        /// </summary>
        /// <param name="toSerialize">type of the element to serialize</param>
        /// <returns></returns>
        public XmlSerializer SerializerFromType(Type toSerialize)
        {
            try
            {
                // Cache hit by full type name; a new serializer is built only on a miss.
                SerializerMap smap = _xmlSerMap.FirstOrDefault(map => map.TypeName.Equals(toSerialize.FullName));
                if (smap != null)
                {
                    return smap.Serializer;
                }
                XmlSerializer serializer;

                // The flag picks between FromTypes and the plain constructor; the map stores
                // whichever one was built.
                if (!EcDefaultSettings.UseSgenXmlSerializers)
                {
                    serializer = XmlSerializer.FromTypes(new[] { toSerialize })[0];
                } else
                {
                    serializer = new XmlSerializer(toSerialize);
                }
                _xmlSerMap.Add(new SerializerMap { TypeName = toSerialize.FullName, Serializer = serializer });
                return serializer;
            }
            catch (Exception x)
            {
                _log.LogException(EcStrings.Deserialize, x);
                return null;
            }
        }

        private XmlSerializer SerializerFromType(string typeName)
        {
            var serializermap = _xmlSerMap.FirstOrDefault(map => map.TypeName.Equals(typeName));
            if (serializermap != null)
            {
                return serializermap.Serializer;
            }

            // An instance is needed only to get its Type; types that cannot be created from this
            // assembly give null.
            var toSerialize = CreateGenericInstanceTypeFromString(typeName);

            if (toSerialize == null) return null;

            XmlSerializer serializer;

            if (!EcDefaultSettings.UseSgenXmlSerializers)
            {
                serializer = XmlSerializer.FromTypes(new[] { toSerialize.GetType() })[0];
            }
            else
            {
                serializer = new XmlSerializer(toSerialize.GetType());
            }
            // Stored under the name as given, which for a created instance matches its FullName.
            _xmlSerMap.Add(new SerializerMap { TypeName = typeName, Serializer = serializer });
            return serializer;
        }

        /// <summary>
        /// creates a default instance of the type with the passed name
        /// </summary>
        /// <param name="typeName">full name of the type</param>
        /// <returns>instance of the type or null if it could not be created</returns>
        internal static Object CreateGenericInstanceTypeFromString(string typeName)
        {
            Object instance;
            if (typeName.Equals(typeof(UInt32).FullName))
            {
                instance = 0u;
            }
            else if (typeName.Equals(typeof(UInt16).FullName))
            {
                instance = (ushort)0;
            }
            else if (typeName.Equals(typeof(Byte).FullName))
            {
                instance = (byte)0;
            }
            else if (typeName.Equals(typeof(Int16).FullName))
            {
                instance = (short)0;
            }
            else if (typeName.Equals(typeof(Int32).FullName))
            {
                instance = 0;
            }
            else if (typeName.Equals(typeof(Boolean).FullName))
            {
                instance = false;
            }
            else if (typeName.Equals(typeof(String).FullName))
            {
                instance = String.Empty;
            }
            else if (typeName.Equals(typeof(Byte[]).FullName))
            {
                instance = new byte[0];
            }
            else
            {
                // Returns null when the executing assembly has no type of that name; throws when
                // it has one without a public parameterless constructor.
                instance = Assembly.GetExecutingAssembly().CreateInstance(typeName);
            }
            return instance;
        }

        /// <summary>
        /// generates a hashvalue from the serialized form of the passed object
        /// </summary>
        /// <param name="data"></param>
        /// <returns>hashvalue</returns>
        public static string GenerateHash(Object data)
        {
            // A null argument is reported and gives a null hash.
            if (InternalError.AssertArgument(data != null, EcStrings.GenerateHash_EcTypeSerializer_Passed_Object_is_null)) return null;
            // If the type cannot be serialized, Serialize returns null, and that null is passed on
            // to the hash.
            return EcHash.Compute(Instance.Serialize(data));
        }
        /// <summary>
        /// This static field sits after _instance in the file, so it is initialized only after it;
        /// that is fine here because _instance is created lazily on first use.
        /// </summary>
        private static readonly LogManager _log = LogManager.GlobalLogger;
    }
}
