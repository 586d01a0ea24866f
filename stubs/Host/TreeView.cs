// Stand-in for the multi-select tree view CodersLab.Windows.Controls.TreeView that comes with cobra.
// A click selects one node, Ctrl+click adds or removes a node (MultiSelect); selected nodes are drawn in
// SelectionBackColor; SelectionsChanged follows every change of the selection, also changes made in code.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace CodersLab.Windows.Controls
{
    public enum TreeViewSelectionMode
    {
        SingleSelect,
        MultiSelect,
    }

    public class TreeView : System.Windows.Forms.TreeView
    {
        // The colours a node had before it was selected.
        private readonly Dictionary<TreeNode, Color[]> savedColors = new Dictionary<TreeNode, Color[]>();
        private Color selectionBackColor = SystemColors.Highlight;

        public TreeView()
        {
            SelectedNodes = new NodesCollection(this);
        }

        public event EventHandler SelectionsChanged;

        public NodesCollection SelectedNodes { get; }

        public TreeViewSelectionMode SelectionMode { get; set; } = TreeViewSelectionMode.SingleSelect;

        public Color SelectionBackColor
        {
            get { return selectionBackColor; }
            set
            {
                selectionBackColor = value;
                foreach (TreeNode node in SelectedNodes)
                    node.BackColor = value;
            }
        }

        protected virtual void OnSelectionsChanged(EventArgs e)
        {
            SelectionsChanged?.Invoke(this, e);
        }

        // The selection is this control's own; the single native selection would draw over it.
        protected override void OnBeforeSelect(TreeViewCancelEventArgs e)
        {
            e.Cancel = true;
            base.OnBeforeSelect(e);
        }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Left)
            {
                var hit = HitTest(e.Location);
                if (hit.Node != null && hit.Location != TreeViewHitTestLocations.PlusMinus)
                {
                    if (SelectionMode == TreeViewSelectionMode.MultiSelect && (ModifierKeys & Keys.Control) == Keys.Control)
                    {
                        if (SelectedNodes.Contains(hit.Node))
                            SelectedNodes.Remove(hit.Node);
                        else
                            SelectedNodes.Add(hit.Node);
                    }
                    else if (SelectedNodes.Count != 1 || !SelectedNodes.Contains(hit.Node))
                    {
                        SelectedNodes.Select(hit.Node);
                    }
                }
            }
            base.OnMouseDown(e);
        }

        private void Mark(TreeNode node, bool selected)
        {
            if (selected)
            {
                if (!savedColors.ContainsKey(node))
                    savedColors[node] = new[] { node.BackColor, node.ForeColor };
                node.BackColor = SelectionBackColor;
                node.ForeColor = SystemColors.HighlightText;
            }
            else if (savedColors.TryGetValue(node, out var colors))
            {
                savedColors.Remove(node);
                node.BackColor = colors[0];
                node.ForeColor = colors[1];
            }
        }

        /// <summary>The selected nodes, in the order they were selected.</summary>
        public class NodesCollection : IEnumerable<TreeNode>
        {
            private readonly TreeView owner;
            private readonly List<TreeNode> nodes = new List<TreeNode>();

            internal NodesCollection(TreeView owner)
            {
                this.owner = owner;
            }

            public int Count => nodes.Count;

            public void Add(TreeNode node)
            {
                if (node == null || nodes.Contains(node))
                    return;
                if (owner.SelectionMode == TreeViewSelectionMode.SingleSelect)
                {
                    Select(node);
                    return;
                }
                nodes.Add(node);
                owner.Mark(node, true);
                owner.OnSelectionsChanged(EventArgs.Empty);
            }

            public void Clear()
            {
                if (nodes.Count == 0)
                    return;
                nodes.ForEach(n => owner.Mark(n, false));
                nodes.Clear();
                owner.OnSelectionsChanged(EventArgs.Empty);
            }

            internal bool Contains(TreeNode node) => nodes.Contains(node);

            internal void Remove(TreeNode node)
            {
                if (!nodes.Remove(node))
                    return;
                owner.Mark(node, false);
                owner.OnSelectionsChanged(EventArgs.Empty);
            }

            // Makes node the only selected node, with one change event.
            internal void Select(TreeNode node)
            {
                nodes.ForEach(n => owner.Mark(n, false));
                nodes.Clear();
                nodes.Add(node);
                owner.Mark(node, true);
                owner.OnSelectionsChanged(EventArgs.Empty);
            }

            public IEnumerator<TreeNode> GetEnumerator() => nodes.GetEnumerator();

            IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
        }
    }
}
