/*
 * Makes clicking a DataGrid row toggle a FilterItem's check state instead of selecting it: each
 * selection flips the first added item, clears the selection, refreshes the rows and updates a
 * "chkAll" CheckBox to match.
 */
using Microsoft.Xaml.Behaviors;

using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;

namespace ZenreVio.Controls
{
    public class DataGridRowSelectionBehavior : Behavior<DataGrid>
    {
        protected override void OnAttached()
        {
            AssociatedObject.SelectionChanged += AssociatedObject_SelectionChanged;
        }
        protected override void OnDetaching()
        {
            AssociatedObject.SelectionChanged -= AssociatedObject_SelectionChanged;
        }

        private void AssociatedObject_SelectionChanged(object sender, SelectionChangedEventArgs args)
        {
            // The handler is detached while clearing because UnselectAll raises SelectionChanged
            // itself and would re-enter this handler; clearing also lets the same row be clicked
            // again.
            AssociatedObject.SelectionChanged -= AssociatedObject_SelectionChanged;
            AssociatedObject.UnselectAll();
            AssociatedObject.SelectionChanged += AssociatedObject_SelectionChanged;
            List<Classes.FilterItem> items = args.AddedItems.OfType<Classes.FilterItem>().ToList();
            // Nothing to toggle when no FilterItem was added, e.g. only removed items.
            if (items.Count == 0) return;
            items[0].IsChecked = !items[0].IsChecked;
            DataGrid dataGrid = (sender as DataGrid);
            dataGrid.Items.Refresh();
            if(dataGrid.FindUid("chkAll") is CheckBox chkBox)
            {
                // Three-state result: all checked gives true, none checked gives false, and a mix
                // gives null (indeterminate).
                if(dataGrid.Items.OfType<Classes.FilterItem>().All(x => x.IsChecked)) chkBox.IsChecked = true;
                else if(dataGrid.Items.OfType<Classes.FilterItem>().All(x => !x.IsChecked)) chkBox.IsChecked = false;
                else chkBox.IsChecked = null;
            }
        }
    }
}
