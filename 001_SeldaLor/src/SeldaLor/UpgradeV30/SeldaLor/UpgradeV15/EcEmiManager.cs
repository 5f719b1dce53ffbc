/*
 * Keeps the list of EMI/topology descriptions that are available and their mode. Load takes a set
 * of file names from DeviceSource.DataIo, loads each into an EcEmi, and keeps only those that have
 * a name and description not already used. It then orders the list by optional sort id and
 * description and switches the mode on. Save writes every kept EMI back, and VerifyEmi checks an
 * EMI's hash against the loaded EMI that has the same description.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace SeldaLor.UpgradeV30.SeldaLor.UpgradeV15
{
    public class EcEmiManager
    {
        /// <summary>
        /// Mode keeps its default EDisabled (0) until Load finishes without an exception.
        /// </summary>
        public enum EMode
        {
            EDisabled = 0,
            EEnabled,
        }

        public EMode Mode{ get; set; }
        public List<EcEmi> Emis { get; set; }

        public EcEmiManager()
        {
            Emis = new List<EcEmi>();
        }

        public void Save()
        {
            foreach (var emi in Emis)
            {
                emi.Save();
            }
        }

        private void LoadEmi(string emiFile)
        {
            // FileName is set here, and Load is called with the same path.
            EcEmi emi = new EcEmi {FileName = emiFile};
            emi.Load(emiFile);
            // Checked after loading, because the name and description come from the file.
            if (!CanLoadEmi(emi))
            {
                // A rejected EMI is logged and skipped; loading continues with the next file.
                EcResources.Logger.LogManager.GlobalLogger.LogError("Warning!!! Can't load the EMI / Topology = " + emi.Description + " as it must have a unique name and description");
                return;
            }
            Emis.Add(emi);
        }

        public bool CanLoadEmi(EcEmi emi)
        {
            if (EcResources.Logger.InternalError.AssertArgument(emi!=null, "emi is null"))
                return false;

            // to load emi to the emis-list the emi must have a name
            if (String.IsNullOrEmpty(emi.Name))
                return false;

            // to load emi to the emis-list the emi must have a description
            if (String.IsNullOrEmpty(emi.Description))
                return false;

            // don't allow duplicates
            if (Emis.Any(x => x.Name.Equals(emi.Name)))
                return false;

            if (Emis.Any(x => x.Description.Equals(emi.Description)))
                return false;

            return true;
        }


        public void Load()
        {
            try
            {
                // A null set returns early and leaves Emis and Mode unchanged.
                HashSet<string> emiSet = DeviceSource.DataIo.GetEmiSet();
                if (emiSet == null)
                    return;

                Emis.Clear();

                foreach (var emiFile in emiSet)
                {
                    LoadEmi(emiFile);
                }

                Sort();

                // An exception jumps to the catch, which logs it, leaves Mode unchanged and may
                // leave Emis partly filled.
                Mode = EMode.EEnabled;
            }
            catch (Exception)
            {
                EcResources.Logger.LogManager.GlobalLogger.LogError(String.Format("Can't load emis list file!!!"));
            }
        }

        private void Sort()
        {
            List<EcEmi> emis = Emis;

            List<string> descriptions = new List<string>();

            foreach (var emi in emis)
            {
                // Sort key is the plain description for SortId 0, otherwise for example "#0042
                // Alpha" for SortId 42.
                descriptions.Add(emi.SortId == 0 ? String.Format("{0}", emi.Description) : String.Format("#{0:0000} {1}", emi.SortId, emi.Description));
            }
            // Uses the default culture-sensitive string ordering.
            descriptions.Sort();

            List<EcEmi> sortedEmis = new List<EcEmi>();

            // Adds every EMI whose key equals each sorted key, matching in O(n²).
            foreach (var description in descriptions)
            {
                foreach (var emi in emis)
                {
                    string emiDescription = emi.SortId == 0 ? String.Format("{0}", emi.Description) : String.Format("#{0:0000} {1}", emi.SortId, emi.Description);
                    if (description.Equals(emiDescription))
                    {
                        sortedEmis.Add(emi);
                    } // if
                } // foreach (var emi in emis)
            } // foreach (var description in descriptions)

            Emis = sortedEmis;
        }

        public bool VerifyEmi(EcEmi emiToVerify)
        {
            if(EcResources.Logger.InternalError.AssertArgument(emiToVerify!=null, "emiToVerify is null"))
                return false;

            // An EMI without a hash passes.
            if (String.IsNullOrEmpty(emiToVerify.Hash))
                return true;

            foreach (var emi in Emis)
            {
                if (emi.Description.Equals(emiToVerify.Description))
                {
                    string emiHash = EcEmi.BuildHash(emi);
                    // Passes when the stored EMI yields no hash; with no EMI of the same
                    // description the method also returns true.
                    if (String.IsNullOrEmpty(emiHash))
                        return true;

                    return emiHash.Equals(emiToVerify.Hash);
                } // if
            }// foreach

            return true;
        }
    }
}
