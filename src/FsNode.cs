using System;
using System.Collections;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows.Forms;

namespace YAReG {
	/// <summary>
	/// Tree node for a partition, directory or file built from one line of rfstool output;
	/// directories get a dummy child so the tree shows an expand mark before Populate runs.
	/// </summary>
	public class FsNode : TreeNode {

		public enum From {
			RFSTOOL_FILE	= 0,
			RFSTOOL_PART	= 1
		}

		public enum fsType {
			// For filesystem types
			PARTITION		= 0,
			DIRECTORY,
			DIRECTORY_OPEN,
			ANYFILE,
			EXECUTABLE,
			LIBRARY,
			TEXT,
			BATCHFILE,
			SYSCONFIG,
			// for internal use
			DUMMY			= 666
		}


		// attributes that can be set from the outside are read-only
		protected string		name;
		protected PartitionNode	partition;
		protected string		date;
		protected DateTime		dateTime;
		protected string		attributes;

		protected fsType		nodeType;

		/* we need two because 
		 * a) treenodes need the header name, which is computed once (to speed up listview generation)
		 * b) the details shown in the listview need a string at all times (must be explicitly there when needed, no icon...)
		 */

		// need to read-only... this what the constructor gets from rfstool
		protected string		path = "";
		protected long			size = 0;
		protected string		sizeString = "";		// 45K on disk

		protected ArrayList		files;
		protected bool			isPopulated = false;

		// this is used to create files beneath the treeview in the listview
		// mostly for nodes already created as files. Populate() checks for this 
		// and puts the File* instances also into the listview.
		// using common ancestors for FsNode and file checks would be better...
		// but C# doesn't support multiple inheritance... oh, those nasty compromises
		
		public string Name {
			get {
				return name;
			}
		}

		public string Path {
			get {
				return path;
			}
		}

		public PartitionNode Partition
		{
			get
			{
				return partition;
			}
		}

		public long Size {
			get {
				return size;
			}
		}

		public string SizeString
		{
			get
			{
				return sizeString;
			}
		}

		public string Date
		{
			get
			{
				return date;
			}
		}

		public DateTime DateTime
		{
			get
			{
				return dateTime;
			}
		}

		public string Attributes
		{
			get
			{
				return attributes;
			}
		}

		public fsType NodeType {
			get {
				return nodeType;
			}
		}

		public bool IsPopulated
		{
			get
			{
				return isPopulated;
			}
		}

		public ArrayList Files
		{
			get
			{
				return files;
			}
		}
	
		protected FsNode() {
		}
	
		/// <summary>
		/// An unknown source only shows a message and leaves the name, type and dates at their
		/// defaults.
		/// </summary>
		public FsNode(string line, From source, PartitionNode part, string path) {
			switch (source) {
				case From.RFSTOOL_FILE :
					// get filesize, name, datetime from line
				{
					// -rw-r--r-- 332 root root 332 May 16 14:41 TODO --> 14:41:TODO
					name			= Regex.Replace(line, @".*:\d\d\s\d\d\d\d\s(.*)$", @"$1");
					name			= Name.Trim();		//corrupted file(s) like the one shown above cause trouble
					this.path		= path;
					partition		= part;
					// The fixed offsets assume rfstool's column layout: the date is at columns
					// 28-47, the permissions at 0-9 and the size at 11-22.
					dateTime		= convertDate(line.Substring(28, 20));
					date			= dateTime.ToShortDateString() + " " + dateTime.ToShortTimeString();

					attributes		= line.Substring(0,10);
					nodeType		= GetTypeFromNameAndAttributes(name, attributes);

					if (nodeType != fsType.DIRECTORY) {
						// The size column is 12 characters wide; long.Parse accepts the padding
						// spaces, and it throws on anything that is not a number.
						sizeString	= line.Substring(11,12);
						size		= long.Parse(sizeString);
						sizeString	= buildSizeString(Size);
					}
					else {
						// the folder appears open when selected
						SelectedImageIndex = (int)fsType.DIRECTORY_OPEN;
						// this is a bit ugly... but the new virtual dir and part lists broke the older, cleaner implementation
						Nodes.Add(CreateDummy());
						// Directories carry size -1 and an empty size string.
						size		= -1;
					}
				}
					break;
				default :
					MessageBox.Show("Commandline tool data source " + source + " unknown.", "Error");
					break;
			}

			this.Text			= name;
			this.ImageIndex		= (int)nodeType;
			files				= new ArrayList();
		}
	
		protected static FsNode CreateDummy() {
			FsNode dummy = new FsNode();
			dummy.nodeType = fsType.DUMMY;
			return dummy;
		}
	
		private fsType GetTypeFromNameAndAttributes(string filename, string attributes) {
			string token;

			if (attributes.Substring(0,1) == "d") { return fsType.DIRECTORY; }
			// Uses IndexOf greater than 0, which skips position 0, the type character, so any x
			// permission bit counts as executable.
			if (attributes.IndexOf("x")>0) { return fsType.EXECUTABLE; }
			// decide by extension now
			token = filename.Substring(filename.LastIndexOf(".")+1);
			switch (token) {
				case "so" :
					return fsType.LIBRARY;
				default :
					return fsType.ANYFILE;
			}
		}
	
		internal void Populate() {
			if (nodeType != fsType.DIRECTORY && nodeType != fsType.PARTITION) {
				// nothing to populate, needs no warning, because this exception occurs every time
				// someone tries to delete a directory node. Always the same.
				return;
			}

			// no matter what happens, after calling populate the node is no longer empty
			Nodes.Clear();

			// also, why does it add "/" in front of directory name?
			// The effect is that we won't ever see the root if we open it
			string dirPath;
			// A partition lists its root with an empty path; a directory uses its parent path plus
			// "/" plus its name.
			if (nodeType == fsType.DIRECTORY) {
				dirPath = path + "/" + this.name;
			} else { dirPath=""; }

			Process rfstool			= new Process();
			rfstool.StartInfo.UseShellExecute			= false;
			rfstool.StartInfo.RedirectStandardOutput	= true;
			rfstool.StartInfo.FileName					= YAReGForm.RFSTOOL;
			// Example: PartID "1.9" and path "/etc" give: -p1.9 "/etc".
			string args									= "-p" + this.Partition.PartID + " " + quoteArgument(dirPath);
			rfstool.StartInfo.Arguments					= args;
			rfstool.StartInfo.CreateNoWindow			= true;

			try {
				rfstool.Start();

				StreamReader		outLines	= rfstool.StandardOutput;
				// create temporary list for alphasorting, since rfstool output shows files BEFORE dirs
				ArrayList items = new ArrayList();

				String		line;
				while ((line = outLines.ReadLine()) != null) {
				
					// when fsck'ing a valid file system, rfstool prints "reiserfs lock is locked", even
					// if not using force option...
					// only parse, if it starts with d or -, therefore it is a filesystem entry.
					if (Regex.IsMatch(line, @"^[d-][r-].*")) {
						FsNode temp = new FsNode(line, From.RFSTOOL_FILE, Partition, dirPath);
					
						// Subdirectories go into the tree and everything else into files, which
						// the list view shows.
						if (temp.nodeType == fsType.DIRECTORY) {
							Nodes.Add(temp);
						}
						else {
							files.Add(temp);
						}
					}
				}
				// Waits only after stdout has been read to the end, so a full pipe buffer cannot
				// block the tool.
				rfstool.WaitForExit();
			} catch(Exception e) {
				MessageBox.Show("An exception occurred while calling rfstool to get directory data from directory \"" + dirPath + "\": " + e.Message + "\nPlease inform the YAReG author about this problem. The arguments passed to rfstool are: " + args, "Error");
			} finally {
				rfstool.Close();
			}
			try {
				// eliminate "." and ".."
				Nodes.RemoveAt(0);
				Nodes.RemoveAt(0);
			}
			catch {
				MessageBox.Show("An exception occurred when removing the . and .. nodes from the directory content. \nThis means something has already gone wrong before, probably rfstool has encountered an error. \nNot much help I can offer on that... just try to ignore this message...  \nrfstool.exe was previously called with the following arguments: " + args, "Error");
			}
			// Set even after a failure, so the node is not listed again automatically.
			isPopulated = true;
		}

		// wraps a value in quotes so that it is passed to the tool as a single argument
		internal static string quoteArgument(string value) {
			// Follows the Windows command line rules for backslashes: backslashes before a quote
			// are doubled and the quote is escaped, and trailing backslashes are doubled before
			// the closing quote. Example: a\"b becomes "a\\\"b".
			StringBuilder quoted = new StringBuilder("\"");
			int backslashes = 0;
			foreach (char ch in value) {
				if (ch == '\\') {
					backslashes++;
					continue;
				}
				if (ch == '"') {
					quoted.Append('\\', backslashes * 2 + 1);
				}
				else {
					quoted.Append('\\', backslashes);
				}
				backslashes = 0;
				quoted.Append(ch);
			}
			quoted.Append('\\', backslashes * 2);
			quoted.Append('"');
			return quoted.ToString();
		}
	
		/// <summary>
		/// Expects "Mmm dd hh:mm:ss yyyy", for example "May 16 14:41:00 2004"; a different layout
		/// throws from int.Parse or from the DateTime constructor.
		/// </summary>
		private DateTime convertDate(string dateString) {
			int year	= int.Parse(dateString.Substring(16));
			int month	= monthToInt(dateString.Substring(0, 3));
			int day		= int.Parse(dateString.Substring(4, 2));
			int hour	= int.Parse(dateString.Substring(7, 2));
			int minute	= int.Parse(dateString.Substring(10, 2));
			int second	= int.Parse(dateString.Substring(13, 2));
			return new DateTime(year, month, day, hour, minute, second);
		}
	
		private int monthToInt(string shortMonth) {
			// converts short month name to Integer
			// used to convert date returned by rfstool
			switch (shortMonth) {
				case "Jan" : return 1;
				case "Feb" : return 2;
				case "Mar" : return 3;
				case "Apr" : return 4;
				case "May" : return 5;
				case "Jun" : return 6;
				case "Jul" : return 7;
				case "Aug" : return 8;
				case "Sep" : return 9;
				case "Oct" : return 10;
				case "Nov" : return 11;
				case "Dec" : return 12;
			}
			MessageBox.Show("Error when parsing month \"" + shortMonth + "\"");
			// An unknown month name shows a message and falls back to January, so parsing still
			// continues.
			return 1;
		}
	
		private string buildSizeString(long bytes) {
			// build readable size info from byte count
			// I don't know what ls -h does with sizes between x.5 and x, but
			// x seems wrong and should be x+1

			if(bytes>0) {
				// Rounds to the nearest KB: 1536 bytes becomes 2 KB and 1500 bytes becomes 1 KB;
				// any non-zero size shows at least 1 KB, and 0 or negative values are not rounded.
				bytes += 512;	// round up
				bytes /= 1024;	// convert to KB
				if (bytes == 0) {
					bytes++;	// if file is < 512 bytes, display 1 kb 
				}
			}
			return bytes.ToString() + " KB";
		}


	}
}
