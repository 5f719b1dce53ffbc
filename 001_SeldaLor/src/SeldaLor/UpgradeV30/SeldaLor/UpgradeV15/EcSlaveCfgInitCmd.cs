/*
 * Holds one slave init command: the state transitions it needs, the data bytes to send and a
 * comment. ETransitionHelper maps each transition to its EcConstStrings text and back, with
 * GetName and Parse checking the same constants in the same order. GenerateName is virtual, and
 * the base version returns EcConstStrings.NA.
 */
namespace SeldaLor.UpgradeV30.SeldaLor.UpgradeV15
{
    using System.Collections.Generic;

    public  class EcSlaveCfgInitCmd
    {
        /// <summary>
        /// The setter accepts any list, null included, so code that calls Transition.Add relies on
        /// the constructor's empty list unless it replaces it.
        /// </summary>
        List<ETransition> m_transition;

        #region Properties
        /// <summary>
        /// Transitions that are necessary to download init-commands to the DUT.
        /// </summary>
        public List<ETransition> Transition
        {
            get { return m_transition; }
            set { m_transition = value; }
        }

        /// <summary>
        /// Data array that is to be send out to the slave device after the transitions are successfully completed.
        /// </summary>
        public byte[] Data { get; set; }

        /// <summary>
        /// A sting with additional comments for that init command.
        /// </summary>
        public string Comment { get; set; }
        #endregion

        /// <summary>
        /// Constructor.
        /// </summary>
        public EcSlaveCfgInitCmd()
        {
            // Creating the list here lets callers add transitions straight away without a null
            // check, as the EoE reader does for each copied command.
            Transition = new List<ETransition>();
        }

		/// <summary>
		/// Generates a name.
		/// </summary>
		public virtual string GenerateName()
		{
			return EcConstStrings.NA;
		}

        /// <summary>
        /// Define all transitions between slave states. <br/>
        /// - I-Init <br/>
        /// - P-PreOperational <br/>
        /// - S-Safe-Operational <br/>
        /// - O-Operational <br/>
        /// - B-BootStrap
        /// </summary>
        public enum ETransition
        {
            /// <summary>
            /// EUndef is 0, the default for an unset value and Parse's result for unknown text. The
            /// other members count up from 1 in declaration order, so EPs is 2 and ESs is 14.
            /// Reordering them changes these numbers, which matters where values are cast from
            /// another enum type.
            /// </summary>
            EUndef = 0,
            EIp = 1,
            EPs,
            EPi,
            ESp,
            ESo,
            ESi,
            EOs,
            EOp,
            EOi,
            EIb,
            EBi,
            EIi,
            EPp,
            ESs,
        }

        public enum EType
        {
            ECoe,
            EAoe,
            EFoe,
            EEoe
        }

        public class ETransitionHelper
        {
			public static string GetName(ETransition input)
			{
				// EUndef, or any number outside the declared members, reaches the default branch
				// and yields EcConstStrings.Unkown.
				switch (input)
				{
					case ETransition.EIp:
						return EcConstStrings.I_P;
					case ETransition.EPs:
						return EcConstStrings.P_S;
					case ETransition.EPi:
						return EcConstStrings.P_I;
					case ETransition.ESp:
						return EcConstStrings.S_P;
					case ETransition.ESo:
						return EcConstStrings.S_O;
					case ETransition.ESi:
						return EcConstStrings.S_I;
					case ETransition.EOs:
						return EcConstStrings.O_S;
					case ETransition.EOp:
						return EcConstStrings.O_P;
					case ETransition.EOi:
						return EcConstStrings.O_I;
					case ETransition.EIb:
						return EcConstStrings.I_B;
					case ETransition.EBi:
						return EcConstStrings.B_I;
					case ETransition.EIi:
						return EcConstStrings.I_I;
					case ETransition.EPp:
						return EcConstStrings.P_P;
					case ETransition.ESs:
						return EcConstStrings.S_S;
					default:
						return EcConstStrings.Unkown;
				}
			}

            public static ETransition Parse(string value)
            {
                // String == is an ordinal, case-sensitive match, and the first matching constant
                // wins. Null or unmatched text returns EUndef.
                if (value == EcConstStrings.I_P) return ETransition.EIp;
                if (value == EcConstStrings.P_S) return ETransition.EPs;
                if (value == EcConstStrings.P_I) return ETransition.EPi;
                if (value == EcConstStrings.S_P) return ETransition.ESp;
                if (value == EcConstStrings.S_O) return ETransition.ESo;
                if (value == EcConstStrings.S_I) return ETransition.ESi;
                if (value == EcConstStrings.O_S) return ETransition.EOs;
                if (value == EcConstStrings.O_P) return ETransition.EOp;
                if (value == EcConstStrings.O_I) return ETransition.EOi;
                if (value == EcConstStrings.I_B) return ETransition.EIb;
                if (value == EcConstStrings.B_I) return ETransition.EBi;
                if (value == EcConstStrings.I_I) return ETransition.EIi;
                if (value == EcConstStrings.P_P) return ETransition.EPp;
                if (value == EcConstStrings.S_S) return ETransition.ESs;
                return ETransition.EUndef;
            }
        }
    }
}
