using System;
using System.Collections;
using System.Windows.Forms;

namespace iAutoArtwork {
    /// <summary>
    /// Sorts list rows by the text of one column, A to Z.
    /// </summary>
    public class ListViewItemComparerAscending : IComparer {
        private int col;

        public ListViewItemComparerAscending(int column) {
            col = column;
        }

        public int Compare(object x, object y) {
            return String.Compare(((ListViewItem)x).SubItems[col].Text, ((ListViewItem)y).SubItems[col].Text);
        }
    }

    /// <summary>
    /// Sorts list rows by the text of one column, Z to A.
    /// </summary>
    public class ListViewItemComparerDecending : IComparer {
        private int col;

        public ListViewItemComparerDecending(int column) {
            col = column;
        }

        public int Compare(object x, object y) {
            return String.Compare(((ListViewItem)y).SubItems[col].Text, ((ListViewItem)x).SubItems[col].Text);
        }
    }

    /// <summary>
    /// Sorts list rows by one column read as a number, smallest first. Text that is not a number
    /// counts as 0.
    /// </summary>
    public class ListViewItemComparerAscendingInt : IComparer {
        private int col;

        public ListViewItemComparerAscendingInt(int column) {
            col = column;
        }

        public int Compare(object x, object y) {
            return number((ListViewItem)x, col).CompareTo(number((ListViewItem)y, col));
        }

        internal static int number(ListViewItem item, int column) {
            int value;
            int.TryParse(item.SubItems[column].Text, out value);
            return value;
        }
    }

    /// <summary>
    /// Sorts list rows by one column read as a number, largest first.
    /// </summary>
    public class ListViewItemComparerDecendingInt : IComparer {
        private int col;

        public ListViewItemComparerDecendingInt(int column) {
            col = column;
        }

        public int Compare(object x, object y) {
            return ListViewItemComparerAscendingInt.number((ListViewItem)y, col).CompareTo(ListViewItemComparerAscendingInt.number((ListViewItem)x, col));
        }
    }
}
