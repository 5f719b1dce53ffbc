/*
 * Keeps the list of EMIs known to the data store. Load asks the data IO layer for EMI names, loads
 * each one and drops those with an empty or repeated name or description. It then sorts the rest
 * and sets Mode to enabled. Save writes every EMI back. VerifyEmi compares an EMI's stored hash
 * with one freshly built from the loaded EMI of the same description.
 */
using System;
using System.Linq;
using App.Ethercat.Configuration;
using EcEniEngine;
using EcResources;
using Logger = EcResources.Logger;

namespace SeldaLor.UpgradeV30.SeldaLor {
    public class EcEmiManager {
        public enum EMode {
            EDisabled, EEnabled
        } ;


        public EMode Mode { get; set; }
        public System.Collections.Generic.List<EcEmi> Emis { get; set; }

        public EcEmiManager() {
            Emis = new System.Collections.Generic.List<EcEmi>();
        }

        public void Save() {
            foreach (EcEmi emi in Emis) {
                emi.Save();
            }
        }

        private void LoadEmi(string emiFileName) {
            var emi = new EcEmi {FileName = emiFileName};
            // The file name is used as the EMI name for the data IO lookup.
            emi.Load(emiFileName);

            if (!CanLoadEmi(emi)) {
                Logger.LogManager.GlobalLogger.LogError("Could not load EMI" + emi.Description + ".");
                return;
            }

            Emis.Add(emi);
        }

        public bool CanLoadEmi(EcEmi emi) {
            if (Logger.InternalError.AssertArgument((emi != null), "emi can not be null.")) {
                return false;
            }

            if (string.IsNullOrEmpty(emi.Name)) {
                return false;
            }

            if (string.IsNullOrEmpty(emi.Description)) {
                return false;
            }

            // Equals is an ordinal, case-sensitive comparison. With two files of the same name,
            // the one loaded first is kept.
            if (Emis.Any(e => e.Name.Equals(emi.Name))) {
                return false;
            }

            if (Emis.Any(e => e.Description.Equals(emi.Description))) {
                return false;
            }

            return true;
        }

        /// <summary>
        /// A null name list returns without clearing Emis or changing Mode. Any exception is logged
        /// and Mode keeps its previous value.
        /// </summary>
        public void Load() {
            try {
                var emisListFileNames = EngineSession.GetDataIo().GetEmiSet();
                if (emisListFileNames == null) {
                    return;
                }

                Emis.Clear();
                foreach (var name in emisListFileNames) {
                    LoadEmi(name);
                }

                SortEmis();
                Mode = EMode.EEnabled;
            } catch (Exception) {
                Logger.LogManager.GlobalLogger.LogError(
                    string.Format(EcResources.Resources.EMIS_LOAD_ERROR));
            }
        }

        /// <summary>
        /// Builds one sort key per EMI from resource format strings. SortId 0 uses a
        /// description-only format, and any other SortId uses a format with SortId and description.
        /// The keys are sorted as strings and the list is rebuilt by matching each key back to its
        /// EMI. Descriptions are unique after CanLoadEmi, so each key matches exactly one EMI. The
        /// matching loop is quadratic in the number of EMIs.
        /// </summary>
        private void SortEmis() {
            var aux = Emis;
            var ordenada = new System.Collections.Generic.List<string>();

            foreach (var emi in aux) {
                ordenada.Add(emi.SortId == 0
                    ? string.Format(EcResources.Resources.RK_CORE_IGUI_ALPHANUM, emi.Description)
                    : string.Format(EcResources.Resources.RK_CORE_IGUI_AL_NUM, emi.SortId, emi.Description));
            }

            ordenada.Sort();

            var emisSortedList = new System.Collections.Generic.List<EcEmi>();
            foreach (var nombreEmi in ordenada) {
                foreach (var emi in aux) {
                    var emiName = emi.SortId == 0
                        ? string.Format(EcResources.Resources.RK_CORE_IGUI_ALPHANUM, emi.Description)
                        : string.Format(EcResources.Resources.RK_CORE_IGUI_AL_NUM, emi.SortId,
                            emi.Description);

                    if (nombreEmi.Equals(emiName)) {
                        emisSortedList.Add(emi);
                    }
                }
            }

            Emis = emisSortedList;
        }

        /// <summary>
        /// Returns false only when a loaded EMI has the same description and its freshly built hash
        /// differs. An empty stored hash, no matching description, or an empty built hash all pass.
        /// For example, a stored hash "X" against a built hash "Y" fails.
        /// </summary>
        public bool VerifyEmi(EcEmi emiToVerify) {
            if (Logger.InternalError.AssertArgument((emiToVerify != null), "EMI is null")) {
                return false;
            }

            if (string.IsNullOrEmpty(emiToVerify.Hash)) {
                return true;
            }

            foreach (var emi in Emis) {
                if (emi.Description.Equals(emiToVerify.Description)) {
                    var hash = EcEmi.BuildHash(emi);

                    if (string.IsNullOrEmpty(hash)) {
                        return true;
                    }

                    return hash.Equals(emiToVerify.Hash);
                }
            }

            return true;
        }
    }
}
