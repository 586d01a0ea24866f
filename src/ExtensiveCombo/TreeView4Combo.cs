/*
 * A tree to be shown in the drop-down of an EXTCombo. Clicking a node without children (a marker
 * under its group) selects it and calls CloseComboDelegate, which the combo set to close its
 * drop-down. DisplayText is the text of the selected node when it has no children.
 */
namespace ExtensiveCombo
{
    using System.Windows.Forms;

    public class TreeView4Combo : TreeView, IEXTCombo
    {
        public CloseComboHandler CloseComboDelegate { get; set; }

        public string DisplayText
        {
            get { return this.SelectedNode != null && this.SelectedNode.Nodes.Count == 0 ? this.SelectedNode.Text : null; }
        }

        public TreeView4Combo()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// Makes the tree visible for the drop-down (the settings panel keeps it hidden on the tab).
        /// </summary>
        public void SetUserInterface()
        {
            this.Visible = true;
        }

        private void TreeView4Combo_NodeMouseClick(object sender, TreeNodeMouseClickEventArgs e)
        {
            if (e.Button == MouseButtons.Left && e.Node.Nodes.Count == 0)
            {
                this.SelectedNode = e.Node;
                if (this.CloseComboDelegate != null)
                {
                    this.CloseComboDelegate();
                }
            }
        }

        private void InitializeComponent()
        {
            this.SuspendLayout();
            // 
            // TreeView4Combo
            // 
            this.HideSelection = false;
            this.NodeMouseClick += new TreeNodeMouseClickEventHandler(this.TreeView4Combo_NodeMouseClick);
            this.ResumeLayout(false);
        }
    }
}
