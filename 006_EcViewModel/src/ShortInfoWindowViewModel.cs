/*
 * Fills a short info panel for the selected topology tree item from a jagged table that item
 * returns. UpdateViewModel reads each row as label in column 0 and value in column 1, copies name,
 * description and vendor from rows 0 to 2, then reads revision, physical address and
 * auto-increment address depending on the row count. Reset blanks the values and hides the
 * optional rows. The property setters raise no change events themselves, so each public method
 * ends with one notification for all properties.
 */
using EcViewModel.TreeVM;

namespace EcViewModel
{
    /// <summary>
    /// View model for short info window (ShortInfoWindow). Provide information about selected topology item.
    /// </summary>
    /// <remarks>
    /// <para>
    /// Responsibility
    /// <list type="bullet">
    /// <item><description>Provide data for short info window (ShortInfoWindow).</description></item>
    /// </list>
    /// </para>
    /// </remarks>
    public class ShortInfoWindowViewModel : ViewModelBase
    {
        /// <summary>
        /// Parameter name
        /// </summary>
        public string SlaveNameLabel { get; private set; }
        public string SlaveName { get; private set; }
        public string SlaveDescriptionLabel { get; private set; }
        public string SlaveDescription { get; private set; }
        public string SlaveVendorLabel { get; private set; }
        public string SlaveVendor { get; private set; }

        public string SlaveRevisionLabel { get; private set; }
        public string SlaveRevision { get; private set; }
        /// <summary>
        /// The Show flags tell the view whether the revision, physical address and auto-increment
        /// rows are filled. Only UpdateViewModel and Reset change them.
        /// </summary>
        public bool ShowSlaveRevision { get; private set; }

        public string SlavePhysAddrLabel { get; private set; }
        public string SlavePhysAddr { get; private set; }

        public bool ShowPhysAddr { get; private set; }

        public string SlaveAutoIncAddrLabel { get; private set; }
        public string SlaveAutoIncAddr { get; private set; }
        public bool ShowAutoInc { get; private set; }

        #region public methods

        /// <summary>
        /// Update contents from the selected tree item
        /// </summary>
        public void UpdateViewModel(TreeViewItemViewModel vm)
        {
            // A null selection clears the panel instead of leaving the previous item's data on
            // screen.
            if (vm == null) {
                Reset();
                return;
            }
            string[][] shortInfo = vm.GetShortInfo();
            // A null table returns at once, so the panel keeps the previous contents and raises no
            // notification.
            if (shortInfo == null) {
                return;
            }
            // Update contents.
            SlaveNameLabel = GetShortInfoFromTable(shortInfo, 0, 0);
            SlaveName = GetShortInfoFromTable(shortInfo, 0, 1);

            SlaveDescriptionLabel = GetShortInfoFromTable(shortInfo, 1, 0);
            SlaveDescription = GetShortInfoFromTable(shortInfo, 1, 1);
            SlaveVendorLabel = GetShortInfoFromTable(shortInfo, 2, 0);
            SlaveVendor = GetShortInfoFromTable(shortInfo, 2, 1);
            // The layout is chosen by row count. With 6 or more rows, row 3 is the revision, row 4
            // the physical address and row 5 the auto-increment address. With exactly 5 rows there
            // is no revision, so row 3 is the physical address and row 4 the auto-increment
            // address.
            if (shortInfo.Length >= 6) {
                SlaveRevisionLabel = GetShortInfoFromTable(shortInfo, 3, 0);
                SlaveRevision = GetShortInfoFromTable(shortInfo, 3, 1);
                SlavePhysAddrLabel = GetShortInfoFromTable(shortInfo, 4, 0);
                SlavePhysAddr = GetShortInfoFromTable(shortInfo, 4, 1);
                SlaveAutoIncAddrLabel = GetShortInfoFromTable(shortInfo, 5, 0);
                SlaveAutoIncAddr = GetShortInfoFromTable(shortInfo, 5, 1);
                ShowSlaveRevision = true;
                ShowPhysAddr = true;
                ShowAutoInc = true;
            }
            else if (shortInfo.Length >= 5) {
                SlavePhysAddrLabel = GetShortInfoFromTable(shortInfo, 3, 0);
                SlavePhysAddr = GetShortInfoFromTable(shortInfo, 3, 1);
                SlaveAutoIncAddrLabel = GetShortInfoFromTable(shortInfo, 4, 0);
                SlaveAutoIncAddr = GetShortInfoFromTable(shortInfo, 4, 1);
                ShowSlaveRevision = false;
                ShowPhysAddr = true;
                ShowAutoInc = true;
            }
            else {
                // With fewer than 5 rows, the optional rows are only hidden. Their old values stay
                // in the properties.
                ShowSlaveRevision = false;
                ShowPhysAddr = false;
                ShowAutoInc = false;
            }
            // An empty property name tells WPF bindings to refresh every property of this object.
            OnPropertyChanged("");

        }

        /// <summary>
        /// Resets the view model to initial state
        /// </summary>
        public void Reset()
        {
            // Update contents.
            SlaveName = "";
            SlaveDescription = "";
            SlaveVendor = "";
            SlaveDescriptionLabel = "";
            SlaveVendorLabel = "";
            SlavePhysAddr = "";
            SlaveAutoIncAddr = "";

            SlaveRevisionLabel = "";
            ShowSlaveRevision = false;

            ShowPhysAddr = false;

            ShowAutoInc = false;

            OnPropertyChanged("");
        }

        #endregion // public methods

        #region private methods

        private string GetShortInfoFromTable(string[][] shortInfo, int row, int col) 
        {
            // A missing table, a missing or null row, or a short row gives "" instead of an
            // exception. For example, a row holding only a label yields "" for column 1.
            if (shortInfo == null || shortInfo.Length <= row ||
                shortInfo[row] == null || shortInfo[row].Length <= col) {
                return "";
            }
            return shortInfo[row][col];
        }

        #endregion // private methods

    }
}
