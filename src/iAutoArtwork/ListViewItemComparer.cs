using System;
using System.Collections;
using System.Windows.Forms;

namespace iAutoArtwork {
    /// <summary>
    /// Sorts list rows by the text of one column, A to Z.
    /// </summary>
    public class ListViewItemComparerAscending : IComparer {
        protected int col;

        public ListViewItemComparerAscending(int column) {
            col = column;
        }

        public virtual int Compare(object x, object y) {
            return String.Compare(((ListViewItem)x).SubItems[col].Text, ((ListViewItem)y).SubItems[col].Text);
        }
    }

    /// <summary>
    /// Sorts list rows by the text of one column, Z to A.
    /// </summary>
    public class ListViewItemComparerDecending : ListViewItemComparerAscending {
        public ListViewItemComparerDecending(int column) : base(column) {
        }

        public override int Compare(object x, object y) {
            return base.Compare(y, x);
        }
    }

    /// <summary>
    /// Sorts list rows by one column read as a number, smallest first. Text that is not a number
    /// counts as 0.
    /// </summary>
    public class ListViewItemComparerAscendingInt : ListViewItemComparerAscending {
        public ListViewItemComparerAscendingInt(int column) : base(column) {
        }

        public override int Compare(object x, object y) {
            return number((ListViewItem)x).CompareTo(number((ListViewItem)y));
        }

        private int number(ListViewItem item) {
            int value;
            int.TryParse(item.SubItems[col].Text, out value);
            return value;
        }
    }

    /// <summary>
    /// Sorts list rows by one column read as a number, largest first.
    /// </summary>
    public class ListViewItemComparerDecendingInt : ListViewItemComparerAscendingInt {
        public ListViewItemComparerDecendingInt(int column) : base(column) {
        }

        public override int Compare(object x, object y) {
            return base.Compare(y, x);
        }
    }
}
