/*
 * Holds the loaded EMI set. It loads the set from file names supplied by the global I/O manager,
 * saves each entry back, and checks an EMI against the loaded ones. Load clears the list and
 * passes each file to LoadEmi, which admits an entry only if it loads and CanLoadEmi accepts it.
 * Load then orders the list with SortEmis and sets Mode to EEnabled. VerifyEmi compares a hash
 * against the loaded entry that has the same description.
 */
namespace SeldaLor
{
    using System.Collections.Generic;
    using System.Linq;

    public class EcEmiManager 
    {
        public enum EMode
        {
            EDisabled = 0,  // No Emi
            EEnabled = 1    // Emi exists
        }

        /// <summary>
        /// Starts at EDisabled, the enum default; Load is the only method here that changes it.
        /// </summary>
        private EcEmiManager.EMode mode;

        private List<EcEmi> emis;

        public EcEmiManager.EMode Mode
        {
            get { return this.mode; }
            set { this.mode = value; }
        }

        public List<EcEmi> Emis
        {
            get { return this.emis; }
            set { this.emis = value; }
        }

        public EcEmiManager()
        {
            this.Emis = new List<EcEmi>();
        }

        /// <summary>
        /// Saves entries in the current list order, which after Load is the sorted order.
        /// </summary>
        public void Save()
        {
            foreach (var emi in this.Emis)
            {
                emi.Save();
            }
        }

        private void LoadEmi(string fileName)
        {
            var emi = new EcEmi { FileName = fileName };

            // CanLoadEmi runs only when Load returns true. A failed or rejected entry is logged
            // and dropped.
            if (!emi.Load(fileName) || !this.CanLoadEmi(emi))
            {
                EcResources.Logger.LogManager.GlobalLogger.LogError(
                    "Error on loading emi: " + emi.Description + ".");
            }
            else
            {
                this.Emis.Add(emi);
            }
        }

        /// <summary>
        ///     Checks if the EMI can be loaded.
        /// </summary>
        /// <returns>
        ///     Returns true if the EMI can be loaded. False otherwise.
        /// </returns>
        public bool CanLoadEmi(EcEmi emi)
        {
            if (EcResources.Logger.InternalError.AssertArgument(
                emi != null,
                "Emi is 'null'"))
            {
                return false;
            }

            if (string.IsNullOrEmpty(emi.Name)) return false;
            if (string.IsNullOrEmpty(emi.Description)) return false;

            if (this.Emis.Any(loadedEmi => loadedEmi.Name.Equals(emi.Name))) return false;
            if (this.Emis.Any(loadedEmi => loadedEmi.Description.Equals(emi.Description))) return false;

            return true;
        }

        /// <summary>
        /// A null file set returns early and leaves the current list and Mode unchanged. Mode
        /// becomes EEnabled even when no file loads. Exceptions are logged and swallowed, so the
        /// list may be left partly rebuilt.
        /// </summary>
        public void Load()
        {
            try
            {
                var eniFiles = EcAppInstance.GlobalIoManager.GetEmiSet();
                if (eniFiles == null)
                {
                    return;
                }

                this.Emis.Clear();

                foreach (var fileName in eniFiles)
                {
                    this.LoadEmi(fileName);
                }
                
                this.SortEmis();

                this.Mode = EcEmiManager.EMode.EEnabled;
            }
            catch (System.Exception ex)
            {
                EcResources.Logger.LogManager.GlobalLogger
                    .LogException("Error on loading emis", ex);
            }
        }

        /// <summary>
        /// Sorts by a text key: SortId_Description, or just Description when SortId is 0. Keys
        /// compare as strings, so SortId 10 with description A gives 10_A, which sorts before 2_B.
        /// Each sorted key is then matched back to every emi that produces it.
        /// </summary>
        private void SortEmis()
        {
            var emis = this.Emis;
            
            var sortedStrings = new List<string>();
            foreach (var emi in emis)
            {
                sortedStrings.Add(emi.SortId != 0 ?
                    string.Format("{0}_{1}", emi.SortId, emi.Description) :
                    string.Format("{0}", emi.Description));
            }
            sortedStrings.Sort();

            var sortedEmis = new List<EcEmi>();
            foreach (var s in sortedStrings)
            {
                foreach (var emi in emis)
                {
                    var tmpS = emi.SortId != 0 ?
                        string.Format("{0}_{1}", emi.SortId, emi.Description) :
                        string.Format("{0}", emi.Description);
                    if (s.Equals(tmpS))
                    {
                        sortedEmis.Add(emi);
                    }
                }
            }

            this.Emis = sortedEmis;
        }
        
        public bool VerifyEmi(EcEmi emiToVerify)
        {
            if (EcResources.Logger.InternalError.AssertArgument(
                emiToVerify != null,
                "Emi is 'null'"))
            {
                return false;
            }

            // An EMI with no hash to compare counts as verified.
            if (string.IsNullOrEmpty(emiToVerify.Hash))
            {
                return true;
            }
            
            // Only the first loaded entry with the same description is compared; it passes if its
            // built hash is empty or equal to the given one. When no entry matches, the EMI also
            // passes.
            foreach (var emi in this.Emis)
            {
                if (emi.Description.Equals(emiToVerify.Description))
                {
                    var emiHash = EcEmi.BuildHash(emi);
                    return string.IsNullOrEmpty(emiHash) || emiHash.Equals(emiToVerify.Hash);
                }
            }

            return true;
        }
    }
}
