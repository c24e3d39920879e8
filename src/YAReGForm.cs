using System;
using System.Collections;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Text.RegularExpressions;
using System.Windows.Forms;

namespace YAReG
{
	/// <summary>
	/// Main window: the partitions that rfstool lists in a tree on the left, the selected
	/// directory's contents in a list view filling the rest.
	/// </summary>
	public class YAReGForm : Form {

		// found on the PATH, as Windows would find it
		public const string RFSTOOL = "rfstool.exe";

		private TreeView	dirTree;
		private ListView	fileList;
		private DirListComparer	sorter = new DirListComparer();

		[STAThread]
		static void Main() {
			Application.Run(new YAReGForm());
		}

		public YAReGForm() {
			Text				= "YAReG";
			Width				= 800;
			Height				= 500;

			// the image index of a node or item is its fsType value; there is no art, so each
			// type from PARTITION to SYSCONFIG gets a blank placeholder
			ImageList icons		= new ImageList();
			for (int i = (int)FsNode.fsType.PARTITION; i <= (int)FsNode.fsType.SYSCONFIG; i++) {
				icons.Images.Add(new Bitmap(16, 16));
			}

			dirTree				= new TreeView();
			dirTree.Dock		= DockStyle.Left;
			dirTree.Width		= 250;
			dirTree.ImageList	= icons;
			dirTree.BeforeExpand	+= new TreeViewCancelEventHandler(dirTree_BeforeExpand);
			dirTree.AfterSelect		+= new TreeViewEventHandler(dirTree_AfterSelect);

			fileList			= new ListView();
			fileList.Dock		= DockStyle.Fill;
			fileList.View		= View.Details;
			fileList.SmallImageList	= icons;
			// in FsListItem's order
			fileList.Columns.Add("Name", 200, HorizontalAlignment.Left);
			fileList.Columns.Add("Size", 80, HorizontalAlignment.Right);
			fileList.Columns.Add("Date", 130, HorizontalAlignment.Left);
			fileList.Columns.Add("Attributes", 90, HorizontalAlignment.Left);
			// starts sorted by name, ascending
			fileList.ListViewItemSorter	= sorter;
			fileList.ColumnClick	+= new ColumnClickEventHandler(fileList_ColumnClick);
			fileList.ItemDrag		+= new ItemDragEventHandler(fileList_ItemDrag);

			// the list is added first, so the tree is docked first and the list fills the rest
			Controls.Add(fileList);
			Controls.Add(dirTree);

			listPartitions();
		}

		// adds a PartitionNode for each ReiserFS partition that "rfstool -l" lists
		private void listPartitions() {
			try {
				using (Process rfstool = startRfstool("-l")) {
					string line;
					// "Drive 1, Partition 9, ReiserFS, Size:	1527484928	Bytes (1491684 K, 1457 M, 1 Gb)"
					while ((line = rfstool.StandardOutput.ReadLine()) != null) {
						if (Regex.IsMatch(line, @"^Drive\s\d+,\sPartition\s\d+,\sReiserFS,\sSize:\s\d+\sBytes")) {
							dirTree.Nodes.Add(new PartitionNode(line, FsNode.From.RFSTOOL_PART));
						}
					}
					rfstool.WaitForExit();
				}
			} catch(Exception e) {
				MessageBox.Show("An exception occurred while calling rfstool to list the partitions: " + e.Message, "Error");
			}
		}

		private void dirTree_BeforeExpand(object sender, TreeViewCancelEventArgs e) {
			FsNode node = (FsNode)e.Node;
			if (!node.IsPopulated) {
				node.Populate();
			}
		}

		// shows the selected directory's subdirectories and then its files in the list
		private void dirTree_AfterSelect(object sender, TreeViewEventArgs e) {
			FsNode node = (FsNode)e.Node;
			if (!node.IsPopulated) {
				node.Populate();
			}
			fileList.BeginUpdate();
			fileList.Items.Clear();
			foreach (FsNode dir in node.Nodes) {
				fileList.Items.Add(new FsListItem(dir));
			}
			foreach (FsNode file in node.Files) {
				fileList.Items.Add(new FsListItem(file));
			}
			fileList.EndUpdate();
		}

		// a click on the sorted column flips the order, a click on another sorts by it, ascending
		private void fileList_ColumnClick(object sender, ColumnClickEventArgs e) {
			if (e.Column == sorter.ColumnToSort) {
				sorter.Order = (sorter.Order == SortOrder.Ascending) ? SortOrder.Descending : SortOrder.Ascending;
			}
			else {
				sorter.ColumnToSort	= e.Column;
				sorter.Order		= SortOrder.Ascending;
			}
			fileList.Sort();
		}

		// the files live on the partition, so they are copied out before the drag offers them
		private void fileList_ItemDrag(object sender, ItemDragEventArgs e) {
			string[] paths = copySelectedFiles();
			if (paths.Length > 0) {
				fileList.DoDragDrop(new DndFiles(paths), DragDropEffects.Copy);
			}
		}

		// copies each selected file, not directory, to the temp folder through rfstool and
		// returns the local paths
		internal string[] copySelectedFiles() {
			ArrayList paths = new ArrayList();
			foreach (FsListItem item in fileList.SelectedItems) {
				FsNode node = item.Node;
				if (node.NodeType == FsNode.fsType.DIRECTORY) {
					continue;
				}
				string target = Path.Combine(Path.GetTempPath(), node.Name);
				// Example: -p1.9 "/etc/fstab" "/tmp/fstab"
				using (Process rfstool = startRfstool("-p" + node.Partition.PartID + " " + FsNode.quoteArgument(node.Path + "/" + node.Name) + " " + FsNode.quoteArgument(target))) {
					rfstool.WaitForExit();
				}
				paths.Add(target);
			}
			return (string[])paths.ToArray(typeof(string));
		}

		// starts rfstool with the given arguments and its standard output redirected
		private Process startRfstool(string args) {
			Process rfstool = new Process();
			rfstool.StartInfo.UseShellExecute			= false;
			rfstool.StartInfo.RedirectStandardOutput	= true;
			rfstool.StartInfo.FileName					= RFSTOOL;
			rfstool.StartInfo.Arguments					= args;
			rfstool.StartInfo.CreateNoWindow			= true;
			rfstool.Start();
			return rfstool;
		}
	}
}
