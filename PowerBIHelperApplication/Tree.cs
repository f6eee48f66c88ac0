/*
 * Copies the top-level nodes of one WinForms TreeView into another, discarding whatever the target
 * held before.
 */
using Microsoft.AnalysisServices.Tabular;
using System.Windows.Forms;

namespace Power_BI_Helper_Application
{
    class Tree
    {
        public static void CloneTree(TreeView treeViewSource, TreeView treeViewTarget)
        {
            treeViewTarget.Nodes.Clear();

            foreach (TreeNode node in treeViewSource.Nodes)
            {
                // Each node is cloned with its children, since a TreeNode cannot belong to two
                // trees at once.
                treeViewTarget.Nodes.Add((TreeNode)node.Clone());
            }
        }
    }
}
