using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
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

		// makes a disk folder, points the stand-in at it and returns it
		private static string makeDisk(params string[] partitions) {
			string disk = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
			foreach (string partition in partitions) {
				Directory.CreateDirectory(Path.Combine(disk, partition));
			}
			Environment.SetEnvironmentVariable("RFSTOOL_DISK", disk);
			return disk;
		}

		private static TreeView treeOf(YAReGForm form) {
			return form.Controls.OfType<TreeView>().Single();
		}

		[Fact]
		public void TheTreeListsThePartitionsOfTheDisk() {
			string disk = makeDisk("1.9", "2.1");
			File.WriteAllBytes(Path.Combine(disk, "1.9", "data"), new byte[5000]);

			using (YAReGForm form = new YAReGForm()) {
				PartitionNode[] partitions = treeOf(form).Nodes.Cast<PartitionNode>().ToArray();

				Assert.Equal(new[] { "drive1part9", "drive2part1" }, partitions.Select(p => p.Text));
				Assert.Equal(new[] { "1.9", "2.1" }, partitions.Select(p => p.PartID));
				foreach (PartitionNode partition in partitions) {
					long size = partition.Size;
					Assert.Equal("(" + (size >> 10) + " K, " + (size >> 20) + " M, " + (size >> 30) + " Gb)", partition.SizeString);
				}
				Assert.True(partitions[0].Size > partitions[1].Size + 4000);
			}
		}
	}
}
