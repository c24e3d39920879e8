/*
 * Orders list rows for a ListView by one of four columns: 0 name, 1 size, 2 date, 3 attributes.
 * Compare casts both items to FsListItem and passes them to one helper per column. Every helper
 * except the size one puts directories before other entries, then breaks the remaining ties. Each
 * helper negates its result when Order is Descending, so descending order also moves directories
 * to the end. ColumnToSort and Order are plain settable state, read on each call.
 */
using System;
using System.Collections;
using System.Windows.Forms;

namespace YAReG
{
	public class DirListComparer : IComparer {

		private int columnToSort = 0;
		private SortOrder order = SortOrder.Ascending;

		public int ColumnToSort
		{
			get
			{
				return columnToSort;
			}
			set
			{
				columnToSort = value;
			}
		}

		public SortOrder Order
		{
			get
			{
				return order;
			}
			set
			{
				order	= value;
			}
		}
  
		/// <summary>
		/// Any item that is not an FsListItem makes the cast throw InvalidCastException.
		/// </summary>
		public int Compare(object firstItem, object secondItem) {
			//convert back from generic Object to ListViewItem
			FsListItem firstLvItem	= (FsListItem)firstItem;
			FsListItem secondLvItem	= (FsListItem)secondItem;
			bool		invert		= order == SortOrder.Descending;

			switch (columnToSort) {
				case 0 :
					return compareByName(firstLvItem, secondLvItem, invert);
				case 1 :
					return compareBySize(firstLvItem, secondLvItem, invert);
				case 2 :
					return compareByDate(firstLvItem, secondLvItem, invert);
				case 3 :
					return compareByAttributes(firstLvItem, secondLvItem, invert);
				// An unknown column makes every pair equal, so the sort produces no useful order.
				default :
					return 0;
			}
		}

		/// <summary>
		/// Directories come before non-directories; two entries of the same kind compare by their
		/// displayed Text.
		/// </summary>
		private int compareByName(FsListItem first, FsListItem second, bool invert) {
			int result;

			if (first.Node.NodeType == FsNode.fsType.DIRECTORY && second.Node.NodeType != FsNode.fsType.DIRECTORY) {
				result = -1;
			}
			else
				if (second.Node.NodeType == FsNode.fsType.DIRECTORY && first.Node.NodeType != FsNode.fsType.DIRECTORY) {
				result = 1;
			}
			else {
				result = String.Compare(first.Node.Text, second.Node.Text);
			}

			if (invert) {
				return -result;
			}
			else {
				return result;
			}
		}

		private int compareBySize(FsListItem first, FsListItem second, bool invert) {
			long firstSize	= first.Node.Size;
			long secondSize	= second.Node.Size;
			
			// Directories carry Size -1, so in ascending order they land before files; for sizes
			// 2048 and 100 the sign is 1. Equal sizes fall back to the name.
			int result = Math.Sign(firstSize - secondSize);

			if (result == 0) {
				result = String.Compare(first.Node.Text, second.Node.Text);
			}

			if (invert) {
				return -result;
			}
			else {
				return result;
			}
		}

		private int compareByDate(FsListItem first, FsListItem second, bool invert) {
			DateTime firstDate	= first.Node.DateTime;
			DateTime secondDate	= second.Node.DateTime;

			int result;

			if (first.Node.NodeType == FsNode.fsType.DIRECTORY && second.Node.NodeType != FsNode.fsType.DIRECTORY) {
				result = -1;
			}
			else
				if (second.Node.NodeType == FsNode.fsType.DIRECTORY && first.Node.NodeType != FsNode.fsType.DIRECTORY) {
				result = 1;
			}
			else {
				// Only reached when both entries are directories or both are not.
				result = DateTime.Compare(firstDate, secondDate);
			}

			if (invert) {
				return -result;
			}
			else {
				return result;
			}
		}

		private int compareByAttributes(FsListItem first, FsListItem second, bool invert) {
			string firstAttributes	= first.Node.Attributes;
			string secondAttributes	= second.Node.Attributes;

			int result;

			if (first.Node.NodeType == FsNode.fsType.DIRECTORY && second.Node.NodeType != FsNode.fsType.DIRECTORY) {
				result = -1;
			}
			else
				if (second.Node.NodeType == FsNode.fsType.DIRECTORY && first.Node.NodeType != FsNode.fsType.DIRECTORY) {
				result = 1;
			}
			else {
				// The ten-character permission string decides first, and identical strings fall
				// back to the name.
				result = String.Compare(firstAttributes, secondAttributes);
				if (result == 0) {
					result = String.Compare(first.Node.Text, second.Node.Text);
				}
			}

			if (invert) {
				return -result;
			}
			else {
				return result;
			}
		}
	}
}
