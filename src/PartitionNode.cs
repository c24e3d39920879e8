/*
 * Builds the top tree node for one ReiserFS partition from a line of rfstool's partition listing.
 * It takes the node's name, drive.partition ID, byte size and readable size text from that line.
 */
using System;
using System.Text.RegularExpressions;
using System.Windows.Forms;

namespace YAReG
{
	public class PartitionNode : FsNode {

		// attributes that can be read from the outside are read-only
		private PartType		partitionType = PartType.UNDEFINED;
		private string			partID		= "";

		public enum PartType {
			UNDEFINED,
			REISERFS
		}

		public string PartID {
			get {
				return partID;
			}
		}

		public PartType PartitionType
		{
			get
			{
				return partitionType;
			}
		}

		// This method is used to create partition-nodes etc.
		public PartitionNode(string line, From source) {
			path		= "";
			size		= 0;
			attributes	= "";
			nodeType	= fsType.PARTITION;
		
			switch (source) {
				case From.RFSTOOL_PART : {
						// "Drive 1, Partition 9, ReiserFS, Size:	1527484928	Bytes (1491684 K, 1457 M, 1 Gb)"
						// --> drive1part9

						name		= Regex.Replace(line, @".*rive\s(\d*),\sPartition\s(\d*).*", @"drive$1part$2");
						// Populate reads Partition.PartID, so the node points at itself in order
						// to list its own root.
						partition	= this;
						partitionType = PartType.REISERFS;
						// "Drive 1, Partition 9" gives "1.9", the -p argument passed to rfstool.
						partID		= Regex.Replace(line, @".*rive\s(\d*),\sPartition\s(\d*).*", @"$1.$2");
					
						// If the Size text is missing, Replace returns the whole line and
						// long.Parse throws.
						size		= long.Parse(Regex.Replace(line, @".*Size:\s(.*)\sBytes.*", @"$1"));
						sizeString	= Regex.Replace(line, @".*Bytes\s(\(.*\)).*", @"$1");

						nodeType	= fsType.PARTITION;
						// A placeholder child lets the node be expanded; Populate clears it before
						// adding real entries.
						Nodes.Add(FsNode.CreateDummy());
					}
					break;
				default :
					MessageBox.Show("Commandline tool data source " + source + " unknown.", "Error");
					break;
			}

			this.Text			= name;
			this.ImageIndex		= (int)nodeType;
			files				= new System.Collections.ArrayList();
		}
	}	
}
