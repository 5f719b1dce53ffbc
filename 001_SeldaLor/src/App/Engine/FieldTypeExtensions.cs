/*
 * Maps ModuleBuilder.DataType codes to strings from Localization.Messages and to bit widths, and
 * maps an access text to a Priority. ModuleBuilder uses GetIndexedResourceKey for the type names
 * it registers in the dictionary and GetBitSize for object and member sizes, always passing length
 * 0. Any code outside the listed cases, None included, gives fP() or 0 bits.
 */
using System;
using App.Engine.Codec;

namespace App.Engine
{
	internal static class FieldTypeExtensions
	{
		/// <summary>
		/// Gives one string per listed code. Unlike GetIndexedResourceKey, Reserved12 and
		/// Reserved13 have their own entries here, and FixedBytes and Bytes map to different
		/// strings.
		/// </summary>
		public static string GetResourceKey(this ModuleBuilder.DataType dataType)
		{
			switch (dataType)
			{
			case ModuleBuilder.DataType.Bool:
				return Localization.Messages.RU();
			case ModuleBuilder.DataType.Int8:
				return Localization.Messages.Ru();
			case ModuleBuilder.DataType.Int16:
				return Localization.Messages.RV();
			case ModuleBuilder.DataType.Int32:
				return Localization.Messages.Rv();
			case ModuleBuilder.DataType.UInt8:
				return Localization.Messages.RW();
			case ModuleBuilder.DataType.UInt16:
				return Localization.Messages.Rw();
			case ModuleBuilder.DataType.UInt32:
				return Localization.Messages.RX();
			case ModuleBuilder.DataType.Float32:
				return Localization.Messages.Rx();
			case ModuleBuilder.DataType.Text:
				return Localization.Messages.RY();
			case ModuleBuilder.DataType.FixedBytes:
				return Localization.Messages.QG();
			case ModuleBuilder.DataType.FixedChars:
				return Localization.Messages.Ry();
			case ModuleBuilder.DataType.Reserved12:
				return Localization.Messages.Oe();
			case ModuleBuilder.DataType.Reserved13:
				return Localization.Messages.OF();
			case ModuleBuilder.DataType.Bytes:
				return Localization.Messages.RZ();
			case ModuleBuilder.DataType.Int24:
				return Localization.Messages.Rz();
			case ModuleBuilder.DataType.Float64:
				return Localization.Messages.rA();
			case ModuleBuilder.DataType.Int40:
				return Localization.Messages.ra();
			case ModuleBuilder.DataType.Int48:
				return Localization.Messages.rB();
			case ModuleBuilder.DataType.Int56:
				return Localization.Messages.rb();
			case ModuleBuilder.DataType.Int64:
				return Localization.Messages.rC();
			case ModuleBuilder.DataType.UInt24:
				return Localization.Messages.rc();
			case ModuleBuilder.DataType.UInt40:
				return Localization.Messages.rD();
			case ModuleBuilder.DataType.UInt48:
				return Localization.Messages.rd();
			case ModuleBuilder.DataType.UInt56:
				return Localization.Messages.rE();
			case ModuleBuilder.DataType.UInt64:
				return Localization.Messages.re();
			default:
				return Localization.Messages.fP();
			}
		}

		/// <summary>
		/// Builds the type name. The three variable-size kinds put length inside the name, so each
		/// length yields its own name. FixedBytes and Bytes share one form, and Reserved12 and
		/// Reserved13 fall to the default.
		/// </summary>
		internal static string GetIndexedResourceKey(this ModuleBuilder.DataType dataType, int length = 0)
		{
			switch (dataType)
			{
			case ModuleBuilder.DataType.Bool:
				return Localization.Messages.eQ();
			case ModuleBuilder.DataType.Int8:
				return Localization.Messages.eu();
			case ModuleBuilder.DataType.Int16:
				return Localization.Messages.eV();
			case ModuleBuilder.DataType.Int32:
				return Localization.Messages.ev();
			case ModuleBuilder.DataType.UInt8:
				return Localization.Messages.er();
			case ModuleBuilder.DataType.UInt16:
				return Localization.Messages.et();
			case ModuleBuilder.DataType.UInt32:
				return Localization.Messages.eT();
			case ModuleBuilder.DataType.Float32:
				return Localization.Messages.eY();
			case ModuleBuilder.DataType.Text:
				// Example: length 4 places 4 between the strings from Oa() and KM().
				return Localization.Messages.Oa() + length + Localization.Messages.KM();
			case ModuleBuilder.DataType.FixedBytes:
			case ModuleBuilder.DataType.Bytes:
				return Localization.Messages.OB() + length + Localization.Messages.Ob();
			case ModuleBuilder.DataType.FixedChars:
				return Localization.Messages.OB() + length + Localization.Messages.OC();
			case ModuleBuilder.DataType.Int24:
				return Localization.Messages.nW();
			case ModuleBuilder.DataType.Float64:
				return Localization.Messages.OA();
			case ModuleBuilder.DataType.Int40:
				return Localization.Messages.nw();
			case ModuleBuilder.DataType.Int48:
				return Localization.Messages.nX();
			case ModuleBuilder.DataType.Int56:
				return Localization.Messages.nx();
			case ModuleBuilder.DataType.Int64:
				return Localization.Messages.eW();
			case ModuleBuilder.DataType.UInt24:
				return Localization.Messages.nY();
			case ModuleBuilder.DataType.UInt40:
				return Localization.Messages.ny();
			case ModuleBuilder.DataType.UInt48:
				return Localization.Messages.nZ();
			case ModuleBuilder.DataType.UInt56:
				return Localization.Messages.nz();
			case ModuleBuilder.DataType.UInt64:
				return Localization.Messages.ew();
			default:
				return Localization.Messages.fP();
			}
		}

		/// <summary>
		/// Returns the width in bits. Fixed kinds have a constant width. Text uses length bytes,
		/// while FixedBytes and FixedChars add one more unit to length. Example with length 4: Text
		/// 32, FixedBytes 40, FixedChars 80. With length 0, as ModuleBuilder passes, they give 0, 8
		/// and 16. Bytes, the reserved codes and None give 0.
		/// </summary>
		internal static uint GetBitSize(this ModuleBuilder.DataType dataType, int length = 0)
		{
			uint result;
			switch (dataType)
			{
			case ModuleBuilder.DataType.Bool:
				result = 1u;
				break;
			case ModuleBuilder.DataType.Int8:
				result = 8u;
				break;
			case ModuleBuilder.DataType.Int16:
				result = 16u;
				break;
			case ModuleBuilder.DataType.Int32:
				result = 32u;
				break;
			case ModuleBuilder.DataType.UInt8:
				result = 8u;
				break;
			case ModuleBuilder.DataType.UInt16:
				result = 16u;
				break;
			case ModuleBuilder.DataType.UInt32:
				result = 32u;
				break;
			case ModuleBuilder.DataType.Float32:
				result = 32u;
				break;
			case ModuleBuilder.DataType.Text:
				result = (uint)(length * 8);
				break;
			case ModuleBuilder.DataType.FixedBytes:
				result = (uint)((length + 1) * 8);
				break;
			case ModuleBuilder.DataType.FixedChars:
				result = (uint)((length + 1) * 16);
				break;
			case ModuleBuilder.DataType.Int24:
				result = 24u;
				break;
			case ModuleBuilder.DataType.Float64:
				result = 64u;
				break;
			case ModuleBuilder.DataType.Int40:
				result = 40u;
				break;
			case ModuleBuilder.DataType.Int48:
				result = 48u;
				break;
			case ModuleBuilder.DataType.Int56:
				result = 56u;
				break;
			case ModuleBuilder.DataType.Int64:
				result = 64u;
				break;
			case ModuleBuilder.DataType.UInt24:
				result = 24u;
				break;
			case ModuleBuilder.DataType.UInt40:
				result = 40u;
				break;
			case ModuleBuilder.DataType.UInt48:
				result = 48u;
				break;
			case ModuleBuilder.DataType.UInt56:
				result = 56u;
				break;
			case ModuleBuilder.DataType.UInt64:
				result = 64u;
				break;
			default:
				result = 0u;
				break;
			}
			return result;
		}

		/// <summary>
		/// The receiver is not read; the result depends only on value, compared by exact,
		/// case-sensitive string equality. jz() gives Third, any of KA(), rF() or rf() gives
		/// Second, and every other text gives First. KA() is what ModuleBuilder substitutes for a
		/// Simple object with no source key, so those objects get Second.
		/// </summary>
		internal static Priority ResolveSource(this Priority source, string value)
		{
			if (value == Localization.Messages.jz())
			{
				return Priority.Third;
			}
			if (value == Localization.Messages.KA() || value == Localization.Messages.rF() || value == Localization.Messages.rf())
			{
				return Priority.Second;
			}
			return Priority.First;
		}
	}
}
