/*
 * Builds a CoE object dictionary for a slave from an EcInfoOd dictionary, taken either from the
 * slave itself or from an ESI object dictionary. The public entry points check their inputs, then
 * the private CreateOd walks the info objects and seeds an EcEniCoeOdObject for each.
 * CreateEcEniCoeOdObject resolves the object's data type, and the three-argument
 * CreateEcEniCoeOdObjectStuff dispatches on its kind. Simple types become one entry and enums an
 * entry with constants, while arrays and complex types expand per element or member.
 * ConvertInfoOdAccessFlags derives the access for each EtherCAT state.
 */
using System;
using System.Linq;
using SeldaLor.UpgradeV30;

namespace EcEniEngine
{
	/// <summary>
	/// A helper class for <see cref="EcEniCoeOd"/> generating it's object from an <see cref="EcInfoOd"/> object
	/// </summary>
	public class EcEniCoeOdCreator
	{
		/// <summary>
		/// Slave whose context, info dictionary, device, address and name feed the conversion; when
		/// it is null, both public creation methods return null.
		/// </summary>
		private readonly EcEniSlave m_EniSlave;

		/// <summary>
		/// Konstructor
		/// </summary>
		/// <param name="slave">Reference to a slave</param>
		public EcEniCoeOdCreator(EcEniSlave slave)		
		{
			m_EniSlave = slave;
		}

		/// <summary>
		/// Creates OD objects from an EcInfoOd
		/// </summary>		
		/// <returns>created OD object</returns>
		public EcEniCoeOd CreateOd(bool loadIndicesOnly = false)
		{
			// Each link of the chain (slave, context, ESI info, ESI document, info dictionary)
			// must exist; a missing one yields null rather than an exception.
			if (m_EniSlave == null)
				return null;

			if (m_EniSlave.GetSlaveContext() == null)
				return null;

			if (m_EniSlave.GetSlaveContext().EsiInfo == null)
				return null;

			if (m_EniSlave.GetSlaveContext().EsiInfo.Document == null)
				return null;

			if (m_EniSlave.GetInfoOd() == null)
				return null;

			var appInstance = m_EniSlave.Device.AppInstance;
			EcInfoOd od = m_EniSlave.GetInfoOd();

			return CreateOd(appInstance, od);
		}

		/// <summary>
		/// Creates OD objects from the dictionary of an ESI object dictionary (e.g. a profile
		/// dictionary), the same way CreateOd does from the slave's own dictionary.
		/// </summary>
		/// <returns>created OD object; null without dictionary or slave</returns>
		public EcEniCoeOd ConvertsEsiOdToEniOd(EcEniEngine.Xml.Esi.EcEsiOd esiOd)
		{
			// The ESI dictionary is built with the slave's own application instance and address,
			// so the result is attributed to this slave.
			if (m_EniSlave == null || esiOd == null || esiOd.Dictionary == null)
				return null;

			return CreateOd(m_EniSlave.Device.AppInstance, esiOd.Dictionary);
		}

		private EcEniCoeOd CreateOd(EcEniFile appInstance, EcInfoOd od)
		{
			var retVal = new EcEniCoeOd(appInstance, m_EniSlave.Address, od);

			using (var progressBar = EcProgressBar.Create(od.Objects.Count))
			{
				foreach (var entry in od.Objects)
				{
					var odObj = entry.Value;
					// The object shell takes index, name, slot dependency and bit size straight
					// from the info object; its entries are filled in by CreateEcEniCoeOdObject.
					var eniCoeOdObj = new EcEniCoeOdObject(retVal)
					{
						Index = entry.Key,
						Name = odObj.Name,
						DependOnSlot = odObj.DependOnSlot,
						BitSize = odObj.BitSize
					};

					CreateEcEniCoeOdObject(eniCoeOdObj, odObj);

					// A false Update ends the build: null is returned and the objects collected so
					// far are dropped, so the caller gets either the finished dictionary or
					// nothing.
					if (!progressBar.Update())
						return null;

					// Objects are added only after their entries are built, keyed by the same
					// index as in the source dictionary.
					retVal.Objects.Add(entry.Key, eniCoeOdObj);
				}
			}
			return retVal;
		}

		/// <summary>
		/// Maps an info access description to the access allowed in one EtherCAT state. The
		/// restriction values name the states in which reading or writing is permitted, and the six
		/// booleans expand them per state; for example, EPreOpSafeOp sets both the PreOp and SafeOp
		/// booleans. A null access means read-only.
		/// </summary>
		internal static EcEniCoeOdAccessFlags ConvertInfoOdAccessFlags(EcEniCoeOdEthercatState State, EcInfoOdAccess access)
		{
			if (access == null)
				return EcEniCoeOdAccessFlags.EReadOnly;

			bool hasPreOpRead = access.ReadRestrictions == EcInfoOdAccessRestrictions.EPreOp || access.ReadRestrictions == EcInfoOdAccessRestrictions.EPreOpSafeOp || access.ReadRestrictions == EcInfoOdAccessRestrictions.EPreOpOp;
			bool hasPreOpWrite = access.WriteRestrictions == EcInfoOdAccessRestrictions.EPreOp || access.WriteRestrictions == EcInfoOdAccessRestrictions.EPreOpSafeOp || access.WriteRestrictions == EcInfoOdAccessRestrictions.EPreOpOp;
			bool hasSafeOpRead = access.ReadRestrictions == EcInfoOdAccessRestrictions.EPreOpSafeOp || access.ReadRestrictions == EcInfoOdAccessRestrictions.ESafeOp || access.ReadRestrictions == EcInfoOdAccessRestrictions.ESafeOpOp;
			bool hasSafeOpWrite = access.WriteRestrictions == EcInfoOdAccessRestrictions.EPreOpSafeOp || access.WriteRestrictions == EcInfoOdAccessRestrictions.ESafeOp || access.WriteRestrictions == EcInfoOdAccessRestrictions.ESafeOpOp;
			bool hasOpRead = access.ReadRestrictions == EcInfoOdAccessRestrictions.EPreOpOp || access.ReadRestrictions == EcInfoOdAccessRestrictions.ESafeOpOp || access.ReadRestrictions == EcInfoOdAccessRestrictions.EOp;
			bool hasOpWrite = access.WriteRestrictions == EcInfoOdAccessRestrictions.EPreOpOp || access.WriteRestrictions == EcInfoOdAccessRestrictions.ESafeOpOp || access.WriteRestrictions == EcInfoOdAccessRestrictions.EOp;

			// Op is the default, so any state other than EPreop and ESafeop, including EOp, uses
			// the Op booleans.
			var read = hasOpRead;
			var write = hasOpWrite;
			switch (State)
			{
				case EcEniCoeOdEthercatState.EPreop:
					read = hasPreOpRead;
					write = hasPreOpWrite;
					break;
				case EcEniCoeOdEthercatState.ESafeop:
					read = hasSafeOpRead;
					write = hasSafeOpWrite;
					break;
			}

			// The base flag decides whether a kind of access exists at all, and a restriction can
			// only narrow it; ENoRestrictions leaves it as is. Example: ERw with ReadRestrictions
			// ENoRestrictions and WriteRestrictions EPreOp, in state ESafeop, gives canRead true
			// and canWrite false, hence EReadOnly.
			var canRead = access.AccessFlags == EcInfoOdAccessFlags.ERw || access.AccessFlags == EcInfoOdAccessFlags.ERo;
			if (access.ReadRestrictions != EcInfoOdAccessRestrictions.ENoRestrictions)
				canRead = canRead && read;

			var canWrite = access.AccessFlags == EcInfoOdAccessFlags.ERw || access.AccessFlags == EcInfoOdAccessFlags.EWo;
			if (access.WriteRestrictions != EcInfoOdAccessRestrictions.ENoRestrictions)
				canWrite = canWrite && write;


			if (canRead && canWrite)
				return EcEniCoeOdAccessFlags.EReadWrite;
			else if (canRead)
				return EcEniCoeOdAccessFlags.EReadOnly;
			else if (canWrite)
				return EcEniCoeOdAccessFlags.EWriteOnly;

			return EcEniCoeOdAccessFlags.ENoAccess;
		}

		/// <summary>
		/// Converts entry flags back into info flags, the reverse of what
		/// CreateEcEniCoeOdObjectStuff does. Category is always EOptional. Access is set for just
		/// two patterns: read-write in all three states gives ERw, and read-write in PreOp with
		/// read-only in SafeOp and Op gives ERw with writing restricted to EPreOp. Any other
		/// combination leaves the new EcInfoOdAccess as constructed.
		/// </summary>
		internal static EcInfoOdFlags ConvertEcEniCoeOdFlags(EcEniCoeOdFlags flags)
		{
			var iflags = new EcInfoOdFlags() { Category=EcInfoOdCategory.EOptional, Access=new EcInfoOdAccess()};

			// Both directions combine into ETxOrRxPdo, mirroring how CreateEcEniCoeOdObjectStuff
			// splits ETxOrRxPdo into both booleans.
			if (flags.RxPdoMapping && flags.TxPdoMapping)
				iflags.PdoMapping = EcInfoOdPdoMapping.ETxOrRxPdo;
			else if (flags.RxPdoMapping)
				iflags.PdoMapping = EcInfoOdPdoMapping.ERxPdo;
			else if (flags.TxPdoMapping)
				iflags.PdoMapping = EcInfoOdPdoMapping.ETxPdo;
			else
				iflags.PdoMapping = EcInfoOdPdoMapping.ENone;

			if (flags.PreOpAccess == EcEniCoeOdAccessFlags.EReadWrite
				&& flags.OpAccess == EcEniCoeOdAccessFlags.EReadWrite
				&& flags.SafeOpAccess == EcEniCoeOdAccessFlags.EReadWrite)
				iflags.Access.AccessFlags = EcInfoOdAccessFlags.ERw;
			else if (flags.PreOpAccess == EcEniCoeOdAccessFlags.EReadWrite
					 && flags.OpAccess == EcEniCoeOdAccessFlags.EReadOnly
					 && flags.SafeOpAccess == EcEniCoeOdAccessFlags.EReadOnly)
			{
				iflags.Access.AccessFlags = EcInfoOdAccessFlags.ERw;
				iflags.Access.WriteRestrictions = EcInfoOdAccessRestrictions.EPreOp;
			}

			iflags.Backup = flags.Backup;
			iflags.Setting = flags.Setting;

			return iflags;
		}

		/// <summary>
		/// Builds one entry at stuff.SubIndex from a simple, enum or whole-array data type and
		/// stores it in the object's Entries. The first entry stored at a subindex is kept, and a
		/// later one for the same subindex is returned but not stored.
		/// </summary>
		private EcEniCoeOdEntry CreateEcEniCoeOdObjectStuff(EcEniCoeOdObject obj,
			IEcInfoOdDataTypeStuff stuff)
		{
			// The data type name is parsed into the CoE type, with ENoEntry handed to Parse
			// alongside it.
			var coeOdDataType = EcEniCoeOdDataType.ENoEntry;
			coeOdDataType = EcEniCoeOdDataTypeHelper.Parse(coeOdDataType, stuff.DataType.Name);

			// A missing PdoMapping counts as the enum's default value.
			var pdoMap = stuff.OdFlags.PdoMapping.GetValueOrDefault();

			// Access is evaluated three times, once per EtherCAT state, from the same info access
			// description.
			var entry = new EcEniCoeOdEntry
			{
				SubIndex = (uint) stuff.SubIndex,
				BitSize = stuff.DataType.BitSize,
				Value = {Type = coeOdDataType},
				Name = stuff.Name,
				Flags =
				{
					RxPdoMapping = pdoMap == EcInfoOdPdoMapping.ERxPdo || pdoMap == EcInfoOdPdoMapping.ETxOrRxPdo,
					TxPdoMapping = pdoMap == EcInfoOdPdoMapping.ETxPdo || pdoMap == EcInfoOdPdoMapping.ETxOrRxPdo,
					PreOpAccess = ConvertInfoOdAccessFlags(EcEniCoeOdEthercatState.EPreop, stuff.OdFlags.Access),
					SafeOpAccess = ConvertInfoOdAccessFlags(EcEniCoeOdEthercatState.ESafeop, stuff.OdFlags.Access),
					OpAccess = ConvertInfoOdAccessFlags(EcEniCoeOdEthercatState.EOp, stuff.OdFlags.Access),
					Backup = stuff.OdFlags.Backup,
					Setting = stuff.OdFlags.Setting
				}			
			};

			// Default values are taken in order of precedence: a string is stored as its ASCII
			// bytes, otherwise raw data as it is, otherwise the numeric DefaultValue via
			// BitConverter in host byte order. For EReal32 the number is first narrowed to float,
			// so the raw value is four bytes.
			if (stuff.ObjectInfo != null)
			{
				// A failure here keeps whatever was already assigned, and the entry itself is
				// still stored below.
				try
				{
					if (stuff.ObjectInfo.DefaultString != null)
					{
						var enc = new System.Text.ASCIIEncoding();
						entry.Value.RawValue = enc.GetBytes(stuff.ObjectInfo.DefaultString);
					}
					else if (stuff.ObjectInfo.DefaultData != null)
					{
						entry.Value.RawValue = stuff.ObjectInfo.DefaultData;
					}
					else if (stuff.ObjectInfo.DefaultValue != null)
					{
						entry.Value.RawValue = (coeOdDataType == EcEniCoeOdDataType.EReal32)
													? BitConverter.GetBytes((float)stuff.ObjectInfo.DefaultValue.Value)
													: BitConverter.GetBytes(stuff.ObjectInfo.DefaultValue.Value);
					}

					if (stuff.ObjectInfo.Unit != null)
						entry.Unit = stuff.ObjectInfo.Unit;

				}
				catch
				{ /* ignore the values - just don't set them */
				}
			}

			var index = (uint)stuff.SubIndex;

			if (!obj.Entries.ContainsKey(index))
				obj.Entries.Add(index, entry);

			return entry;
		}

		/// <summary>
		/// Builds the entry as for a simple type, then attaches the enum constants in their listed
		/// order, each taking its name from Text and its value from Enum.
		/// </summary>
		private void CreateEcEniCoeOdObjectEnumSubItem(EcEniCoeOdObject eniCoeOdObj, IEcInfoOdDataTypeStuff stuff)
		{
			var obj = stuff.DataType as EcInfoOdDataTypeEnum;

			var stuffEntry = CreateEcEniCoeOdObjectStuff(eniCoeOdObj, stuff);

			if (stuffEntry != null)
			{
				stuffEntry.CoeOdEnumDescription = new EcEniCoeOdEnumDtor();

				foreach (var constant in obj.Constants)
				{
					var eniCoeOdEnumConstant = new EcEniCoeOdEnumConstant {Name = constant.Text, Value = constant.Enum};
					stuffEntry.CoeOdEnumDescription.Constants.Add(eniCoeOdEnumConstant);
				}
			}
		}

		/// <summary>
		/// Expands a complex type into one entry per member, looking up each member's data type by
		/// name in the parent dictionary. The first unknown name raises a notification and stops
		/// the expansion: members already built stay, and later ones are skipped.
		/// </summary>
		internal void CreateEcEniCoeOdObjectComplexSubItem(EcEniCoeOdObject eniCoeOdObj, EcInfoOdObject odObj, IEcInfoOdDataTypeStuff stuff)
		{
			if (EcResources.Logger.InternalError.AssertArgument(eniCoeOdObj != null && odObj != null && stuff != null, za.aoq.ig()))
				return;

			var complex = stuff.DataType as EcInfoOdDataTypeComplex;
			var baseAccess = stuff.OdFlags;

			// i is the zero-based position of the member; it forms the lookup name for members
			// whose name equals the one compared below.
			var i = 0;

			foreach (var subItem in complex.SubItems)
			{
				var dataType = subItem.Value;

				// A member without its own subindex defaults to 1; entries are keyed by subindex,
				// so only the first entry stored there is kept.
				var stuffStuff = new EcEniCoeOdObjectStuff
				{
					OdFlags = stuff.OdFlags,
					Name = odObj.Name,
					SubIndex = (int) (dataType.SubIndex ?? 1)
				};
               
				if (!odObj.Parent.DataTypes.TryGetValue(dataType.TypeName, out var subDataType))
				{
					eniCoeOdObj.Od.m_AppFile.EniEngine.Notify(EcEniEngineCode.EInfDatatypeNotFound, m_EniSlave.Name, dataType.TypeName);
					return;
				}
				stuffStuff.DataType = subDataType;
				stuffStuff.Name = dataType.Name;
				// Flags set on the member take precedence; otherwise baseAccess supplies the flags
				// of the whole object.
				stuffStuff.OdFlags = dataType.Flags ?? baseAccess;

				// now that's ugly, however you can't set the ObjectInfo on a member of a complex type
				if (odObj.Info != null)
				{
					// Member defaults and units come from the object's Info sub-items, matched by
					// member name, or by the name formatted from i for a member whose name equals
					// the compared one.
					var subInfoComparer = new ComplexSubItemMatcher { Name = stuffStuff.Name };
					if (stuffStuff.Name.Equals(za.aoq.iH()))
						subInfoComparer.Name = string.Format(za.aoq.ih(), i);
						
					// The first sub-item with a matching name wins; a match without Info is
					// ignored.
					var subInfo = odObj.Info.SubItems.FirstOrDefault(subInfoComparer.Matches);
					if (subInfo != null && subInfo.Info != null)
						stuffStuff.ObjectInfo = subInfo.Info;
				}

				// This goes back through the dispatcher, so a member that is itself an array, enum
				// or complex type expands recursively.
				CreateEcEniCoeOdObjectStuff(eniCoeOdObj, odObj, stuffStuff);

				i++;
			}
		}

		

		/// <summary>
		/// Makes the Info sub-items start with a sub-item of a fixed name, whose default is the
		/// number of sub-items before the insert. Example: three sub-items without it become four,
		/// and the new first one holds default 3.
		/// </summary>
		private void CreateSubIndexZeroInfo(EcInfoOdObject odObj)
		{
			if (odObj.Info.SubItems[0].Name.Equals(za.aoq.iI()))
				return;

			var comparison = new EcInfoOdSubItem(odObj.Info)
			                 	{Name = za.aoq.iI(), Info = new EcInfoOdObjectInfo {DefaultValue = (byte) odObj.Info.SubItems.Count}};
			odObj.Info.SubItems.Insert(0, comparison);
		}

		/// <summary>
		/// Expands a one-dimensional array into entries at consecutive subindices, starting at
		/// stuff.SubIndex. When the array's own name parses to a CoE type, the array becomes a
		/// single entry of that type; otherwise each element gets an entry of the base type.
		/// Multi-dimensional arrays and missing or unknown base type names raise a notification and
		/// stop the build.
		/// </summary>
		internal void CreateEcEniCoeOdObjectArraySubItem(EcEniCoeOdObject eniCoeOdObj, EcInfoOdObject odObj, IEcInfoOdDataTypeStuff stuff)
		{
			if (EcResources.Logger.InternalError.AssertArgument(eniCoeOdObj != null && odObj != null && stuff != null, za.aoq.ig()))
				return;

			var array = stuff.DataType as EcInfoOdDataTypeArray;

			if (array.Dim.Length != 1)
			{
				eniCoeOdObj.Od.m_AppFile.EniEngine.Notify(EcEniEngineCode.EInfUnableToHandleCoeOdObject, eniCoeOdObj.Od.m_FoldedStateId, eniCoeOdObj.CoEDataTypeIdx);
				return;
			}

			var coeOdDataType = EcEniCoeOdDataType.ENoEntry;
			coeOdDataType = EcEniCoeOdDataTypeHelper.Parse(coeOdDataType, stuff.DataType.Name);
			uint numArrayEntries;
			// Example: an array whose name does not parse, with Dim[0].Elements = 4 and SubIndex
			// 1, yields entries at subindices 1 to 4.
			if (coeOdDataType == EcEniCoeOdDataType.ENoEntry)
				numArrayEntries = array.Dim[0].Elements;
			else
				numArrayEntries = 1;
			var index = stuff.SubIndex;

			for (var i = 0; i < numArrayEntries; i++)
			{
				if (array.BaseTypeName == null)
				{
					eniCoeOdObj.Od.m_AppFile.EniEngine.Notify(EcEniEngineCode.EWrnCoeOdBaseTypeNameIsNotDeclared,
					                                               m_EniSlave.Address, array.Name);
					return;
				}

				if (!odObj.Parent.DataTypes.TryGetValue(array.BaseTypeName, out EcInfoOdDataType baseType))
				{
					eniCoeOdObj.Od.m_AppFile.EniEngine.Notify(EcEniEngineCode.EInfDatatypeNotFound,
					                                               m_EniSlave.Address, array.BaseTypeName);
					return;
				}

				// Count > 0 is required because CreateSubIndexZeroInfo reads SubItems[0]. Once the
				// leading sub-item is inserted, the count no longer equals the element count, so
				// later iterations skip this.
				if (odObj.Info != null && odObj.Info.SubItems.Count > 0
				    && odObj.Info.SubItems.Count == numArrayEntries)
					CreateSubIndexZeroInfo(odObj);
						

				// The element name is formatted from the running subindex; a matched sub-item's
				// Name, or its DisplayName when not empty, replaces it.
				var sName = string.Format(za.aoq.ih(), index);

				var dataType = (coeOdDataType == EcEniCoeOdDataType.ENoEntry) ? baseType : array;
				var stuffStuff = new EcEniCoeOdObjectStuff
				{
					OdFlags = stuff.OdFlags,
					Name = stuff.Name,
					DataType = dataType,
					SubIndex = index
				};

				if (odObj.Info != null)
				{
					// Sub-items are matched by the array's name, or by the per-element name when
					// the array has the compared name and more than one element.
					var subInfoComparer = new ArraySubItemMatcher {Name = stuff.Name};
					if (stuff.Name.Equals(za.aoq.iH()) && numArrayEntries > 1)
						subInfoComparer.Name = sName;

					var subInfo = odObj.Info.SubItems.FirstOrDefault(subInfoComparer.Matches);
					if (subInfo != null && subInfo.Info != null)
					{
						stuffStuff.ObjectInfo = subInfo.Info;
						sName = subInfo.Name;
						if (subInfo.Info != null && !string.IsNullOrEmpty(subInfo.Info.DisplayName))
							sName = subInfo.Info.DisplayName;
					}
				}

				// The per-element name replaces the entry name when the array has the compared
				// name, has several elements, or matched Info; a single unmatched entry keeps the
				// array's name.
				if (stuffStuff.Name.Equals(za.aoq.iH()))
					stuffStuff.Name = sName;

				if (numArrayEntries != 1 || stuffStuff.ObjectInfo != null)
					stuffStuff.Name = sName;

				// Elements go straight to the simple-entry builder rather than the dispatcher, so
				// elements of enum or complex types become plain entries.
				CreateEcEniCoeOdObjectStuff(eniCoeOdObj, stuffStuff);

				index++;
			}
		}

		

		/// <summary>
		/// Chooses the builder by the runtime class of stuff.DataType; any other class raises a
		/// notification and adds no entry.
		/// </summary>
		private void CreateEcEniCoeOdObjectStuff(EcEniCoeOdObject eniCoeOdObj, EcInfoOdObject odObj,
			IEcInfoOdDataTypeStuff stuff)
		{
			if (stuff.DataType is EcInfoOdDataTypeSimple)
				CreateEcEniCoeOdObjectStuff(eniCoeOdObj, stuff);
			else if (stuff.DataType is EcInfoOdDataTypeArray)
				CreateEcEniCoeOdObjectArraySubItem(eniCoeOdObj, odObj, stuff);
			else if (stuff.DataType is EcInfoOdDataTypeEnum)
				CreateEcEniCoeOdObjectEnumSubItem(eniCoeOdObj, stuff);
			else if (stuff.DataType is EcInfoOdDataTypeComplex)
				CreateEcEniCoeOdObjectComplexSubItem(eniCoeOdObj, odObj, stuff);
			else
				eniCoeOdObj.Od.m_AppFile.EniEngine.Notify(EcEniEngineCode.EInfUnableToHandleCoeOdObject, eniCoeOdObj.Od.m_FoldedStateId, eniCoeOdObj.CoEDataTypeIdx);
		}

		/// <summary>
		/// The object's type name must resolve in the parent's DataTypes, otherwise a notification
		/// is raised and the object keeps no entries. The top-level description sits at subindex 0
		/// and carries the object's own flags and Info.
		/// </summary>
		private void CreateEcEniCoeOdObject(EcEniCoeOdObject eniCoeOdObj, EcInfoOdObject odObj)
		{
			if (!odObj.Parent.DataTypes.TryGetValue(odObj.TypeName, out var dataType))
			{
				eniCoeOdObj.Od.m_AppFile.EniEngine.Notify(EcEniEngineCode.EInfDatatypeNotFound, m_EniSlave.Name, odObj.TypeName);
				return;
			}
			var stuff = new EcEniCoeOdObjectStuff
			{
				OdFlags = odObj.Flags,
				ObjectInfo = odObj.Info,
				SubIndex = 0,
				Name = odObj.Name,
				DataType = dataType
			};

			CreateEcEniCoeOdObjectStuff(eniCoeOdObj, odObj, stuff);
		}

		/// <summary>
		/// Mutable carrier used to assemble member and element descriptions before they are passed
		/// to a builder.
		/// </summary>
		internal class EcEniCoeOdObjectStuff : IEcInfoOdDataTypeStuff
		{
			public string Name { get; set; }
			public int SubIndex { get; set; }
			public EcInfoOdObjectInfo ObjectInfo { get; set; }
			public EcInfoOdDataType DataType { get; set; }
			public EcInfoOdFlags OdFlags { get; set; }
		}

		/// <summary>
		/// Compares sub-item names by exact, case-sensitive string equality.
		/// </summary>
		private sealed class ComplexSubItemMatcher
		{
			public string Name;

			public ComplexSubItemMatcher()
			{
			}

			public bool Matches(EcInfoOdSubItem subItem) { return subItem.Name.Equals(Name); }
		}

		private sealed class ArraySubItemMatcher
		{
			public string Name;

			public ArraySubItemMatcher()
			{
			}

			public bool Matches(EcInfoOdSubItem subItem) { return subItem.Name.Equals(Name); }
		}

		/// <summary>
		/// Read-only view of what an entry builder needs: name, subindex, default info, data type
		/// and flags.
		/// </summary>
		internal interface IEcInfoOdDataTypeStuff
		{
			string Name { get; }
			int SubIndex { get; }
			EcInfoOdObjectInfo ObjectInfo { get; }
			EcInfoOdDataType DataType { get; }
			EcInfoOdFlags OdFlags { get; }
		}
	}
}
