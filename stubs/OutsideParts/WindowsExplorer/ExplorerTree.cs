// Stand-in for the WindowsExplorer folder tree control: a TreeView of folders, loaded as they expand.
using System;
using System.IO;
using System.Windows.Forms;

namespace WindowsExplorer
{
    public class ExplorerTree : UserControl
    {
        private readonly TreeView _tree = new TreeView();

        /// <summary>
        /// Raised when a folder is selected.
        /// </summary>
        public event EventHandler PathChanged;

        public ExplorerTree()
        {
            _tree.Dock = DockStyle.Fill;
            _tree.HideSelection = false;
            _tree.BeforeExpand += delegate(object sender, TreeViewCancelEventArgs e) { LoadChildren(e.Node); };
            _tree.AfterSelect += delegate
            {
                if (PathChanged != null)
                    PathChanged(this, EventArgs.Empty);
            };
            Controls.Add(_tree);
            string root = Path.GetPathRoot(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile));
            AddNode(_tree.Nodes, root, root);
        }

        /// <summary>
        /// The selected folder. Setting a missing or empty path selects nothing.
        /// </summary>
        public string SelectedPath
        {
            get { return _tree.SelectedNode == null ? "" : (string)_tree.SelectedNode.Tag; }
            set
            {
                if (string.IsNullOrEmpty(value) || !Directory.Exists(value))
                    return;
                string full = Path.GetFullPath(value).TrimEnd(Path.DirectorySeparatorChar);
                string root = Path.GetPathRoot(full);
                TreeNode node = Find(_tree.Nodes, root) ?? AddNode(_tree.Nodes, root, root);
                foreach (string part in full.Substring(root.Length).Split(new[] { Path.DirectorySeparatorChar }, StringSplitOptions.RemoveEmptyEntries))
                {
                    LoadChildren(node);
                    node.Expand();
                    node = Find(node.Nodes, Path.Combine((string)node.Tag, part));
                    if (node == null)
                        return;
                }
                _tree.SelectedNode = node;
            }
        }

        private static TreeNode Find(TreeNodeCollection nodes, string path)
        {
            foreach (TreeNode node in nodes)
                if ((string)node.Tag == path)
                    return node;
            return null;
        }

        private static TreeNode AddNode(TreeNodeCollection nodes, string text, string path)
        {
            TreeNode node = nodes.Add(text);
            node.Tag = path;
            node.Nodes.Add("");
            return node;
        }

        /// <summary>
        /// Replaces the placeholder under a node by its subfolders, once.
        /// </summary>
        private static void LoadChildren(TreeNode node)
        {
            if (node.Nodes.Count != 1 || node.Nodes[0].Tag != null)
                return;
            node.Nodes.Clear();
            try
            {
                string[] folders = Directory.GetDirectories((string)node.Tag);
                Array.Sort(folders, StringComparer.OrdinalIgnoreCase);
                foreach (string folder in folders)
                    AddNode(node.Nodes, Path.GetFileName(folder), folder);
            }
            catch (UnauthorizedAccessException)
            {
            }
            catch (IOException)
            {
            }
        }
    }
}
