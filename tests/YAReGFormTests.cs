using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Xunit;

namespace YAReG.Tests
{
	// Each test makes its own disk folder and opens the window on it through the rfstool stand-in
	// in stubs/. They share the PATH and RFSTOOL_DISK, so they stay in one class and run in turn.
	public class YAReGFormTests {

		static YAReGFormTests() {
			string dir = AppDomain.CurrentDomain.BaseDirectory;
			while (!Directory.Exists(Path.Combine(dir, "stubs"))) {
				dir = Path.GetDirectoryName(dir.TrimEnd('/'));
			}
			Environment.SetEnvironmentVariable("PATH", Path.Combine(dir, "stubs") + ":" + Environment.GetEnvironmentVariable("PATH"));
		}

		// makes a disk folder and points the stand-in at it: partition 1.9 holds the folders bin,
		// etc and usr, and usr holds the folder share and three files, which rfstool lists in the C
		// locale order Notes.txt, libz.so, run me.sh; partition 2.1 holds data
		private static string makeDisk() {
			// A random name gives each test a fresh, empty disk.
			string disk = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
			foreach (string dir in new[] { "1.9/bin", "1.9/etc", "1.9/usr/share", "2.1" }) {
				Directory.CreateDirectory(Path.Combine(disk, dir));
			}
			File.WriteAllBytes(Path.Combine(disk, "2.1/data"), new byte[5000]);
			writeFile(Path.Combine(disk, "1.9/usr/Notes.txt"), 100, Date2003);
			writeFile(Path.Combine(disk, "1.9/usr/run me.sh"), 1500, Date2001);
			writeFile(Path.Combine(disk, "1.9/usr/libz.so"), 3000, Date2002);
			// Mode 755 makes run me.sh show as -rwxr-xr-x and EXECUTABLE; the other files keep
			// their default mode and are expected as -rw-r--r--.
			Process.Start("chmod", "755 \"" + Path.Combine(disk, "1.9/usr/run me.sh") + "\"").WaitForExit();
			Environment.SetEnvironmentVariable("RFSTOOL_DISK", disk);
			return disk;
		}

		static readonly DateTime Date2001 = new DateTime(2001, 3, 4, 5, 6, 7);
		static readonly DateTime Date2002 = new DateTime(2002, 11, 12, 13, 14, 15);
		static readonly DateTime Date2003 = new DateTime(2003, 1, 2, 3, 4, 5);

		private static void writeFile(string path, int size, DateTime date) {
			byte[] bytes = new byte[size];
			// Seeding with the size gives each file fixed contents, and the write time feeds the
			// Date column.
			new Random(size).NextBytes(bytes);
			File.WriteAllBytes(path, bytes);
			File.SetLastWriteTime(path, date);
		}

		private static TreeView treeOf(YAReGForm form) {
			return form.Controls.OfType<TreeView>().Single();
		}

		private static ListView listOf(YAReGForm form) {
			return form.Controls.OfType<ListView>().Single();
		}

		// shows the window, expands partition 1.9 and selects its folder usr, as clicks do
		private static void openUsr(YAReGForm form) {
			form.Show();
			TreeNode partition = treeOf(form).Nodes[0];
			partition.Expand();
			treeOf(form).SelectedNode = partition.Nodes.Cast<TreeNode>().Single(n => n.Text == "usr");
		}

		[Fact]
		public void TheTreeListsThePartitionsOfTheDisk() {
			makeDisk();

			using (YAReGForm form = new YAReGForm()) {
				PartitionNode[] partitions = treeOf(form).Nodes.Cast<PartitionNode>().ToArray();

				// Each partition's text and PartID come from the Drive and Partition numbers of
				// its rfstool line.
				Assert.Equal(new[] { "drive1part9", "drive2part1" }, partitions.Select(p => p.Text));
				Assert.Equal(new[] { "1.9", "2.1" }, partitions.Select(p => p.PartID));
				foreach (PartitionNode partition in partitions) {
					long size = partition.Size;
					// The shifts floor-divide by 1024, 2^20 and 2^30, so a size of 5000 would
					// expect (4 K, 0 M, 0 Gb).
					Assert.Equal("(" + (size >> 10) + " K, " + (size >> 20) + " M, " + (size >> 30) + " Gb)", partition.SizeString);
				}
				// Partition 2.1 holds the 5000-byte data file.
				Assert.True(partitions[1].Size >= 5000);
			}
		}

		[Fact]
		public void OpeningFoldersShowsTheirSubfoldersInTheTreeAndTheirContentsInTheList() {
			makeDisk();

			using (YAReGForm form = new YAReGForm()) {
				openUsr(form);

				Assert.Equal(new[] { "bin", "etc", "usr" }, treeOf(form).Nodes[0].Nodes.Cast<TreeNode>().Select(n => n.Text));
				string[][] rows = listOf(form).Items.Cast<FsListItem>()
					.Select(i => new[] { i.Text, i.SubItems[1].Text, i.SubItems[2].Text, i.SubItems[3].Text, i.Node.NodeType.ToString() }).ToArray();
				// Folders are added before files, so share leads; the file rows are checked with
				// Contains, leaving their order to the sort test.
				Assert.Equal("share", rows[0][0]);
				Assert.Equal("DIRECTORY", rows[0][4]);
				Assert.Contains(new[] { "libz.so", "3 KB", shortDate(Date2002), "-rw-r--r--", "LIBRARY" }, rows);
				Assert.Contains(new[] { "Notes.txt", "1 KB", shortDate(Date2003), "-rw-r--r--", "ANYFILE" }, rows);
				Assert.Contains(new[] { "run me.sh", "1 KB", shortDate(Date2001), "-rwxr-xr-x", "EXECUTABLE" }, rows);
				// Three files plus the folder share.
				Assert.Equal(4, rows.Length);
			}
		}

		[Fact]
		public void ClicksOnAColumnHeaderSortTheList() {
			makeDisk();

			using (YAReGForm form = new YAReGForm()) {
				openUsr(form);
				ListView list = listOf(form);
				// OnColumnClick is protected; invoking it raises ColumnClick as a header click
				// would, reaching the form's handler.
				MethodInfo click = typeof(ListView).GetMethod("OnColumnClick", BindingFlags.Instance | BindingFlags.NonPublic);
				Func<string[]> names = () => list.Items.Cast<ListViewItem>().Select(i => i.Text).ToArray();

				// libz.so comes before Notes.txt although rfstool lists Notes.txt first, so the
				// list shows the sorter's name order, not the listing order.
				Assert.Equal(new[] { "share", "libz.so", "Notes.txt", "run me.sh" }, names());
				click.Invoke(list, new object[] { new ColumnClickEventArgs(1) });
				// Size ascending gives 100, 1500, 3000 bytes, with share still first.
				Assert.Equal(new[] { "share", "Notes.txt", "run me.sh", "libz.so" }, names());
				click.Invoke(list, new object[] { new ColumnClickEventArgs(1) });
				// A second click on the same column flips to descending, which reverses the whole
				// list, share included.
				Assert.Equal(new[] { "libz.so", "run me.sh", "Notes.txt", "share" }, names());
				click.Invoke(list, new object[] { new ColumnClickEventArgs(2) });
				// A new column starts ascending: dates 2001, 2002, 2003 after share.
				Assert.Equal(new[] { "share", "run me.sh", "libz.so", "Notes.txt" }, names());
			}
		}

		[Fact]
		public void DraggedFilesAreCopiedOutOfThePartition() {
			string disk = makeDisk();

			using (YAReGForm form = new YAReGForm()) {
				openUsr(form);
				foreach (ListViewItem item in listOf(form).Items) {
					// The selection includes the folder share, which copySelectedFiles skips, so
					// only two paths come back.
					item.Selected = item.Text != "Notes.txt";
				}

				string[] paths = form.copySelectedFiles();

				Assert.Equal(new[] { "libz.so", "run me.sh" }, paths.Select(Path.GetFileName));
				foreach (string path in paths) {
					// Appending "/" expects GetTempPath to end in the Unix separator.
					Assert.Equal(Path.GetTempPath(), Path.GetDirectoryName(path) + "/");
					Assert.Equal(File.ReadAllBytes(Path.Combine(disk, "1.9/usr", Path.GetFileName(path))), File.ReadAllBytes(path));
				}
			}
		}

		private static string shortDate(DateTime date) {
			// Builds the text the Date column is expected to show for a date.
			return date.ToShortDateString() + " " + date.ToShortTimeString();
		}
	}
}
