/*
 * Declares five internal enums that hold no logic; SlotKind and ItemKind use byte storage, so
 * their values must stay between 0 and 255.
 */
namespace App.Diagnostics
{
	internal enum SlotKind : byte
	{
		Slot0,
		Slot1,
		Slot2,
		Slot3,
		Slot4,
		Slot5,
		Slot6,
		Slot7,
		Slot8,
		Slot9,
		Slot10,
		Slot11,
		Slot12,
		Slot13,
		Slot14,
		Slot15,
		Slot16,
		Slot17,
		/// <summary>
		/// Numbering jumps here: 18 to 20 go unused, and Slot19 is 22.
		/// </summary>
		Slot18 = 21,
		Slot19 = 22
	}
	internal enum ModeCode
	{
		Mode0,
		Mode1,
		Mode2,
		Mode3,
		Mode4
	}
	internal enum FlagKind
	{
		Flag0,
		Flag1
	}
	internal enum ItemKind : byte
	{
		Item0,
		Item1,
		Item2,
		Item3,
		/// <summary>
		/// Value 4 is skipped, so later members count on from 5 and Item17 ends at 18.
		/// </summary>
		Item4 = 5,
		Item5,
		Item6,
		Item7,
		Item8,
		Item9,
		Item10,
		Item11,
		Item12,
		Item13,
		Item14,
		Item15,
		Item16,
		Item17
	}
	internal enum LevelKind
	{
		Level0,
		Level1,
		Level2,
		Level3,
		Level4
	}
}
