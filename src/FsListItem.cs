/*
 * Shows one FsNode as a list row: name, then size, date and attributes, the column order
 * DirListComparer sorts by.
 */
using System.Windows.Forms;

namespace YAReG
{
	public class FsListItem : ListViewItem {
		private FsNode node;

		public FsNode Node
		{
			get
			{
				return node;
			}
		}

		public FsListItem(FsNode node) : base(node.Name) {
			this.ImageIndex = (int)node.NodeType;
			this.SubItems.Add(node.SizeString);
			this.SubItems.Add(node.Date);
			this.SubItems.Add(node.Attributes);
			this.node = node;
		}
	}
}
