/*
 * Converts slot, module, EEPROM, port, transition and DC operation-mode data in both directions
 * between the ESI engine model (EcEsiInfo* types) and the XSD-generated XML types. Import methods
 * read generated XML objects and build model objects tied to a parent list, slave or DC object
 * that the caller supplies, and export methods build fresh XML objects from the model. Numeric XML
 * text goes through the EcXmlUtility hex/decimal helpers, and enum mappings fall back to a fixed
 * default for unlisted values. Transitions and port types are matched against localized Messages
 * strings, so the import and export sides must use the same texts.
 */
using System;
using System.Collections.Generic;
using EcEniEngine;
using EcEniEngine.Xsd.Generated;
using EcWrapperDotNet;
using Localization;
using EcEniEngine.Xml.Esi;


namespace EniImport
{
	internal partial class EsiXsdConverter
	{
		/// <summary>
		/// Builds one EcEsiInfoSlot per XML slot, in input order, each constructed with eniSlotList
		/// as its owner; the slots are only returned, and nothing here adds them to eniSlotList. An
		/// empty array yields an empty list, and a null array throws in the foreach.
		/// </summary>
		private IEnumerable<EcEsiInfoSlot> ImportSlots(SlotType[] xmlSlots, EcEsiInfoSlotList eniSlotList)
		{
			List<EcEsiInfoSlot> slotsList = new List<EcEsiInfoSlot>();

			foreach (SlotType xmlSlot in xmlSlots)
			{
                // TreeviewType is taken from the XML only when TreeViewSpecified is set; otherwise
                // it stays at the enum default, which ExportSlots reads as "not specified".
                EcEsiInfoSlot slot = new EcEsiInfoSlot(eniSlotList)
				{
                    SlotGroup = EcXmlUtility.ParseHexUInt32(xmlSlot.SlotGroup),
                    MinInstances = EcXmlUtility.ParseHexUInt32(xmlSlot.MinInstances),
                    MaxInstances = EcXmlUtility.ParseHexUInt32(xmlSlot.MaxInstances),
                    SlotPdoIncrement = EcXmlUtility.ParseHexUInt32(xmlSlot.SlotPdoIncrement), 
					SlotGroupPdoIncrement = EcXmlUtility.ParseHexUInt32(xmlSlot.SlotGroupPdoIncrement),
					SlotIndexIncrement = EcXmlUtility.ParseHexUInt32(xmlSlot.SlotIndexIncrement),
					SlotGroupIndexIncrement = EcXmlUtility.ParseHexUInt32(xmlSlot.SlotGroupIndexIncrement),
					TreeviewType = xmlSlot.TreeViewSpecified ? this.ToEsiTreeviewType(xmlSlot.TreeView) : default(EEsiTreeviewType),
					Name = ConvertNamesToText(xmlSlot.Name), 
					ImageData16X14 = AsByteArray(xmlSlot.Item) 
				};

				// Module idents or classes
                if (xmlSlot.Items != null)
				{
                    // The type of the first element alone decides whether the slot gets module
                    // classes or module idents. Each importer then skips elements of the other
                    // type, so a mixed array yields only one kind.
                    if (xmlSlot.Items[0] is SlotTypeModuleClass)
					{
                        slot.ModuleClasses = ImportModuleClasses(xmlSlot.Items);
					}
                    else if (xmlSlot.Items[0] is SlotTypeModuleIdent)
					{
                        slot.ModuleIdents = ImportModuleIdents(xmlSlot.Items);
					}
				}

				slotsList.Add(slot);
			}

			return slotsList;
		}

		/// <summary>
		/// Mirror of ImportSlots: a numeric field equal to uint.MaxValue is written as null, so
		/// that attribute is left out. For example, SlotGroup = uint.MaxValue gives no SlotGroup,
		/// while 5 is written through ToHexDec. The image is always tagged as Image16x14.
		/// </summary>
		private SlotType[] ExportSlots(EcEsiInfoSlotList eniSlotList)
		{
			List<SlotType> slotsList = new List<SlotType>();

			foreach (var item in eniSlotList.Items)
			{
                SlotType xmlSlot = new SlotType()                
				{
                    SlotGroup = item.SlotGroup != uint.MaxValue ? EcXmlUtility.ToHexDec(item.SlotGroup) : null,
                    MinInstances = item.MinInstances != uint.MaxValue ? EcXmlUtility.ToHexDec(item.MinInstances) : null,
                    MaxInstances = item.MaxInstances != uint.MaxValue ? EcXmlUtility.ToHexDec(item.MaxInstances) : null,
                    SlotPdoIncrement = item.SlotPdoIncrement != uint.MaxValue ? EcXmlUtility.ToHexDec(item.SlotPdoIncrement) : null, 
					SlotGroupPdoIncrement = item.SlotGroupPdoIncrement != uint.MaxValue ? EcXmlUtility.ToHexDec(item.SlotGroupPdoIncrement) : null,
					SlotIndexIncrement = item.SlotIndexIncrement != uint.MaxValue ? EcXmlUtility.ToHexDec(item.SlotIndexIncrement) : null,
					SlotGroupIndexIncrement = item.SlotGroupIndexIncrement != uint.MaxValue ? EcXmlUtility.ToHexDec(item.SlotGroupIndexIncrement) : null,
					TreeView = this.ToXsdTreeView(item.TreeviewType),
					TreeViewSpecified = item.TreeviewType != default(EEsiTreeviewType),
					Name = ConvertTextToNames(item.Name), 
					Item = item.ImageData16X14,
					ItemElementName = ItemChoiceType4.Image16x14
				};

				// Module idents or classes
				if (item.ModuleClasses.Count > 0)
				{
                    // Classes take precedence: when both lists are non-empty, only the classes are
                    // written and the idents are dropped. When both are empty, Items stays unset.
                    xmlSlot.Items = ConvertEniModuleClasses(item.ModuleClasses);
				}
				else if (item.ModuleIdents.Count > 0)
				{
                    xmlSlot.Items = ConvertEniModuleIdents(item.ModuleIdents);
				}

				slotsList.Add(xmlSlot);
			}

			return slotsList.ToArray();
		}

		/// <summary>
		/// Each ident becomes one SlotTypeModuleIdent with its value written through ToHexDec and
		/// Default written with ToString. ImportModuleIdents reads the value back with
		/// ParseHexUInt32 and ParseBoolean.
		/// </summary>
		private object[] ConvertEniModuleIdents(List<EcEsiInfoModuleIdent> identList)
		{
			List<object> identTypes = new List<object>();

			foreach (EcEsiInfoModuleIdent obj in identList)
			{
                SlotTypeModuleIdent xmlIdent = new SlotTypeModuleIdent() 
				{ 
					Value = EcXmlUtility.ToHexDec(obj.Ident),
					Default = obj.Default.ToString()
				};
                identTypes.Add(xmlIdent);
			}

			return identTypes.ToArray();
		}

		/// <summary>
		/// Only SlotTypeModuleIdent elements are converted, and any other objects in the array are
		/// ignored. An array with no idents yields an empty list.
		/// </summary>
		private List<EcEsiInfoModuleIdent> ImportModuleIdents(object[] identList)
		{
			List<EcEsiInfoModuleIdent> slotIdents = new List<EcEsiInfoModuleIdent>();

			foreach (object obj in identList)
			{
                if (obj is SlotTypeModuleIdent)
                {
                    SlotTypeModuleIdent xmlIdent = obj as SlotTypeModuleIdent;
                    EcEsiInfoModuleIdent eniIdent = new EcEsiInfoModuleIdent()
                    {
                        Ident = EcXmlUtility.ParseHexUInt32(xmlIdent.Value),
                        Default = EcXmlUtility.ParseBoolean(xmlIdent.Default)
                    };
                    slotIdents.Add(eniIdent);
                }
			}

			return slotIdents;
		}

		/// <summary>
		/// A null VendorId leaves the XML attribute out; otherwise its ToString form is written,
		/// which is what ImportModuleClasses feeds back into Convert.ToUInt32.
		/// </summary>
		private object[] ConvertEniModuleClasses(List<EcEsiInfoModuleClass> classList)
		{
			List<object> classTypes = new List<object>();

			foreach (EcEsiInfoModuleClass eniClass in classList)
			{
				SlotTypeModuleClass xmlClass = new SlotTypeModuleClass()
				{
					Name = ConvertTextToNames(eniClass.Name), 
					Item = eniClass.ImageData16X14, 
					ItemElementName = ItemChoiceType3.Image16x14,
                    VendorId = eniClass.VendorId != null ? eniClass.VendorId.ToString() : null,
                    Class = eniClass.Class
				};
				classTypes.Add(xmlClass);
			}

			return classTypes.ToArray();
		}

		/// <summary>
		/// Only SlotTypeModuleClass elements are converted. VendorId goes through Convert.ToUInt32,
		/// so text that is not a plain number (such as a hex form) throws a FormatException instead
		/// of being skipped.
		/// </summary>
		private List<EcEsiInfoModuleClass> ImportModuleClasses(object[] classList)
		{
			List<EcEsiInfoModuleClass> slotClasses = new List<EcEsiInfoModuleClass>();

			foreach (object obj in classList)
			{
                if (obj is SlotTypeModuleClass)
                {
                    SlotTypeModuleClass xmlClass = obj as SlotTypeModuleClass;
                    EcEsiInfoModuleClass eniClass = new EcEsiInfoModuleClass()
                    {
                        Name = ConvertNamesToText(xmlClass.Name), 
                        ImageData16X14 = AsByteArray(xmlClass.Item),
                        VendorId = xmlClass.VendorId != null ? (uint?)Convert.ToUInt32(xmlClass.VendorId) : null,
                        Class = xmlClass.Class
                    };
                    slotClasses.Add(eniClass);
                }
			}

			return slotClasses;
		}

		/// <summary>
		/// The four known tree-view values map by name. Any other value, including ones added to
		/// the model enum later, is written as NoTreeview.
		/// </summary>
		private SlotTypeTreeView ToXsdTreeView(EEsiTreeviewType treeview)
		{
			switch (treeview)
			{
				case EEsiTreeviewType.GroupType5: return SlotTypeTreeView.GroupType5;
				case EEsiTreeviewType.GroupType4: return SlotTypeTreeView.GroupType4;
				case EEsiTreeviewType.GroupType2: return SlotTypeTreeView.GroupType2;
				case EEsiTreeviewType.NoTreeview: return SlotTypeTreeView.NoTreeview;
				default: return SlotTypeTreeView.NoTreeview;
			}
		}

		/// <summary>
		/// Reverse of ToXsdTreeView, with the same NoTreeview fallback for unlisted XSD values.
		/// </summary>
		private EEsiTreeviewType ToEsiTreeviewType(SlotTypeTreeView treeview)
		{
			switch (treeview)
			{
				case SlotTypeTreeView.GroupType5: return EEsiTreeviewType.GroupType5;
				case SlotTypeTreeView.GroupType4: return EEsiTreeviewType.GroupType4;
				case SlotTypeTreeView.GroupType2: return EEsiTreeviewType.GroupType2;
				case SlotTypeTreeView.NoTreeview: return EEsiTreeviewType.NoTreeview;
				default: return EEsiTreeviewType.NoTreeview;
			}
		}

		/// <summary>
		/// Only I, IP and PO have their own text. Every other value, including None, is rendered
		/// with the SO text.
		/// </summary>
		private string TransitionToString(EcEsiTransitionType transitionType)
		{
			switch (transitionType)
			{
				case EcEsiTransitionType.I:
					return Messages.TransitionI();
				case EcEsiTransitionType.IP:
					return Messages.TransitionIP();
				case EcEsiTransitionType.PO:
					return Messages.TransitionPO();
				default:
					return Messages.TransitionSO();
			}
		}

		/// <summary>
		/// Exact, case-sensitive string comparison against the same localized texts. The SO text,
		/// or any unmatched string, parses to None, so TransitionToString(SO) followed by
		/// ParseTransition gives None.
		/// </summary>
		private EcEsiTransitionType ParseTransition(string transitionType)
		{
			if (transitionType == Messages.TransitionI())
				return EcEsiTransitionType.I;
			else if (transitionType == Messages.TransitionIP())
				return EcEsiTransitionType.IP;
			else if (transitionType == Messages.TransitionPO())
				return EcEsiTransitionType.PO;
			else
				return EcEsiTransitionType.None;
		}

		/// <summary>
		/// Copies the EtherCAT P supply data for both the Up and Us rails. Each value is cast to
		/// float, so it keeps only single precision in the XML.
		/// </summary>
		internal static InfoTypePortEtherCATp ToXsdPortEtherCat(EcEsiInfoSlave.Port port)
		{
			return new InfoTypePortEtherCATp()
			{
				Up = new InfoTypePortEtherCATpUP()
				{
					MaxCurrent = (float)port.MaxCurrentUp,
					Resistance = (float)port.ResistanceUp,
				},
				Us = new InfoTypePortEtherCATpUS()
				{
					MaxCurrent = (float)port.MaxCurrentUs,
					Resistance = (float)port.ResistanceUs,
				}
			};
		}

        /// <summary>
        /// Matches the localized MII and EBUS texts exactly. Any other string, including the RJ45
        /// text and null, yields RJ45.
        /// </summary>
        internal static InfoTypePortType ParsePortType(string connectorType)
        {
            if (connectorType == Messages.PortTypeMii())
                return InfoTypePortType.MII;
            else if (connectorType == Messages.PortTypeEbus())
                return InfoTypePortType.EBUS;
            return InfoTypePortType.RJ45;
        }

		/// <summary>
		/// Reverse of ParsePortType: any type other than MII or EBUS is rendered with the RJ45
		/// text.
		/// </summary>
		private string PortTypeToString(InfoTypePortType signalType)
		{
			switch (signalType)
			{
				case InfoTypePortType.MII: return Messages.PortTypeMii();
				case InfoTypePortType.EBUS: return Messages.PortTypeEbus();
				default: return Messages.PortTypeRj45();
			}
		}

		/// <summary>
		/// One-to-one mapping of the load type, with NotApplicable as the fallback for unlisted
		/// values.
		/// </summary>
		private EcEsiInfoSlave.CurrentTypes ToEsiCurrentType(EtherCATPLoadType loadType)
		{
			switch (loadType)
			{
				case EtherCATPLoadType.High: return EcEsiInfoSlave.CurrentTypes.High;
				case EtherCATPLoadType.Low: return EcEsiInfoSlave.CurrentTypes.Low;
				case EtherCATPLoadType.NotApplicable: return EcEsiInfoSlave.CurrentTypes.NotApplicable;
				default: return EcEsiInfoSlave.CurrentTypes.NotApplicable;
			}
        }

        /// <summary>
        /// Reverse of ToEsiCurrentType, with the same NotApplicable fallback.
        /// </summary>
        internal static EtherCATPLoadType ToXsdLoadType(EcEsiInfoSlave.CurrentTypes loadType)
		{
			switch (loadType)
			{
				case EcEsiInfoSlave.CurrentTypes.High: return EtherCATPLoadType.High;
				case EcEsiInfoSlave.CurrentTypes.Low: return EtherCATPLoadType.Low;
				case EcEsiInfoSlave.CurrentTypes.NotApplicable: return EtherCATPLoadType.NotApplicable;
				default: return EtherCATPLoadType.NotApplicable;
			}
        }

        /// <summary>
        /// Items and ItemsElementName are parallel arrays, and the name at each index tags the
        /// object at that index, so both lists are always appended together. The order is Data,
        /// ByteSize, ConfigData, BootStrap, then categories. For example, with Data set, no
        /// ConfigData or BootStrap and two categories, the names are [Data, ByteSize, CategoryItem,
        /// CategoryItem].
        /// </summary>
        internal static DeviceTypeEeprom ToXsdEeprom(EcEsiInfoEeprom eniEeprom)
		{
            DeviceTypeEeprom xmlEeprom = new DeviceTypeEeprom();
			List<ItemsChoiceType2> itemTypes = new List<ItemsChoiceType2>();
			List<object> itemObjects = new List<object>();

			xmlEeprom.AssignToPdi = eniEeprom.AssignToPdi;

            if (eniEeprom.Data != null)
			{
                itemTypes.Add(ItemsChoiceType2.Data);
                itemObjects.Add(eniEeprom.Data);
			}

            itemTypes.Add(ItemsChoiceType2.ByteSize);
            // ByteSize is always written, even when it is zero. In an unchecked context, values
            // above int.MaxValue wrap negative: 0x80000000 becomes -2147483648, and ImportEeprom's
            // (uint)(Int32) cast restores 0x80000000.
            itemObjects.Add((int)eniEeprom.ByteSize);

            if (eniEeprom.ConfigData != null)
			{
                itemTypes.Add(ItemsChoiceType2.ConfigData);
                itemObjects.Add(eniEeprom.ConfigData);
			}

            if (eniEeprom.BootStrap != null)
			{
                itemTypes.Add(ItemsChoiceType2.BootStrap);
                itemObjects.Add(eniEeprom.BootStrap);
			}

            foreach (EcEsiInfoEeprom.Category eniCategory in eniEeprom.Categories)
			{
				itemTypes.Add(ItemsChoiceType2.CategoryItem);
				itemObjects.Add(ExportEepromCategory(eniCategory));
			}
            xmlEeprom.Items = itemObjects.ToArray();
            xmlEeprom.ItemsElementName = itemTypes.ToArray();

			return xmlEeprom;
		}

        /// <summary>
        /// Walks Items by index and reads the tag from ItemsElementName[i], so the two arrays must
        /// be aligned and the names array at least as long. When a single-valued element repeats,
        /// the later one overwrites the earlier. Categories are collected in document order and
        /// appended to the model's existing Categories.
        /// </summary>
        private EcEsiInfoEeprom ImportEeprom(DeviceTypeEeprom xmlEeprom, EcEsiInfoSlave eniSlave)
		{
            EcEsiInfoEeprom eniEeprom = new EcEsiInfoEeprom(eniSlave);

            eniEeprom.AssignToPdi = xmlEeprom.AssignToPdi;

            if (xmlEeprom.Items != null)
            {
                List<EcEsiInfoEeprom.Category> eniCategories = new List<EcEsiInfoEeprom.Category>();

                for (int i = 0; i < xmlEeprom.Items.Length; i++)
                {
                    switch (xmlEeprom.ItemsElementName[i])
                    {
                        case ItemsChoiceType2.BootStrap:
                            eniEeprom.BootStrap = (Byte[])xmlEeprom.Items[i];
                            break;
                        case ItemsChoiceType2.ByteSize:
                            // ByteSize may arrive boxed as either UInt32 or Int32. Unboxing must
                            // name the exact boxed type, since unboxing an int directly as uint
                            // throws InvalidCastException, hence the type test.
                            if (xmlEeprom.Items[i] is UInt32)
                                eniEeprom.ByteSize = (uint)xmlEeprom.Items[i];
                            else
                                eniEeprom.ByteSize = (uint)((Int32)xmlEeprom.Items[i]);
                            break;
                        case ItemsChoiceType2.CategoryItem:
                            eniCategories.Add(ImportEepromCategory((EepromTypeCategory)xmlEeprom.Items[i]));
                            break;
                        case ItemsChoiceType2.ConfigData:
                            eniEeprom.ConfigData = (Byte[])xmlEeprom.Items[i];
                            break;
                        case ItemsChoiceType2.Data:
                            eniEeprom.Data = (Byte[])xmlEeprom.Items[i];
                            break;
                    }
                }

                eniEeprom.Categories.AddRange(eniCategories);
            }
            

            return eniEeprom;
		}

		/// <summary>
		/// Reads CatNo from its nested Value and casts it to uint. When Item is null, all data
		/// fields are left unset. An element name not handled below is ignored, and each cast
		/// requires the item to be boxed as exactly that type.
		/// </summary>
		private EcEsiInfoEeprom.Category ImportEepromCategory(EepromTypeCategory xmlCategory)
		{
            EcEsiInfoEeprom.Category eniCategory = new EcEsiInfoEeprom.Category()
            {
                CatNo = (uint)xmlCategory.CatNo.Value
            };

			if (xmlCategory.Item != null)
			{
				switch (xmlCategory.ItemElementName)
				{
					case ItemChoiceType5.DataBlob:
                        eniCategory.Data = (Byte[])xmlCategory.Item;
						break;
					case ItemChoiceType5.DataString:
                        eniCategory.DataString = xmlCategory.Item.ToString();
						break;
					case ItemChoiceType5.Dataudint:
                        eniCategory.DataUdint = (UInt32)xmlCategory.Item;
						break;
					case ItemChoiceType5.DataUint:
                        eniCategory.DataUint = (UInt16)xmlCategory.Item;
						break;
				}
			}

            return eniCategory;
		}

        /// <summary>
        /// Only one payload is written, picked in priority order: Data, then DataString, then
        /// DataUdint, then DataUint. For example, a category with both DataString and DataUint set
        /// exports only the string.
        /// </summary>
        internal static EepromTypeCategory ExportEepromCategory(EcEsiInfoEeprom.Category eniCategory)
        {
            EepromTypeCategory xmlCategory = new EepromTypeCategory() 
			{
                CatNo = new EepromTypeCategoryCatNo() { Value = (int)eniCategory.CatNo }
			};

            // When every payload is null, these defaults remain, and the category is written with
            // a bare object tagged as DataBlob.
            ItemChoiceType5 itemType = ItemChoiceType5.DataBlob;
            object item = new object();

            if (eniCategory.Data != null)
            {
                itemType = ItemChoiceType5.DataBlob;
                item = eniCategory.Data;
            }
            else if (eniCategory.DataString != null)
            {
                itemType = ItemChoiceType5.DataString;
                item = eniCategory.DataString;
            }
            else if (eniCategory.DataUdint != null)
            {
                itemType = ItemChoiceType5.Dataudint;
                item = eniCategory.DataUdint;
            }
            else if (eniCategory.DataUint != null)
            {
                itemType = ItemChoiceType5.DataUint;
                item = eniCategory.DataUint;
            }

            xmlCategory.ItemElementName = itemType;
            xmlCategory.Item = item;

			return xmlCategory;
		}

		/// <summary>
		/// A null list returns null, so the XML element can be left out, while an empty list
		/// returns an empty array.
		/// </summary>
		private DeviceTypeDCOpMode[] ConvertEniOpModesToXml(List<EcEsiInfoDcOpMode> eniOpModeList)
		{
			if (eniOpModeList == null)
				return null;

			List<DeviceTypeDCOpMode> retVal = new List<DeviceTypeDCOpMode>();

			foreach (EcEsiInfoDcOpMode eniOpMode in eniOpModeList)
			{
                // AssignActivate packs RegSyncControl into the high byte and RegLatch into the low
                // byte. For example, SyncControl 0x03 and Latch 0x00 give 0x0300, and
                // ImportDcOpModes splits the value back the same way.
                DeviceTypeDCOpMode xmlOpMode = new DeviceTypeDCOpMode()
                {
                    Name = eniOpMode.Name,
                    Desc = eniOpMode.Desc,
                    Sm = SyncManagersToXsd(eniOpMode.SmList),
                    AssignActivate = EcXmlUtility.ToHexDec(((uint)eniOpMode.RegSyncControl << 8) | eniOpMode.RegLatch)
                };

                // Each sync timing element is created only when its time value is present. Its
                // factor is flagged by FactorSpecified, with 0 as a placeholder when absent, so
                // import can restore the factor as null. The cycle time is cast to int.
                if (eniOpMode.CycleTimeSync0 != null) xmlOpMode.CycleTimeSync0 = new DeviceTypeDCOpModeCycleTimeSync0()
                {
                    FactorSpecified = eniOpMode.FactorCycleTimeSync0 != null,
                    Factor = eniOpMode.FactorCycleTimeSync0 != null ? eniOpMode.FactorCycleTimeSync0.Value : 0,
                    Value = (int)eniOpMode.CycleTimeSync0.Value
                };

                if (eniOpMode.CycleTimeSync1 != null) xmlOpMode.CycleTimeSync1 = new DeviceTypeDCOpModeCycleTimeSync1() 
				{
                    FactorSpecified = eniOpMode.FactorCycleTimeSync1 != null,
                    Factor = eniOpMode.FactorCycleTimeSync1 != null ? eniOpMode.FactorCycleTimeSync1.Value : 0,
                    Value = (int)eniOpMode.CycleTimeSync1.Value
				};

                // The shift time carries an Input flag in addition to the value and factor, and it
                // is copied as is.
                if (eniOpMode.ShiftTimeSync0 != null) xmlOpMode.ShiftTimeSync0 = new DeviceTypeDCOpModeShiftTimeSync0() 
				{
                    FactorSpecified = eniOpMode.FactorShiftTimeSync0 != null,
                    Factor = eniOpMode.FactorShiftTimeSync0 != null ? eniOpMode.FactorShiftTimeSync0.Value : 0,
                    Value = eniOpMode.ShiftTimeSync0 != null ? eniOpMode.ShiftTimeSync0.Value : 0,
                    Input = eniOpMode.InputShiftTimeSync0
				};

                if (eniOpMode.ShiftTimeSync1 != null) xmlOpMode.ShiftTimeSync1 = new DeviceTypeDCOpModeShiftTimeSync1() 
				{
                    FactorSpecified = eniOpMode.FactorShiftTimeSync1 != null,
                    Factor = eniOpMode.FactorShiftTimeSync1 != null ? eniOpMode.FactorShiftTimeSync1.Value : 0,
                    Value = eniOpMode.ShiftTimeSync1 != null ? eniOpMode.ShiftTimeSync1.Value : 0,
                    Input = eniOpMode.InputShiftTimeSync1
				};

				retVal.Add(xmlOpMode);
			}

			return retVal.ToArray();
		}

		/// <summary>
		/// Mirror of ConvertEniOpModesToXml: a null array returns null. Each op mode is constructed
		/// with eniDc as its owner but is only returned, not added to eniDc here.
		/// </summary>
		private List<EcEsiInfoDcOpMode> ImportDcOpModes(DeviceTypeDCOpMode[] xmlOpModeList, EcEsiInfoDc eniDc)
		{
			if (xmlOpModeList == null)
				return null;

			List<EcEsiInfoDcOpMode> retVal = new List<EcEsiInfoDcOpMode>();

			foreach (DeviceTypeDCOpMode xmlOpMode in xmlOpModeList)
			{
                // AssignActivate is parsed twice. The low byte becomes RegLatch, and the value
                // shifted right by 8 and truncated to a byte becomes RegSyncControl. For example,
                // 0x0300 gives Latch 0x00 and SyncControl 0x03, and any bits above the lowest 16
                // are dropped.
                EcEsiInfoDcOpMode eniOpMode = new EcEsiInfoDcOpMode(eniDc)
                {
                    Name = xmlOpMode.Name,
                    Desc = xmlOpMode.Desc,
                    SmList = SyncManagersToEsi(xmlOpMode.Sm),
                    RegLatch = (Byte)EcXmlUtility.ParseHexUInt32(xmlOpMode.AssignActivate),
                    RegSyncControl = (Byte)(EcXmlUtility.ParseHexUInt32(xmlOpMode.AssignActivate) >> 8)
                };

                // Absent timing elements leave the model fields untouched. A factor is set to null
                // unless FactorSpecified is true, which undoes the 0 placeholder written on
                // export.
                if (xmlOpMode.CycleTimeSync0 != null)
                {
                    // The cycle time is cast from the XML integer to UInt32.
                    eniOpMode.CycleTimeSync0 = (UInt32)xmlOpMode.CycleTimeSync0.Value;
                    eniOpMode.FactorCycleTimeSync0 = xmlOpMode.CycleTimeSync0.FactorSpecified ? (Int32?)xmlOpMode.CycleTimeSync0.Factor : null;
                }

                if (xmlOpMode.CycleTimeSync1 != null)
                {
                    eniOpMode.CycleTimeSync1 = (UInt32)xmlOpMode.CycleTimeSync1.Value;
                    eniOpMode.FactorCycleTimeSync1 = xmlOpMode.CycleTimeSync1.FactorSpecified ? (Int32?)xmlOpMode.CycleTimeSync1.Factor : null;
                }

                // The shift value is assigned without a cast, together with its factor and the
                // Input flag.
                if (xmlOpMode.ShiftTimeSync0 != null)
				{
                    eniOpMode.ShiftTimeSync0 = xmlOpMode.ShiftTimeSync0.Value;
                    eniOpMode.FactorShiftTimeSync0 = xmlOpMode.ShiftTimeSync0.FactorSpecified ? (Int32?)xmlOpMode.ShiftTimeSync0.Factor : null;
                    eniOpMode.InputShiftTimeSync0 = xmlOpMode.ShiftTimeSync0.Input;
                }

                if (xmlOpMode.ShiftTimeSync1 != null)
                {
                    eniOpMode.ShiftTimeSync1 = xmlOpMode.ShiftTimeSync1.Value;
                    eniOpMode.FactorShiftTimeSync1 = xmlOpMode.ShiftTimeSync1.FactorSpecified ? (Int32?)xmlOpMode.ShiftTimeSync1.Factor : null;
                    eniOpMode.InputShiftTimeSync1 = xmlOpMode.ShiftTimeSync1.Input;
                }          

				retVal.Add(eniOpMode);
			}

			return retVal;
		}
	}
}
