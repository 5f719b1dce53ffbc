/*
 * Per-entry CoE flags: the PDO mapping directions, access in PreOp, SafeOp and Op, and optional
 * backup and setting markers.
 */
using System.Text;

namespace EcEniEngine
{
	public class EcEniCoeOdFlags
	{
		public bool RxPdoMapping { get; set; }

		public bool TxPdoMapping { get; set; }

		public EcEniCoeOdAccessFlags PreOpAccess { get; set; }

		public EcEniCoeOdAccessFlags SafeOpAccess { get; set; }

		public EcEniCoeOdAccessFlags OpAccess { get; set; }

		public bool? Backup { get; set; }

		public bool? Setting { get; set; }

		/// <summary>
		/// Joins fixed text pieces with the two mapping markers and then the three access names, in
		/// PreOp, SafeOp, Op order.
		/// </summary>
		public override string ToString()
		{
			var sb = new StringBuilder();
			sb.Append(za.aoq.d());
			sb.Append(RxPdoMapping ? za.aoq.iJ() : za.aoq.ii());
			sb.Append(TxPdoMapping ? za.aoq.ij() : za.aoq.ii());
			sb.Append(za.aoq.iK());
			sb.Append(EcEniCoeOdAccessFlagsHelper.GetName(PreOpAccess));
			sb.Append(za.aoq.ik());
			sb.Append(EcEniCoeOdAccessFlagsHelper.GetName(SafeOpAccess));
			sb.Append(za.aoq.ik());
			sb.Append(EcEniCoeOdAccessFlagsHelper.GetName(OpAccess));
			sb.Append(za.aoq.iL());
			return sb.ToString();
		}
	}
}
