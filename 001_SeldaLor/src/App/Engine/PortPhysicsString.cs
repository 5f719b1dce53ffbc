/*
 * Holds a head port kind plus three port kinds and converts them to and from a four-letter code
 * and a packed byte. The head is kept apart from the three-entry array. Every conversion uses one
 * order: head, ports[1], ports[2], ports[0], which is also the order of Result1 to Result4 in
 * GetPortAt. The static members forward to PortIndexConverter for names, letter codes and
 * position/index conversion.
 */
using System;

namespace App.Engine
{
	internal class PortPhysicsString
	{
		public const int PortCount = 3;

		private PhaseKind headPort;

		/// <summary>
		/// Three entries indexed like the ChannelKind values; Ports() returns this array itself, so
		/// a caller can change its entries.
		/// </summary>
		private readonly PhaseKind[] ports = new PhaseKind[3];

		public PhaseKind HeadPort()
		{
			return this.headPort;
		}

		public PhaseKind[] Ports()
		{
			return this.ports;
		}

		public PhaseKind CurrentPort()
		{
			return this.headPort;
		}

		public PhaseKind SecondPort()
		{
			return this.ports[1];
		}

		public PhaseKind ThirdPort()
		{
			return this.ports[2];
		}

		public PhaseKind FirstPort()
		{
			return this.ports[0];
		}

		/// <summary>
		/// Result5 has no stored port and always reads as Phase3; positions outside Result1 to
		/// Result5 throw ArgumentException.
		/// </summary>
		public PhaseKind GetPortAt(ResultKind position)
		{
			switch (position)
			{
			case ResultKind.Result1:
				return this.CurrentPort();
			case ResultKind.Result2:
				return this.SecondPort();
			case ResultKind.Result3:
				return this.ThirdPort();
			case ResultKind.Result4:
				return this.FirstPort();
			case ResultKind.Result5:
				return PhaseKind.Phase3;
			default:
				throw new ArgumentException();
			}
		}

		public static string KindName(PhaseKind kind)
		{
			return PortIndexConverter.GetKindName(kind);
		}

		public static char KindCode(PhaseKind kind)
		{
			return PortIndexConverter.GetKindCode(kind);
		}

		/// <summary>
		/// TrimEnd with an empty array strips trailing white space, so blank codes at the end
		/// vanish. Example: head Phase1, ports[1] Phase2 and both others Phase3 give "KY  " and
		/// then "KY".
		/// </summary>
		public string ToCode()
		{
			System.Text.StringBuilder stringBuilder = new System.Text.StringBuilder();
			stringBuilder.Append(PortPhysicsString.KindCode(this.CurrentPort()));
			stringBuilder.Append(PortPhysicsString.KindCode(this.SecondPort()));
			stringBuilder.Append(PortPhysicsString.KindCode(this.ThirdPort()));
			stringBuilder.Append(PortPhysicsString.KindCode(this.FirstPort()));
			return stringBuilder.ToString().TrimEnd(new char[0]);
		}

		/// <summary>
		/// Only the three-entry array is searched, not the head; a kind that is not found gives -1
		/// from Array.IndexOf, which goes to IndexToPosition unchanged.
		/// </summary>
		public ResultKind PositionOf(PhaseKind kind)
		{
			return PortPhysicsString.IndexToPosition(Array.IndexOf<PhaseKind>(this.ports, kind));
		}

		public bool IsHead(PhaseKind kind)
		{
			return this.headPort == kind;
		}

		/// <summary>
		/// Each pair of bits, lowest first, selects one kind: 2 is Phase1, 3 is Phase2, and 0 or 1
		/// leave the default PhaseKind. Example: 0x0E gives head Phase1, ports[1] Phase2, and the
		/// default for ports[2] and ports[0].
		/// </summary>
		public void SetFromByte(byte value)
		{
			PhaseKind[] array = new PhaseKind[4];
			for (int i = 0; i < 4; i++)
			{
				byte code = (byte)(value >> 2 * i & 3);
				switch (code)
				{
				case 2:
					array[i] = PhaseKind.Phase1;
					break;
				case 3:
					array[i] = PhaseKind.Phase2;
					break;
				}
			}
			this.headPort = array[0];
			this.ports[1] = array[1];
			this.ports[2] = array[2];
			this.ports[0] = array[3];
		}

		/// <summary>
		/// Null or empty leaves all ports unchanged; otherwise up to four letters are read in
		/// ToCode's order, with K, Y and H mapped back, and any other letter, or one missing from a
		/// shorter string, gives the default PhaseKind.
		/// </summary>
		public void SetFromString(string value)
		{
			if (string.IsNullOrEmpty(value))
			{
				return;
			}
			PhaseKind[] array = new PhaseKind[4];
			for (int i = 0; i < Math.Min(value.Length, 4); i++)
			{
				if (value[i] == 'Y')
				{
					array[i] = PhaseKind.Phase2;
				}
				else
				{
					if (value[i] == 'K')
					{
						array[i] = PhaseKind.Phase1;
					}
					else
					{
						if (value[i] == 'H')
						{
							array[i] = PhaseKind.Phase4;
						}
					}
				}
			}
			this.headPort = array[0];
			this.ports[1] = array[1];
			this.ports[2] = array[2];
			this.ports[0] = array[3];
		}

		public static int PositionToIndex(ResultKind position)
		{
			return (int)PortIndexConverter.ToPortIndex(position);
		}

		public static ResultKind IndexToPosition(int index)
		{
			return ((ChannelKind)index).ToPosition();
		}

		public static string PositionName(ResultKind position)
		{
			return PortIndexConverter.GetPositionDescription(position);
		}
	}
}
