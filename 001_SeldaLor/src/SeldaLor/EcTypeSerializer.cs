/*
 * Keeps one shared XmlSerializer cache that turns objects into a string of type name plus XML, and
 * back again. Serialize looks up a serializer by the object's Type, while Deserialize looks it up
 * by the type name read from the string's prefix. Both SerializerFromType overloads search the
 * same list and add a new CachedSerializer on a miss. CreateInstanceFromName maps a type name to
 * an instance so its Type can be used, choosing the assembly by the name's prefix.
 * CopySerializedData and GenerateHash build on the serialized string, and the first use of
 * Instance preloads the ECATConfiguration serializer.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using System.IO;
using System.Reflection;

using EcEniEngine;
using EcResources;

using EcResources.Logger;
using EcEniEngine.Xsd;
using EcWrapperDotNet;

using EcEniEngine.Xsd.Generated;
using static SeldaLor.EcConfiguration;

namespace SeldaLor
{
    public class EcTypeSerializer
    {
        /// <summary>
        /// Pairs a type-name key with the serializer built for it; ToString shows the key.
        /// </summary>
        private class CachedSerializer
        {
            private string m_Type;

            public string GetTypeName()
            {
                return m_Type;
            }

            public void SetTypeName(string value)
            {
                m_Type = value;
            }

            private XmlSerializer m_SerializerToUse;

            public XmlSerializer GetSerializer()
            {
                return m_SerializerToUse;
            }

            public void SetSerializer(XmlSerializer value)
            {
                m_SerializerToUse = value;
            }

            public override string ToString()
            {
                return GetTypeName();
            }
        }

        private static EcTypeSerializer s_instance;

        /// <summary>
        /// Created on first access; the constructor then preloads serializers through
        /// AddAllSerializers.
        /// </summary>
        public static EcTypeSerializer Instance
        {
            get
            {
                if (s_instance == null)
                    s_instance = new EcTypeSerializer();
                return s_instance;
            }
        }


        /// <summary>
        /// Searched linearly by type name; entries are only added, never removed.
        /// </summary>
        private readonly List<CachedSerializer> m_serializer = new List<CachedSerializer>();

        private bool m_allSerializersAdded;

        private EcTypeSerializer()
        {
            AddAllSerializers();
        }


        /// <summary>
        /// Returns null when no serializer could be built for the runtime type. Otherwise the
        /// result starts with the full type name and the splitter, so Deserialize can pick the
        /// serializer again.
        /// </summary>
        public string Serialize(object toSerialize)
        {
            XmlSerializer serializer = SerializerFromType(toSerialize.GetType());
            if (serializer == null)
                return null;

            using (StringWriter textWriter = new StringWriter())
            {
                serializer.Serialize(textWriter, toSerialize);
                return toSerialize.GetType().FullName + Serializer2.SerializersSplitter + textWriter;
            }
        }

        public object Deserialize(string toDeserialize)
        {
            // Splits at the first ';'. The text before it is the type name and the rest is the
            // XML, so the name itself must not contain ';'.
            string sType = toDeserialize.Substring(0, toDeserialize.IndexOf(';'));
            string serializedData = toDeserialize.Substring(toDeserialize.IndexOf(';') + 1);
            
            // Uses the string overload, which builds and caches a serializer by name on a miss.
            XmlSerializer serializer2 = SerializerFromType(sType);

            using (StringReader stringReader = new StringReader(serializedData))
            {
                object o = serializer2.Deserialize(stringReader);
                return o;
            }
        }

        /// <summary>
        /// Round-trips through XML, so the result is a new object graph holding only what
        /// XmlSerializer writes and reads.
        /// </summary>
        public object CopySerializedData(object data)
        {
            string serializedData = Serialize(data);
            return Deserialize(serializedData);
        }

        private void AddAllSerializers()
        {
            // The flag makes the preload run once. PreloadAllTypes, called on Instance, therefore
            // finds it already set by the constructor and returns.
            if (m_allSerializersAdded)
                return;
            m_allSerializersAdded = true;

            List<Type> typesForSerializer = new List<Type>() {typeof(ECATConfiguration)};
            foreach (Type type in typesForSerializer)
            {
                SerializerFromType(type);
            }
        }

        public void PreloadAllTypes()
        {
            AddAllSerializers();
        }

        public XmlSerializer SerializerFromType(Type toSerialize)
        {
            try
            {
                // Cache hits compare FullName exactly, so the Type and string overloads share
                // entries whenever the names match.
                CachedSerializer serializerForType = m_serializer.FirstOrDefault(ser => ser.GetTypeName().Equals(toSerialize.FullName));
                if (serializerForType != null)
                {
                    return serializerForType.GetSerializer();
                }
                
                // When UseSgenXmlSerializers is set, the XmlSerializer constructor is used;
                // otherwise XmlSerializer.FromTypes is called for the single type.
                XmlSerializer serializer = EcEniEngineDefaults.UseSgenXmlSerializers
                    ? new XmlSerializer(toSerialize)
                    : XmlSerializer.FromTypes(new[] {toSerialize})[0];

                CachedSerializer cachedSerializer = new CachedSerializer();
                cachedSerializer.SetTypeName(toSerialize.FullName);
                cachedSerializer.SetSerializer(serializer);
                m_serializer.Add(cachedSerializer);
                return serializer;
            }
            catch (Exception ex)
            {
                // A failure to build is logged and reported as null, and nothing is cached, so the
                // next call tries again.
                LogManager.GlobalLogger.LogException("Unable to create XML serializer", ex);
            }
            return null;
        }

        private XmlSerializer SerializerFromType(string toSerialize)
        {
            CachedSerializer serializerForType = m_serializer.FirstOrDefault(ser => ser.GetTypeName().Equals(toSerialize));
            if (serializerForType != null)
            {
                return serializerForType.GetSerializer();
            }

            // The type is found by creating an instance of it; a name that resolves to nothing
            // returns null and caches nothing.
            object typeForSerialize = CreateInstanceFromName(toSerialize);
            if (typeForSerialize == null)
                return null;

            XmlSerializer serializer = EcEniEngineDefaults.UseSgenXmlSerializers
                    ? new XmlSerializer(typeForSerialize.GetType())
                    : XmlSerializer.FromTypes(new[] { typeForSerialize.GetType() })[0];

            CachedSerializer cachedSerializer = new CachedSerializer();
            // Keyed by the given name. For EcMasterDotNet names this differs from the created
            // type's FullName, so the same type may be cached under two names.
            cachedSerializer.SetTypeName(toSerialize);
            cachedSerializer.SetSerializer(serializer);
            m_serializer.Add(cachedSerializer);
            return serializer;
        }

        /// <summary>
        /// Chooses how to create the instance by testing the name in order. Int gives a boxed 0 and
        /// Stream an empty byte array. System names come from the core library and EcWrapperDotNet
        /// names from the wrapper assembly. EcMasterDotNet names are rewritten to the
        /// EcWrapperDotNet prefix and created from the CEcMasterDotNet assembly. Any other name
        /// comes from the executing assembly.
        /// </summary>
        internal static object CreateInstanceFromName(string typeLocation)
        {
            object newObject;
            if (typeLocation.Equals(Serializer2.Int))
            {
                newObject = (int)0;
            }
            else if (typeLocation.Equals(Serializer2.Stream))
            {
                newObject = new byte[0];
            }
            else if (typeLocation.StartsWith(Serializer2.System))
            {
                newObject = Assembly.GetAssembly(typeof(object)).CreateInstance(typeLocation);
            }
            else if (typeLocation.StartsWith(Serializer2.EcWrapperDotNet))
            {
                newObject = Assembly.GetAssembly(typeof(CEcWrapperDotNet)).CreateInstance(typeLocation);
            }
            else if (typeLocation.StartsWith(Serializer2.EcMasterDotNet))
            {
                newObject =
                    Assembly.GetAssembly(typeof(CEcMasterDotNet)).CreateInstance(typeLocation.Replace(
                        Serializer2.EcMasterDotNet, Serializer2.EcWrapperDotNet));
            }
            else
            {
                newObject = Assembly.GetExecutingAssembly().CreateInstance(typeLocation);
            }

            return newObject;
        }

        public static string GenerateHash(object data)
        {
            // The result is null when the assertion on data fails. The hash covers the type-name
            // prefix as well, so equal XML under different types hashes differently.
            if (InternalError.AssertArgument(data != null, "data != null"))
                return null;
            return EcEniEngine.EcHash.Compute(Instance.Serialize(data));
        }
    }
}
