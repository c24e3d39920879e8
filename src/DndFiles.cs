/*
 * Hands a fixed list of file paths to drag-and-drop code as an IDataObject that offers only the
 * file-drop format. Every GetData overload returns the stored array when the format name matches
 * "FileDrop" and null otherwise, and GetDataPresent answers by the same check.
 */
using System;
using System.Windows.Forms;

namespace YAReG
{
	public class DndFiles : IDataObject {
		string[] fileNames;

		/// <summary>
		/// Copies the caller's array so later changes to it do not alter the dragged list; a null
		/// array throws.
		/// </summary>
		public DndFiles(string[] file) {
			fileNames = new string[file.Length];
			file.CopyTo(fileNames, 0);
		}
	
		public bool GetDataPresent(Type format) {
			if (format.ToString() == "FileDrop") {
				return true;
			}
			else {
				return false;
			}
		}

		bool IDataObject.GetDataPresent(string format) {
			if (format == "FileDrop") {
				return true;
			}
			else {
				return false;
			}
		}

		bool IDataObject.GetDataPresent(string format, bool autoConvert) {
			if (format == "FileDrop") {
				return true;
			}
			else {
				return false;
			}
		}
  
		public object GetData(Type format) {
			if(format.ToString()!="FileDrop") {
				return null;
			}
			else {
				return fileNames;
			}
		}

		object IDataObject.GetData(string format) {
			if(format!="FileDrop") {
				return null;
			}
			else {
				return fileNames;
			}
		}

		object IDataObject.GetData(string format, bool autoConvert) {
			if(format!="FileDrop") {
				return null;
			}
			else {
				return fileNames;
			}
		}

		public string[] GetFormats() {
			return new string[]{DataFormats.FileDrop};
		}

		/// <summary>
		/// autoConvert is ignored; the single format is always reported.
		/// </summary>
		string[] IDataObject.GetFormats(bool autoConvert) {
			return new string[]{DataFormats.FileDrop};
		}

		public void SetData(object data) {
		}

		void IDataObject.SetData(Type format, object data) {
		}

		void IDataObject.SetData(string format, object data) {
		}

		void IDataObject.SetData(string format, bool autoConvert, object data) {
		}
	}
}
