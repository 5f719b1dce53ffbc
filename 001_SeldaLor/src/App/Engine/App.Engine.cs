/*
 * Declares eight internal int-backed enums for the engine that hold no logic; every one except
 * ResultKind numbers its members from zero.
 */
namespace App.Engine
{
	internal enum PhaseKind
	{
		Phase0,
		Phase1,
		Phase2,
		Phase3,
		Phase4
	}
	internal enum ChannelKind
	{
		Channel0,
		Channel1,
		Channel2
	}
	internal enum RegisterKind
	{
		Register0,
		Register1,
		Register2,
		Register3,
		Register4,
		Register5,
		Register6,
		Register7,
		Register8,
		Register9,
		Register10,
		Register11,
		Register12,
		Register13,
		Register14,
		Register15,
		Register16,
		Register17,
		Register18,
		Register19,
		Register20,
		Register21,
		Register22,
		Register23,
		Register24,
		Register25,
		Register26,
		Register27,
		Register28,
		Register29,
		Register30,
		Register31,
		Register32,
		Register33,
		Register34,
		Register35,
		Register36,
		Register37,
		Register38,
		Register39,
		Register40,
		Register41,
		/// <summary>
		/// Register42 has value 42, so this enum spans 43 consecutive values starting at 0.
		/// </summary>
		Register42
	}
	internal enum StateKind
	{
		State0,
		State1,
		State2
	}
	internal enum GroupKind
	{
		Group0,
		Group1,
		Group2,
		Group3,
		Group4,
		Group5
	}
	internal enum TypeKind
	{
		Kind0,
		Kind1,
		Kind2,
		Kind3
	}
	internal enum ResultKind
	{
		/// <summary>
		/// Result0 is -1, and the members after Result1 count on from 10, so Result2 to Result4 are
		/// 11 to 13; Result5 is fixed at 187.
		/// </summary>
		Result0 = -1,
		Result1 = 10,
		Result2,
		Result3,
		Result4,
		Result5 = 187
	}
	internal enum OptionKind
	{
		Option0,
		Option1,
		Option2,
		Option3
	}
}
