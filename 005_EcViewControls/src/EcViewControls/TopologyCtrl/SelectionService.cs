using System.Collections.ObjectModel;

namespace EcViewControls.TopologyCtrl
{
    /// <summary>
    /// The items the user selected on a DesignerCanvas.
    /// </summary>
    public class SelectionService
    {
        private readonly DesignerCanvas _designerCanvas;

        public SelectionService(DesignerCanvas designerCanvas)
        {
            _designerCanvas = designerCanvas;
            CurrentSelection = new ObservableCollection<DesignerItem>();
        }

        public ObservableCollection<DesignerItem> CurrentSelection { get; private set; }

        /// <summary>
        /// Makes the item the only selected one.
        /// </summary>
        public void SelectItem(DesignerItem item)
        {
            // Clears IsSelected on every item of the canvas, not only on those in
            // CurrentSelection, so items marked selected by other code are deselected too.
            foreach (DesignerItem designerItem in _designerCanvas.DesignerItems)
            {
                designerItem.IsSelected = false;
            }
            CurrentSelection.Clear();
            item.IsSelected = true;
            CurrentSelection.Add(item);
        }

        public void ClearSelection()
        {
            // Resets only the items in CurrentSelection. An item marked selected by other means
            // keeps IsSelected.
            foreach (DesignerItem item in CurrentSelection)
            {
                item.IsSelected = false;
            }
            CurrentSelection.Clear();
        }
    }
}
