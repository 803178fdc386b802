// Stand-in for the VB6 compatibility FileListBox: a list box of the file names of one folder.
using System;
using System.IO;
using System.Windows.Forms;

namespace Microsoft.VisualBasic.Compatibility.VB6
{
    public class FileListBox : ListBox
    {
        private string _path = "";

        public FileListBox()
        {
            SelectionMode = SelectionMode.MultiExtended;
        }

        /// <summary>
        /// Setting the folder lists its files' bare names.
        /// </summary>
        public string Path
        {
            get { return _path; }
            set
            {
                string[] files = Directory.GetFiles(value);
                Array.Sort(files, StringComparer.OrdinalIgnoreCase);
                _path = value;
                BeginUpdate();
                Items.Clear();
                foreach (string file in files)
                    Items.Add(System.IO.Path.GetFileName(file));
                EndUpdate();
            }
        }
    }
}
