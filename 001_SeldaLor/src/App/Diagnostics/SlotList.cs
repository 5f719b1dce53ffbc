/*
 * Builds the slot configurations for a session's device and writes them as XML. Rebuild reads the
 * device's product code and processor id, clears the list and fills it with one of two fixed
 * layouts. WriteXml then writes the owner's layout link and number, followed by each slot in list
 * order. The list starts empty, so calling WriteXml before Rebuild writes no slot elements.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using App.Outline;
using Localization;
using Topology;


namespace App.Diagnostics
{
	internal class SlotList
	{
		public ProfileExtension Session
		{
			get
			{
				return this.session;
			}
			set
			{
				this.session = value;
			}
		}

		public List<SyncMgrConfig> Slots
		{
			get
			{
				return this.slots;
			}
			private set
			{
				this.slots = value;
			}
		}

		public SlotList(ProfileExtension session)
		{
			this.Session = session;
			this.Slots = new List<SyncMgrConfig>();
		}

		public void Rebuild()
		{
			this.Slots.Clear();
			// Both values are read once and copied into every slot built below. This chain needs
			// Session, Owner, Device and its info all to be set.
			ushort id = this.Session.Owner.Device.Info.Identity.ProductCode;
			uint processorId = this.Session.Owner.Device.Info.Hardware.Processor.Id;
			// Product code 308 gets two slots at fixed indexes. Any other code gets a single slot
			// whose index is the product code itself.
			if (id == SpecialProductCode)
			{
				SyncMgrConfig item = new SyncMgrConfig
				{
					Categories = new List<BlockKind>(),
					Name = Messages.PrimarySlotName(),
					Mode = LoadMode.Full,
					Direction = Code.Value2,
					StartAddress = new uint?(0u),
					Index = new uint?(288u),
					Extra = new byte[]
					{
						33,
						0
					},
					Length = 2u,
					Instances = new uint?(1u),
					ProcessorId = new uint?(processorId)
				};
				this.Slots.Add(item);
				SyncMgrConfig element2 = new SyncMgrConfig
				{
					Categories = new List<BlockKind>(),
					Name = Messages.SecondarySlotName(),
					Direction = Code.Value1,
					StartAddress = new uint?(0u),
					Index = new uint?(304u),
					Length = 6u,
					Instances = new uint?(1u),
					ProcessorId = new uint?(processorId)
				};
				// Rank is stored low byte first, so a Rank of 258 gives the bytes 2 then 1 at
				// positions 4 and 5.
				ValidationRecord item3 = new ValidationRecord
				{
					Data = new byte[]
					{
						33,
						0,
						0,
						0,
						(byte)this.Session.Rank,
						(byte)(this.Session.Rank >> 8)
					},
					Signature = new byte[]
					{
						47,
						0,
						0,
						0,
						byte.MaxValue,
						byte.MaxValue
					},
					IsEnabled = new uint?(5000u)
				};
				element2.Validation = item3;
				item = element2;
				this.Slots.Add(item);
				// Returning here keeps the single-slot layout below from also being added.
				return;
			}
			SyncMgrConfig item2 = new SyncMgrConfig
			{
				Categories = new List<BlockKind>(),
				Name = Messages.SecondarySlotName(),
				Mode = LoadMode.Full,
				Direction = Code.Value1,
				StartAddress = new uint?(0u),
				Index = new uint?((uint)id),
				Length = 2u,
				Instances = new uint?(1u),
				ProcessorId = new uint?(processorId)
			};
			ValidationRecord item4 = new ValidationRecord
			{
				Data = new byte[]
				{
					(byte)this.Session.Rank,
					(byte)(this.Session.Rank >> 8)
				},
				IsEnabled = new uint?(5000u)
			};
			item2.Validation = item4;
			this.Slots.Add(item2);
		}

		public void WriteXml(ExportContext context, XmlWriter writer)
		{
			writer.WriteStartElement(Messages.SlotListElement());
			// The link is written only when the export options leave out DeviceLayout and the link
			// is not empty.
			if (!context.Options.IsSet(SoeElements.Element.DeviceLayout) && !string.IsNullOrEmpty(this.Session.Owner.LayoutLink))
			{
				writer.WriteElementString(Messages.LayoutLinkElement(), this.Session.Owner.LayoutLink);
			}
			writer.WriteElementString(Messages.NumberElement(), this.Session.Owner.Number.ToString());
			// Slots are written in the order Rebuild added them, each under the same slot element
			// name.
			foreach (SyncMgrConfig slot in this.Slots)
			{
				slot.WriteXml(context, writer, Messages.SlotElement());
			}
			writer.WriteEndElement();
		}

		private const ushort SpecialProductCode = 308;

		private ProfileExtension session;

		private List<SyncMgrConfig> slots;
	}
}
