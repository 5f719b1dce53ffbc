/*
 * Converts ESI profile data, CoE init commands, module PDO groups and slot group data between the
 * XSD-generated types and the engine's EcEsiInfo model, in both directions. BuildProfile reads a
 * ProfileType either from its raw ProfileXml fragment, handed to
 * EcEsiInfoProfile.DeserializeXmlWithCache, or from its structured fields, object dictionary and
 * diagnostics. WriteProfileXml is the reverse: it stores the profile's cached Xml as a string in
 * ProfileXml, or falls back to FillProfileType to fill the structured fields. ToXmlDocument and
 * FromXmlDocument move between the loosely typed ProfileXml value and an XmlDocument. The To*List
 * and ToInitCommands readers return an empty list for null input.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.Xml.XPath;

using EcEniEngine;
using EcEniEngine.Xml.Esi;
using EcEniEngine.Xsd.Generated;

namespace EniImport
{
    internal partial class EsiXsdConverter
    {
        #region Helpers

        /// <summary>
        /// Turns the loosely typed content of an XSD field into an XmlDocument. A string is parsed
        /// as XML text. A non-empty XmlNode array is either wrapped under a new root or, if it
        /// holds exactly one node, imported as the document element. Anything else gives null.
        /// </summary>
        private static XmlDocument ToXmlDocument(object content, bool wrapInRoot = false)
        {
            string text = content as string;
            if (text != null)
            {
                XmlDocument xmlDocument = new XmlDocument();
                // With no resolver, LoadXml does not fetch external resources referenced by the
                // text; the parse works only on the string itself.
                xmlDocument.XmlResolver = null;
                xmlDocument.LoadXml(text);
                return xmlDocument;
            }
            // The XmlElement[] that FromXmlDocument returns by default also matches here, because
            // C# array covariance lets it be read as XmlNode[]; a one-element result therefore
            // round-trips through the single-node branch below.
            XmlNode[] array = content as XmlNode[];
            if (array != null && array.Length != 0)
            {
                // Wrapping is the only way several sibling nodes become one document, because an
                // XmlDocument can hold just one document element.
                if (wrapInRoot)
                {
                    XmlDocument xmlDocument2 = new XmlDocument();
                    // The root element's name and namespace both come from Localization.Messages
                    // lookups, so this code fixes neither value.
                    XmlNode xmlNode = xmlDocument2.CreateNode(XmlNodeType.Element, Localization.Messages.js(), Localization.Messages.N());
                    foreach (XmlNode newChild in array)
                    {
                        // ImportNode with deep=true copies each node and its subtree into the new
                        // document; appending a node owned by another document directly would
                        // throw an ArgumentException.
                        XmlNode newChild2 = xmlDocument2.ImportNode(newChild, true);
                        xmlNode.AppendChild(newChild2);
                    }
                    xmlDocument2.AppendChild(xmlNode);
                    return xmlDocument2;
                }
                // Without wrapping, only a single node can serve as the document element; two or
                // more nodes fall through to the null result.
                if (array.Length == 1)
                {
                    XmlDocument xmlDocument3 = new XmlDocument();
                    XmlNode newChild3 = xmlDocument3.ImportNode(array[0], true);
                    xmlDocument3.AppendChild(newChild3);
                    return xmlDocument3;
                }
            }
            // Reached for null content, an empty array, a multi-node array without wrapping, or
            // any other content type. BuildProfile treats this as "no profile".
            return null;
        }

        /// <summary>
        /// Serializes the document once and returns it in one of three shapes. With asString, the
        /// XML text is returned. With asNodes, the child nodes of the document's first child are
        /// returned as an XmlNode array. Otherwise a one-element XmlElement array holds the
        /// document element of a freshly parsed copy.
        /// </summary>
        internal static object FromXmlDocument(XmlDocument document, bool asString = false, bool asNodes = false)
        {
            using (System.IO.StringWriter stringWriter = new System.IO.StringWriter())
            {
                // Save writes the whole document, including any declaration, into the in-memory
                // writer; every result shape is derived from this text or from the document.
                document.Save(stringWriter);
                if (asString)
                {
                    // WriteProfileXml uses this branch, so ProfileXml ends up as a string, which
                    // ToXmlDocument parses on the way back in.
                    return stringWriter.ToString();
                }
                // Reparsing the saved text yields a document independent of the caller's, so the
                // returned element can be held without tying it to the input document.
                XmlDocument xmlDocument = new XmlDocument();
                xmlDocument.XmlResolver = null;
                xmlDocument.LoadXml(stringWriter.ToString());
                // The nodes collected here belong to the document passed in, and the list follows
                // the child order of its first child.
                if (asNodes)
                {
                    List<XmlNode> list = new List<XmlNode>();
                    XmlNode firstChild = document.FirstChild;
                    for (int i = 0; i < firstChild.ChildNodes.Count; i++)
                    {
                        list.Add(firstChild.ChildNodes[i]);
                    }
                    return list.ToArray();
                }
                // The single-element array matches ToXmlDocument's one-node branch, so the result
                // can be stored in an XSD field and read back later.
                return new XmlElement[] { xmlDocument.DocumentElement };
            }
        }

        #endregion

        /// <summary>
        /// Converts ProfileType to ProfileInfo.
        /// </summary>
        /// <param name="profile">The profile.</param>
        /// <returns>
        /// The converted profile info or null.
        /// </returns>
        private EcEsiInfoProfile ConvertProfile(ProfileType profile)
        {
            // BuildProfile repeats this null check; the guard here only avoids the call.
            if (profile == null)
            {
                return null;
            }
            return this.BuildProfile(profile);
        }

        /// <summary>
        /// Converts ProfileType to ProfileInfo.
        /// </summary>
        /// <param name="profile">The profile.</param>
        /// <returns>
        /// The converted profile info or null.
        /// </returns>
        private EcEsiInfoProfile BuildProfile(ProfileType profile)
        {
            if (profile == null)
            {
                return null;
            }
            EcEsiInfoProfile ecEsiInfoProfile;
            // A raw ProfileXml fragment takes precedence: when it is present, the structured
            // fields (ProfileNo, Items, dictionary, diagnostics) are not read at all.
            if (profile.ProfileXml != null)
            {
                // Deserialization context for the fragment: FileType is left at its enum default
                // and the language tag comes from a Localization.Messages lookup.
                EcSerializationInfo eInfo = new EcSerializationInfo
                {
                    FileType = default(EcSerializationInfo.EFileType),
                    LanguageTag = Localization.Messages.N()
                };
                // wrapInRoot is false, so a fragment stored as several sibling nodes yields null
                // here and the method returns null.
                XmlDocument profileDocument = EsiXsdConverter.ToXmlDocument(profile.ProfileXml, false);
                XPathNavigator xPathNavigator = (profileDocument != null) ? profileDocument.CreateNavigator() : null;
                // A null navigator means the fragment could not be turned into a document; the
                // profile is then reported as absent instead of being rebuilt from the other
                // fields.
                if (xPathNavigator == null)
                {
                    return null;
                }
                // The XPath expression is a localized resource string; the selected node, or null
                // when nothing matches, is passed straight to the engine's cached deserializer.
                XPathNavigator profileNode = xPathNavigator.SelectSingleNode(Localization.Messages.jT());
                return EcEsiInfoProfile.DeserializeXmlWithCache(eInfo, profileNode);
            }
            // Structured path: ProfileNo and AddInfo are taken only when their XSD *Specified
            // flags are set. Otherwise ProfileNo stays at its default and AddInfo stays null,
            // which is the same test FillProfileType uses when writing.
            ecEsiInfoProfile = new EcEsiInfoProfile
            {
                ProfileNo = (profile.ProfileNoSpecified ? IntToProfileNo(profile.ProfileNo) : default(EcEsiInfoProfileNo)),
                AddInfo = (profile.AddInfoSpecified ? new int?(profile.AddInfo) : null)
            };
            if (profile.Items != null)
            {
                // Items holds either a channel count or a sequence of ChannelInfo entries.
                // FillProfileType writes the count as a lone int, so on that path it sits at index
                // 0.
                foreach (object item in profile.Items)
                {
                    // The first int ends the loop. The count is converted from Items[0], and
                    // ChannelInfo entries seen before the int stay in the list.
                    if (item is int)
                    {
                        ecEsiInfoProfile.ChannelCount = new uint?(Convert.ToUInt32(profile.Items[0]));
                        break;
                    }
                    // Each ChannelInfo entry always has its ProfileNo converted, while AddInfo is
                    // kept only when flagged as specified.
                    if (item is ProfileTypeChannelInfo)
                    {
                        ProfileTypeChannelInfo profileTypeChannelInfo = (ProfileTypeChannelInfo)item;
                        EcEsiInfoProfileChannelInfo item2 = new EcEsiInfoProfileChannelInfo
                        {
                            ProfileNo = IntToProfileNo(profileTypeChannelInfo.ProfileNo),
                            AddInfo = (profileTypeChannelInfo.AddInfoSpecified ? new int?(profileTypeChannelInfo.AddInfo) : null),
                            DisplayName = ConvertNamesToText(profileTypeChannelInfo.DisplayName)
                        };
                        ecEsiInfoProfile.ChannelInfo.Add(item2);
                    }
                }
            }
            // Only a DictionaryType in Item produces an ObjectDictionary; any other or null value
            // leaves the profile without one.
            DictionaryType dictionaryType = profile.Item as DictionaryType;
            if (dictionaryType != null)
            {
                ecEsiInfoProfile.ObjectDictionary = new EcInfoOd();
                DataTypeType[] dataTypes = dictionaryType.DataTypes;
                foreach (DataTypeType dataTypeType in dataTypes)
                {
                    // A data type with no Items is treated as simple. Otherwise the runtime type
                    // of Items[0] alone picks array, enum or complex. If Items[0] is none of
                    // these, the data type is dropped without an entry.
                    if (dataTypeType.Items == null)
                    {
                        EcInfoOdDataTypeSimple ecEsiInfoOdDataTypeSimple = new EcInfoOdDataTypeSimple(ecEsiInfoProfile.ObjectDictionary)
                        {
                            Name = dataTypeType.Name,
                            BitSize = Convert.ToUInt32(dataTypeType.BitSize)
                        };
                        ecEsiInfoOdDataTypeSimple.Properties.AddRange(ConvertPropertiesFromXsd(dataTypeType.Properties));
                        // Data types are keyed by their Name in the dictionary's DataTypes
                        // collection.
                        ecEsiInfoProfile.ObjectDictionary.DataTypes.Add(ecEsiInfoOdDataTypeSimple.Name, ecEsiInfoOdDataTypeSimple);
                    }
                    else if (dataTypeType.Items[0] is ArrayInfoType)
                    {
                        // Array types take BitSize by a direct cast and keep BaseTypeName so the
                        // element type can be resolved by name later.
                        EcInfoOdDataTypeArray ecEsiInfoOdDataTypeArray = new EcInfoOdDataTypeArray(ecEsiInfoProfile.ObjectDictionary)
                        {
                            Name = dataTypeType.Name,
                            BitSize = (uint)dataTypeType.BitSize,
                            BaseTypeName = dataTypeType.BaseType
                        };
                        // num counts only ArrayInfoType items, so each one fills the next
                        // dimension slot from 0. For example, items ArrayInfo(Elements 8, LBound
                        // 0) then ArrayInfo(Elements 4, LBound 1) give Dim[0] = {8, 0} and Dim[1]
                        // = {4, 1}.
                        int num = 0;
                        object[] items = dataTypeType.Items;
                        foreach (object obj in items)
                        {
                            ArrayInfoType arrayInfoType = obj as ArrayInfoType;
                            if (arrayInfoType != null)
                            {
                                ecEsiInfoOdDataTypeArray.Dim[num] = new EcInfoOdDataTypeArrayInfo
                                {
                                    Elements = Convert.ToUInt32(arrayInfoType.Elements),
                                    LBound = Convert.ToUInt32(arrayInfoType.LBound)
                                };
                                num++;
                            }
                        }
                        ecEsiInfoOdDataTypeArray.Properties.AddRange(ConvertPropertiesFromXsd(dataTypeType.Properties));
                        ecEsiInfoProfile.ObjectDictionary.DataTypes.Add(ecEsiInfoOdDataTypeArray.Name, ecEsiInfoOdDataTypeArray);
                    }
                    else if (dataTypeType.Items[0] is EnumInfoType)
                    {
                        // Enum types collect one constant per EnumInfoType item, in document
                        // order; items of other types are ignored.
                        EcInfoOdDataTypeEnum ecEsiInfoOdDataTypeEnum = new EcInfoOdDataTypeEnum(ecEsiInfoProfile.ObjectDictionary)
                        {
                            Name = dataTypeType.Name,
                            BitSize = (uint)dataTypeType.BitSize,
                            BaseTypeName = dataTypeType.BaseType
                        };
                        object[] items = dataTypeType.Items;
                        foreach (object obj2 in items)
                        {
                            EnumInfoType enumInfoType = obj2 as EnumInfoType;
                            if (enumInfoType != null)
                            {
                                // The constant's value is converted to int and its text goes
                                // through the same name conversion as the other display texts.
                                ecEsiInfoOdDataTypeEnum.Constants.Add(new EcInfoOdDataTypeEnumConstant
                                {
                                    Enum = Convert.ToInt32(enumInfoType.Enum),
                                    Text = ConvertNamesToText(enumInfoType.Text)
                                });
                            }
                        }
                        ecEsiInfoOdDataTypeEnum.Properties.AddRange(ConvertPropertiesFromXsd(dataTypeType.Properties));
                        ecEsiInfoProfile.ObjectDictionary.DataTypes.Add(ecEsiInfoOdDataTypeEnum.Name, ecEsiInfoOdDataTypeEnum);
                    }
                    else if (dataTypeType.Items[0] is SubItemType)
                    {
                        // Complex types have no BaseTypeName; their layout is described by the sub
                        // items collected below.
                        EcInfoOdDataTypeComplex ecEsiInfoOdDataTypeComplex = new EcInfoOdDataTypeComplex(ecEsiInfoProfile.ObjectDictionary)
                        {
                            Name = dataTypeType.Name,
                            BitSize = (uint)dataTypeType.BitSize
                        };
                        // Fallback key for sub items without SubIdx. It starts at 65536 and rises
                        // by one for every SubItemType, including those that carry their own
                        // index. For example, items with SubIdx 1, then none, then none get keys
                        // 1, 65537 and 65538.
                        uint num2 = 65536u;
                        object[] items = dataTypeType.Items;
                        foreach (object obj3 in items)
                        {
                            SubItemType subItemType = obj3 as SubItemType;
                            if (subItemType != null)
                            {
                                EcInfoOdDataTypeSubItem subItem = new EcInfoOdDataTypeSubItem(ecEsiInfoOdDataTypeComplex)
                                {
                                    Flags = this.ReadSubItemTypeFlags(subItemType.Flags),
                                    BitOffs = (uint)subItemType.BitOffs,
                                    BitSize = (uint)subItemType.BitSize,
                                    Name = subItemType.Name,
                                    TypeName = subItemType.Type,
                                    Parent = ecEsiInfoOdDataTypeComplex
                                };
                                // SubIndex stays null when SubIdx is missing or empty; the
                                // fallback key is used only for the dictionary, not stored on the
                                // sub item.
                                subItem.SubIndex = (string.IsNullOrEmpty(subItemType.SubIdx) ? null : new uint?(EcXmlUtility.ParseHexUInt32(subItemType.SubIdx)));
                                // When two sub items share a key, the first one is kept and later
                                // ones are dropped.
                                if (!ecEsiInfoOdDataTypeComplex.SubItems.ContainsKey(subItem.SubIndex ?? num2))
                                {
                                    ecEsiInfoOdDataTypeComplex.SubItems.Add(subItem.SubIndex ?? num2, subItem);
                                }
                                num2++;
                            }
                        }
                        ecEsiInfoOdDataTypeComplex.Properties.AddRange(ConvertPropertiesFromXsd(dataTypeType.Properties));
                        ecEsiInfoProfile.ObjectDictionary.DataTypes.Add(ecEsiInfoOdDataTypeComplex.Name, ecEsiInfoOdDataTypeComplex);
                    }
                }
                // Objects are read after all data types, so every object's TypeName can refer to a
                // type already in the dictionary.
                ObjectType[] objects = dictionaryType.Objects;
                foreach (ObjectType objectType in objects)
                {
                    EcInfoOdObject ecEsiInfoOdObject = new EcInfoOdObject(ecEsiInfoProfile.ObjectDictionary)
                    {
                        Name = ConvertNamesToText(objectType.Name),
                        TypeName = objectType.Type,
                        BitSize = Convert.ToUInt32(objectType.BitSize)
                    };
                    if (objectType.Flags != null)
                    {
                        ecEsiInfoOdObject.Flags = this.ReadObjectTypeFlags(objectType.Flags);
                    }
                    // Index and its slot-related attributes are set only when the XSD object
                    // carries an Index element.
                    if (objectType.Index != null)
                    {
                        ecEsiInfoOdObject.Index = EcXmlUtility.ParseHexUInt32(objectType.Index.Value);
                        ecEsiInfoOdObject.DependOnSlot = objectType.Index.DependOnSlot;
                        ecEsiInfoOdObject.DependOnSlotGroup = objectType.Index.DependOnSlotGroup;
                        ecEsiInfoOdObject.OverwrittenByModule = objectType.Index.OverwrittenByModule;
                    }
                    if (objectType.Info != null)
                    {
                        ecEsiInfoOdObject.Info = this.ReadObjectInfo(objectType.Info);
                    }
                    // Objects are keyed by their Index property, which this loop assigns only from
                    // an XSD Index; the writer always emits an Index for each object.
                    ecEsiInfoProfile.ObjectDictionary.Objects.Add(ecEsiInfoOdObject.Index, ecEsiInfoOdObject);
                }
            }
            // Diagnostics are read only when Items1 holds exactly one element and that element is
            // a DiagnosticsType. FillProfileType writes Items1 in exactly that shape.
            object[] items2 = profile.Items1;
            if (items2 != null && items2.Length == 1)
            {
                DiagnosticsType diagnosticsType = items2[0] as DiagnosticsType;
                if (diagnosticsType != null)
                {
                    DiagnosticsTypeDiagMessage[] diagMessage = diagnosticsType.DiagMessage;
                    foreach (DiagnosticsTypeDiagMessage diagnosticsTypeDiagMessage in diagMessage)
                    {
                        string textId = diagnosticsTypeDiagMessage.TextId;
                        EcEsiText ecEsiText = ConvertNamesToText(diagnosticsTypeDiagMessage.MessageText);
                        // Messages lacking a TextId or a convertible text are skipped; the
                        // remaining ones are keyed by the TextId parsed as hex.
                        if (textId != null && ecEsiText != null)
                        {
                            ecEsiInfoProfile.DiagMessages.Add(EcXmlUtility.ParseHexUInt32(textId), ecEsiText);
                        }
                    }
                }
            }
            return ecEsiInfoProfile;
        }

        /// <summary>
        /// Converts the specified profile infos.
        /// </summary>
        /// <param name="profileInfo">The profile infos.</param>
        /// <returns>
        /// The specified infos.
        /// </returns>
        private ProfileType ToProfileType(EcEsiInfoProfile profileInfo)
        {
            // A null profile gives null, so the XSD parent can simply omit the element.
            if (profileInfo == null)
            {
                return null;
            }
            // A fresh ProfileType is filled so that no fields from an earlier conversion carry
            // over.
            ProfileType profileType = new ProfileType();
            this.WriteProfileXml(profileInfo, profileType);
            return profileType;
        }

        /// <summary>
        /// Converts the specified profile infos.
        /// </summary>
        /// <param name="profileInfo">The profile infos.</param>
        /// <param name="profile">The profile.</param>
        private void WriteProfileXml(EcEsiInfoProfile profileInfo, ProfileType profile)
        {
            // UpdateCacheData runs before Xml is inspected, so the choice between raw and
            // structured output sees the profile's state after that call.
            profileInfo.UpdateCacheData();
            // A non-null Xml is reparsed and stored as text. The structured ProfileType fields are
            // left unset, matching BuildProfile's precedence for ProfileXml; LoadXml throws an
            // XmlException if the text is not well-formed.
            if (profileInfo.Xml != null)
            {
                XmlDocument xmlDocument = new XmlDocument();
                xmlDocument.XmlResolver = null;
                xmlDocument.LoadXml(profileInfo.Xml);
                profile.ProfileXml = EsiXsdConverter.FromXmlDocument(xmlDocument, true);
            }
            else
            {
                // Without cached Xml, the structured fields are written instead, the inverse of
                // BuildProfile's structured path.
                EsiXsdConverter.FillProfileType(profileInfo, profile);
            }
        }

        /// <summary>
        /// Converts the specified profile infos.
        /// </summary>
        /// <param name="profileInfo">The profile infos.</param>
        /// <param name="profile">The profile.</param>
        internal static void FillProfileType(EcEsiInfoProfile profileInfo, ProfileType profile)
        {
            // ProfileNo is always written. The *Specified flags tell the XSD serializer whether to
            // emit the value, so a default ProfileNo or a null AddInfo is written as "not
            // specified" and read back as the same default or null.
            profile.ProfileNo = ProfileNoToInt(profileInfo.ProfileNo);
            profile.ProfileNoSpecified = (profileInfo.ProfileNo != default(EcEsiInfoProfileNo));
            profile.AddInfo = profileInfo.AddInfo ?? 0;
            profile.AddInfoSpecified = profileInfo.AddInfo.HasValue;
            // A channel count takes precedence: when it is set, ChannelInfo entries are not
            // written, and Items becomes a single int that BuildProfile reads from index 0.
            if (profileInfo.ChannelCount.HasValue)
            {
                profile.Items = new object[1];
                profile.Items[0] = (int)profileInfo.ChannelCount.Value;
            }
            else if (profileInfo.ChannelInfo != null && profileInfo.ChannelInfo.Count > 0)
            {
                List<object> list = new List<object>();
                foreach (EcEsiInfoProfileChannelInfo item in profileInfo.ChannelInfo)
                {
                    ProfileTypeChannelInfo item2 = new ProfileTypeChannelInfo
                    {
                        ProfileNo = ProfileNoToInt(item.ProfileNo),
                        AddInfo = item.AddInfo ?? 0,
                        AddInfoSpecified = item.AddInfo.HasValue,
                        DisplayName = ConvertTextToNames(item.DisplayName)
                    };
                    list.Add(item2);
                }
                profile.Items = list.ToArray();
            }
            // Data types are written in the order DataTypes.Values enumerates them, each through
            // ConvertOdDataType; objects follow in their own enumeration order.
            if (profileInfo.ObjectDictionary != null)
            {
                DictionaryType dictionaryType = new DictionaryType();
                List<DataTypeType> list2 = new List<DataTypeType>();
                foreach (EcInfoOdDataType item3 in profileInfo.ObjectDictionary.DataTypes.Values)
                {
                    DataTypeType item4 = ConvertOdDataType(item3);
                    list2.Add(item4);
                }
                dictionaryType.DataTypes = list2.ToArray();
                List<ObjectType> list3 = new List<ObjectType>();
                // Every object gets an Index element written with ToHexDec, although the reader
                // treats Index as optional. Flags and Info are emitted only when present.
                foreach (KeyValuePair<uint, EcInfoOdObject> item5 in profileInfo.ObjectDictionary.Objects)
                {
                    ObjectType objectType = new ObjectType
                    {
                        BitSize = Convert.ToInt32(item5.Value.BitSize),
                        Name = ConvertTextToNames(item5.Value.Name),
                        Type = item5.Value.TypeName,
                        Index = new ObjectTypeIndex
                        {
                            Value = EcXmlUtility.ToHexDec(item5.Value.Index),
                            DependOnSlot = item5.Value.DependOnSlot,
                            DependOnSlotGroup = item5.Value.DependOnSlotGroup,
                            OverwrittenByModule = item5.Value.OverwrittenByModule
                        }
                    };
                    if (item5.Value.Flags != null)
                    {
                        objectType.Flags = WriteObjectTypeFlags(item5.Value.Flags);
                    }
                    if (item5.Value.Info != null)
                    {
                        objectType.Info = WriteObjectInfo(item5.Value.Info);
                    }
                    list3.Add(objectType);
                }
                dictionaryType.Objects = list3.ToArray();
                profile.Item = dictionaryType;
            }
            // Empty or missing diagnostics leave Items1 untouched, so no Diagnostics element is
            // produced.
            if (profileInfo.DiagMessages != null && profileInfo.DiagMessages.Count > 0)
            {
                List<DiagnosticsTypeDiagMessage> list4 = new List<DiagnosticsTypeDiagMessage>();
                foreach (KeyValuePair<uint, EcEsiText> diagMessage in profileInfo.DiagMessages)
                {
                    DiagnosticsTypeDiagMessage diagnosticsTypeDiagMessage = new DiagnosticsTypeDiagMessage
                    {
                        TextId = EcXmlUtility.ToHexDec(diagMessage.Key),
                        MessageText = ConvertTextToNames(diagMessage.Value)
                    };
                    list4.Add(diagnosticsTypeDiagMessage);
                }
                // All messages go into one DiagnosticsType in a one-element Items1 array, the only
                // shape BuildProfile accepts.
                List<object> list5 = new List<object>();
                list5.Add(new DiagnosticsType
                {
                    DiagMessage = list4.ToArray()
                });
                profile.Items1 = list5.ToArray();
            }
        }

        /// <summary>
        /// Converts the specified mailbox.
        /// </summary>
        /// <param name="initCommands">The mailbox.</param>
        private ModuleTypeMailbox ModuleMailboxToXsd(List<EcEsiInfoCoeInitCommand> initCommands)
        {
            // Builds a mailbox that always contains a CoE section; an empty command list yields an
            // empty InitCmd array, not a missing one.
            ModuleTypeMailbox moduleTypeMailbox = new ModuleTypeMailbox
            {
                CoE = new ModuleTypeMailboxCoE()
            };
            List<ModuleTypeMailboxCoEInitCmd> list = new List<ModuleTypeMailboxCoEInitCmd>();
            // Commands keep their list order; each transition set is converted by
            // ModuleCoeTransitionsToXsd, and the index is written with ToHexDec together with its
            // slot-dependency flags.
            foreach (EcEsiInfoCoeInitCommand item in initCommands)
            {
                ModuleTypeMailboxCoEInitCmd moduleTypeMailboxCoEInitCmd = new ModuleTypeMailboxCoEInitCmd
                {
                    Transition = this.ModuleCoeTransitionsToXsd(item.Transition)
                };
                moduleTypeMailboxCoEInitCmd.Index = new ModuleTypeMailboxCoEInitCmdIndex
                {
                    DependOnSlot = item.DependOnSlot,
                    DependOnSlotGroup = item.DependOnSlotGroup,
                    Value = EcXmlUtility.ToHexDec(item.Index)
                };
                uint subIndex = item.SubIndex;
                moduleTypeMailboxCoEInitCmd.SubIndex = subIndex.ToString();
                moduleTypeMailboxCoEInitCmd.Data = new ModuleTypeMailboxCoEInitCmdData
                {
                    Value = item.Data
                };
                moduleTypeMailboxCoEInitCmd.Comment = item.Comment;
                // A null Fixed is written as false, so the XSD value is always defined even when
                // the model left it open.
                moduleTypeMailboxCoEInitCmd.Fixed = item.Fixed ?? false;
                moduleTypeMailboxCoEInitCmd.CompleteAccess = item.CompleteAccess;
                list.Add(moduleTypeMailboxCoEInitCmd);
            }
            moduleTypeMailbox.CoE.InitCmd = list.ToArray();
            return moduleTypeMailbox;
        }

        /// <summary>
        /// Converts the specifed mail box.
        /// </summary>
        /// <param name="mailbox">The mail box.</param>
        private List<EcEsiInfoCoeInitCommand> ToInitCommands(ModuleTypeMailbox mailbox)
        {
            // The result is never null: a missing mailbox, CoE section or InitCmd array each give
            // an empty list.
            List<EcEsiInfoCoeInitCommand> list = new List<EcEsiInfoCoeInitCommand>();
            if (mailbox != null && mailbox.CoE != null && mailbox.CoE.InitCmd != null)
            {
                ModuleTypeMailboxCoEInitCmd[] initCmd = mailbox.CoE.InitCmd;
                foreach (ModuleTypeMailboxCoEInitCmd moduleTypeMailboxCoEInitCmd in initCmd)
                {
                    // Each InitCmd must carry an Index and a Data element, since both are
                    // dereferenced without a check. The index is parsed as hex and the transitions
                    // are mapped back by ModuleCoeTransitionsToEsi.
                    EcEsiInfoCoeInitCommand item = new EcEsiInfoCoeInitCommand
                    {
                        Transition = this.ModuleCoeTransitionsToEsi(moduleTypeMailboxCoEInitCmd.Transition),
                        Index = EcXmlUtility.ParseHexUInt32(moduleTypeMailboxCoEInitCmd.Index.Value),
                        DependOnSlot = moduleTypeMailboxCoEInitCmd.Index.DependOnSlot,
                        DependOnSlotGroup = moduleTypeMailboxCoEInitCmd.Index.DependOnSlotGroup,
                        SubIndex = EcXmlUtility.ParseHexUInt32(moduleTypeMailboxCoEInitCmd.SubIndex),
                        Data = moduleTypeMailboxCoEInitCmd.Data.Value,
                        Comment = moduleTypeMailboxCoEInitCmd.Comment,
                        Fixed = moduleTypeMailboxCoEInitCmd.Fixed,
                        CompleteAccess = moduleTypeMailboxCoEInitCmd.CompleteAccess
                    };
                    list.Add(item);
                }
            }
            return list;
        }

        /// <summary>
        /// Converts the profile PDO group.
        /// </summary>
        /// <param name="pdoGroups">The pdo groups.</param>
        private DeviceTypeSlotsModulePdoGroup[] ModulePdoGroupsToXsd(List<EcEsiInfoModulePdoGroup> pdoGroups)
        {
            // Each model group becomes one XSD group in the same order; a missing model value
            // becomes an unset XSD field.
            List<DeviceTypeSlotsModulePdoGroup> list = new List<DeviceTypeSlotsModulePdoGroup>();
            foreach (EcEsiInfoModulePdoGroup item in pdoGroups)
            {
                DeviceTypeSlotsModulePdoGroup pdoGroup = new DeviceTypeSlotsModulePdoGroup();
                // A null Alignment is written as 0 with AlignmentSpecified false, which
                // ToPdoGroupList turns back into null.
                pdoGroup.Alignment = ((!item.Alignment.HasValue) ? 0 : ((int)item.Alignment.Value));
                pdoGroup.AlignmentSpecified = item.Alignment.HasValue;
                // RxPdo and TxPdo stay null when the model has no value, and otherwise hold the
                // text form of the number.
                pdoGroup.RxPdo = ((!item.RxPdo.HasValue) ? null : item.RxPdo.ToString());
                pdoGroup.TxPdo = ((!item.TxPdo.HasValue) ? null : item.TxPdo.ToString());
                list.Add(pdoGroup);
            }
            return list.ToArray();
        }

        /// <summary>
        /// Converts the PDO group.
        /// </summary>
        /// <param name="pdoGroups">The pdo groups.</param>
        private List<EcEsiInfoModulePdoGroup> ToPdoGroupList(DeviceTypeSlotsModulePdoGroup[] pdoGroups)
        {
            List<EcEsiInfoModulePdoGroup> list = new List<EcEsiInfoModulePdoGroup>();
            // A missing PdoGroup array gives an empty list instead of null, so callers can
            // enumerate the result directly.
            if (pdoGroups == null)
            {
                return list;
            }
            foreach (DeviceTypeSlotsModulePdoGroup xsdGroup in pdoGroups)
            {
                EcEsiInfoModulePdoGroup pdoGroup = new EcEsiInfoModulePdoGroup();
                // Alignment is read only when AlignmentSpecified is set, so a written 0 with the
                // flag cleared comes back as null.
                pdoGroup.Alignment = (xsdGroup.AlignmentSpecified ? new uint?((uint)xsdGroup.Alignment) : null);
                pdoGroup.RxPdo = EcXmlUtility.ParseHexUInt32B(xsdGroup.RxPdo);
                pdoGroup.TxPdo = EcXmlUtility.ParseHexUInt32B(xsdGroup.TxPdo);
                list.Add(pdoGroup);
            }
            return list;
        }

        /// <summary>
        /// Converts slot group data to XSD. The group number is written with ToHexDec, the name
        /// through ConvertTextToNames, and the image data is passed through as the untyped Item.
        /// </summary>
        private DeviceTypeSlotsSlotGroupData[] SlotGroupDataToXsd(List<EcEsiInfoSlotGroupData> slotGroups)
        {
            List<DeviceTypeSlotsSlotGroupData> list = new List<DeviceTypeSlotsSlotGroupData>();
            foreach (EcEsiInfoSlotGroupData item in slotGroups)
            {
                // The order of the model list is kept, and the image data object is assigned as
                // is.
                DeviceTypeSlotsSlotGroupData deviceTypeSlotsSlotGroupData = new DeviceTypeSlotsSlotGroupData
                {
                    SlotGroup = EcXmlUtility.ToHexDec(item.SlotGroup),
                    Name = ConvertTextToNames(item.Name),
                    Item = item.ImageData
                };
                list.Add(deviceTypeSlotsSlotGroupData);
            }
            return list.ToArray();
        }

        /// <summary>
        /// Reads XSD slot group data back into the model and mirrors SlotGroupDataToXsd. A null
        /// array gives an empty list.
        /// </summary>
        private List<EcEsiInfoSlotGroupData> ToSlotGroupDataList(DeviceTypeSlotsSlotGroupData[] slotGroups)
        {
            List<EcEsiInfoSlotGroupData> list = new List<EcEsiInfoSlotGroupData>();
            if (slotGroups == null)
            {
                return list;
            }
            foreach (DeviceTypeSlotsSlotGroupData slotGroupData in slotGroups)
            {
                // SlotGroup is parsed with ParseHexInt, the counterpart of ToHexDec on the write
                // side. The untyped Item is turned back into bytes by AsByteArray.
                EcEsiInfoSlotGroupData item = new EcEsiInfoSlotGroupData
                {
                    SlotGroup = EcXmlUtility.ParseHexInt(slotGroupData.SlotGroup),
                    Name = ConvertNamesToText(slotGroupData.Name),
                    ImageData = AsByteArray(slotGroupData.Item)
                };
                list.Add(item);
            }
            return list;
        }
    }
}
