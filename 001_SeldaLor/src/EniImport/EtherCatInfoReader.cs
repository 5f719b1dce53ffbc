/*
 * Turns a stream holding an EC_Slave_SerializationEntries tree into an EtherCATInfo object graph
 * by reflection. ReadEtherCatInfo deserializes the stream, then ConvertSlheEntriesToEciType
 * creates the target type by name and fills each matching property, calling ConvertSlheToEci for
 * each value. ConvertSlheToEci recurses into nested entries, or into ConvertSlheListToEciList for
 * lists. CreateObjectFromType resolves the type names found in lists to a runtime Type. After
 * conversion, module image data held as a byte array is re-tagged as ImageData16x14.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Reflection;

using EcResources;
using EcResources.Logger;
using EcEniEngine;
using EcEniEngine.Xsd;
using System.Xml.Serialization;
using EcEniEngine.Xsd.Generated;

using EcWrapperDotNet;
using static SeldaLor.EcConfiguration;

namespace EniImport
{
    internal class EtherCatInfoReader
    {
        public EtherCATInfo ReadEtherCatInfo(Stream sourceStream)
        {
            // The deserializer result is cast with as, so a stream that yields any other type
            // returns null here.
            EC_Slave_SerializationEntries slheTmp = EC_SlaveComplete.Serializer2.Deserialize(sourceStream) as EC_Slave_SerializationEntries;
            if (slheTmp == null)
                return null;

            //Catch all for generate object tree from EC_SlaveComplete.Serializer
            EtherCATInfo eciObj = ConvertSlheEntriesToEciType(slheTmp) as EtherCATInfo;
            if (eciObj == null)
                return null;

            //Sanity check for binary / hex image alternating 
            FixHexImageForEeprom(eciObj);

            return eciObj;
        }

        /// <summary>
        /// Any module whose Item holds a byte array gets its element name set to ImageData16x14, so
        /// the choice tag agrees with the binary payload; modules with other Item types are left as
        /// they are.
        /// </summary>
        private static void FixHexImageForEeprom(EtherCATInfo eciObj)
        {
            if(eciObj.Descriptions.Modules != null)
            {
                foreach (EtherCATInfoDescriptionsModule moduleInfo in eciObj.Descriptions.Modules)
                {
                    if (moduleInfo.Item is byte[] && moduleInfo.ItemElementName != ItemChoiceType1.ImageData16x14)
                        moduleInfo.ItemElementName = ItemChoiceType1.ImageData16x14;
                }
            }    
        }

        /// <summary>
        /// Dispatches one value by its runtime shape. Null and types without a FullName give null.
        /// Lists go to the list converter with the target type, and arrays take this path too
        /// because they implement IList. Nested entries are rebuilt recursively, and anything else,
        /// such as a string or number, is returned unchanged.
        /// </summary>
        private object ConvertSlheToEci(object slheObj, Type eciType)
        {
            if (slheObj == null)
                return null;

            if (slheObj.GetType().FullName == null)
                return null;

            if (slheObj is System.Collections.IList)
            {
                return ConvertSlheListToEciList((IList) slheObj, eciType);
            }

            if (slheObj is EC_Slave_SerializationEntries)
            {
                return ConvertSlheEntriesToEciType((EC_Slave_SerializationEntries)slheObj);
            }

            return (slheObj);
        }

        /// <summary>
        /// Returns a default instance for a type name so callers can read its Type. The Int name
        /// gives a boxed 0, names with the System prefix are created from the core library, names
        /// with the EcEniEngine prefix come from the engine assembly, and any other name gives
        /// null.
        /// </summary>
        private object CreateObjectFromType(string typeLocation)
        {
            if (typeLocation.Equals(EC_Slave_SerializationEntries.Int))
            {
                return (int)0;           
            }
            if (typeLocation.StartsWith(EC_Slave_SerializationEntries.System))
            {
                return (Assembly.GetAssembly(typeof(object))).CreateInstance(typeLocation);
            }
            if (typeLocation.StartsWith(EC_Slave_SerializationEntries.EcEniEngine))
            {
                return (Assembly.GetAssembly(typeof(EcEniEngineApp))).CreateInstance(typeLocation);
            }
            return null;
        }

        /// <summary>
        /// Picks the array element type from eciType, then converts each element into a new array
        /// of the same length.
        /// </summary>
        private object ConvertSlheListToEciList(IList slheList, Type eciType)
        {
            Type arrayBaseType;
            Array newArray;

            //List management
           if (eciType.FullName != null && eciType.FullName.EndsWith(EC_Slave_SerializationEntries.Large))
            {
               //Type is list of hints
               string typeString = eciType.FullName.Substring(0, eciType.FullName.Length - 2);
               // Drops the last two characters of the full name to get the element type name, then
               // creates an instance only to read its Type.
               arrayBaseType = CreateObjectFromType(typeString).GetType();
           }
           else if (eciType.FullName != null && eciType.FullName.Equals(EC_Slave_SerializationEntries.Stream))
        {
               //Type is stream

               if (slheList.Count == 0 || slheList[0] == null)
                   return null;

               // For the Stream target the element type comes from the first element, so an empty
               // list or a null first element returns null before any array is built.
               string type = slheList[0].GetType().FullName;
               arrayBaseType = CreateObjectFromType(type).GetType();
        }
        else
        {
               return null; //not supported list yet!
           }
                    
            newArray = Array.CreateInstance(arrayBaseType, slheList.Count);
            for(int i = 0; i < slheList.Count; i++)
            {
                // Null elements are skipped, leaving the slot at the array's default; every other
                // element is converted against its own runtime type, not the array element type.
                if (slheList[i] != null)
                    newArray.SetValue(ConvertSlheToEci(slheList[i], slheList[i].GetType()), i);
            }
            return newArray;
        }

        private object ConvertSlheEntriesToEciType(EC_Slave_SerializationEntries slheEntriesObj)
        {
            // The entries object names the target type; Assembly.CreateInstance returns null when
            // the engine assembly has no such type, and the method then returns null.
            object eciObj = Assembly.GetAssembly(typeof(EcEniEngineApp)).CreateInstance(slheEntriesObj.Type());

            if (eciObj == null)
               return null;

            // Enums carry their value under the Int key; the freshly created default value only
            // supplies the enum type for Enum.ToObject.
            if(eciObj is Enum)
            {
                return Enum.ToObject(eciObj.GetType(), slheEntriesObj.Value(EC_Slave_SerializationEntries.Int));
            }

            foreach (string slheKey in slheEntriesObj.GetKeys())
            {
                // Keys whose value is null are skipped, so the property keeps whatever value the
                // new instance set.
                if (slheEntriesObj.Value(slheKey) != null)
                {
                    string slheKeyString = slheKey;

                    //Filter oldKeys
                    int plusIndex = slheKeyString.IndexOf('+');
                    // Only the text after the first '+' is kept, for example "a+b" becomes "b".
                    if (plusIndex != -1)
                    {
                        slheKeyString = slheKeyString.Substring(plusIndex + 1);
                    }
                    //Filter oldKeys
                    if (slheKeyString.EndsWith(EC_Slave_SerializationEntries.Hint2))
                    {
                        slheKeyString = slheKeyString.Substring(0, slheKeyString.Length - 5);
                    }
                    //Filter oldKeys
                    if (slheKeyString.EndsWith(EC_Slave_SerializationEntries.__Value))
                    {
                        // Keys ending in __Value lose their last fourteen characters and get the
                        // Hint suffix instead.
                        slheKeyString = slheKeyString.Substring(0, slheKeyString.Length - 14) + EC_Slave_SerializationEntries.Hint;
                    }

                    // Upper-cases the first character so the key can match a property name, for
                    // example "b" becomes "B"; the comparison below is case-sensitive.
                    slheKeyString = slheKeyString.Substring(0, 1).ToUpper() + slheKeyString.Substring(1);

                    // Every public property is scanned, and a key that matches none is dropped
                    // without error. The value is fetched with the raw key, not the trimmed one.
                    foreach(PropertyInfo prop in eciObj.GetType().GetProperties())                    
                    {
                        
                        if (prop.Name.Equals(slheKeyString))
                        {
                            object o = ConvertSlheToEci(slheEntriesObj.Value(slheKey), prop.PropertyType);
                            prop.SetValue(eciObj, o,null);
                        } 
                    }
                }
            }

            return eciObj;
        }
    }
}
