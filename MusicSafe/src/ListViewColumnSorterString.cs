/*
 * An IComparer for ListView sorting that compares the text of column SortColumn in two
 * ListViewItems, using current-culture rules and ignoring case. The result is reversed for
 * Descending, and every pair counts as equal for None, which is the starting order.
 */
using System;
using System.Collections;
using System.Windows.Forms;

namespace MusicSafe
{
    /// <summary>
    /// Orders list view items by the text of one column, ignoring case.
    /// </summary>
    public class ListViewColumnSorterString : IComparer
    {
        public ListViewColumnSorterString()
        {
            SortColumn = 0;
            Order = SortOrder.None;
        }

        public int SortColumn { get; set; }

        public SortOrder Order { get; set; }

        public int Compare(object x, object y)
        {
            if (Order == SortOrder.None)
                return 0;
            int result = string.Compare(ColumnText((ListViewItem)x), ColumnText((ListViewItem)y), StringComparison.CurrentCultureIgnoreCase);
            return Order == SortOrder.Descending ? -result : result;
        }

        private string ColumnText(ListViewItem item)
        {
            // An item with too few columns compares as empty text, so in ascending order it sorts
            // before the others.
            return SortColumn < item.SubItems.Count ? item.SubItems[SortColumn].Text : "";
        }
    }
}
