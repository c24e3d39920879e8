using System;
using System.Diagnostics;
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

		[STAThread]
		static void Main() {
			Application.Run(new YAReGForm());
		}

		public YAReGForm() {
			Text				= "YAReG";
			Width				= 800;
			Height				= 500;

			dirTree				= new TreeView();
			dirTree.Dock		= DockStyle.Left;
			dirTree.Width		= 250;

			fileList			= new ListView();
			fileList.Dock		= DockStyle.Fill;

			// the list is added first, so the tree is docked first and the list fills the rest
			Controls.Add(fileList);
			Controls.Add(dirTree);

			listPartitions();
		}

		// adds a PartitionNode for each ReiserFS partition that "rfstool -l" lists
		private void listPartitions() {
			try {
				Process rfstool = startRfstool("-l");
				string line;
				// "Drive 1, Partition 9, ReiserFS, Size:	1527484928	Bytes (1491684 K, 1457 M, 1 Gb)"
				while ((line = rfstool.StandardOutput.ReadLine()) != null) {
					if (Regex.IsMatch(line, @"^Drive\s\d+,\sPartition\s\d+,\sReiserFS,\sSize:\s\d+\sBytes")) {
						dirTree.Nodes.Add(new PartitionNode(line, FsNode.From.RFSTOOL_PART));
					}
				}
				rfstool.WaitForExit();
			} catch(Exception e) {
				MessageBox.Show("An exception occurred while calling rfstool to list the partitions: " + e.Message, "Error");
			}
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
