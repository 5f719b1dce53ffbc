/*
 * Declares three internal enums numbered from zero, plus IStringTable, a contract for a store of
 * string entries keyed by string, with lookup, write, key listing, presence check, removal,
 * clearing and flushing.
 */
namespace Topology
{
	internal enum SourceKind
	{
		Source0,
		Source1,
		Source2,
		Source3,
		Source4
	}
	internal enum BlockKind
	{
		Block0,
		Block1,
		Block2,
		Block3,
		Block4,
		Block5,
		Block6,
		Block7,
		Block8,
		Block9,
		Block10,
		Block11,
		Block12,
		Block13,
		Block14
	}
	internal enum StepKind
	{
		Step0,
		Step1,
		Step2,
		Step3,
		Step4,
		Step5,
		Step6
	}
	internal interface IStringTable
	{
		string GetEntry(string key);

		void SetEntry(string key, string value);

		string[] GetKeys();

		bool HasEntry(string key);

		void RemoveEntry(string key);

		void Clear();

		void Flush();
	}
}
