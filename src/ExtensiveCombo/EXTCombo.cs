/*
 * A combo box whose drop-down shows the IEXTCombo control given to AddControl instead of its item
 * list. A left click on the box opens that control in a ToolStripDropDown below the box; the control
 * closes it through its CloseComboDelegate. When the drop-down closes, cmbDropDown_Closed makes the
 * control's DisplayText the one item of the box and selects it (the box is a DropDownList).
 */
namespace ExtensiveCombo
{
    using System.Drawing;
    using System.Windows.Forms;

    public class EXTCombo : ComboBox
    {
        private const int WM_LBUTTONDOWN = 0x0201;

        private const int WM_LBUTTONDBLCLK = 0x0203;

        private IEXTCombo control;

        private ToolStripControlHost controlHost;

        private ToolStripDropDown cmbDropDown;

        public EXTCombo()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// Shows the given control in the drop-down from now on.
        /// </summary>
        public void AddControl(IEXTCombo control)
        {
            this.control = control;
            this.control.CloseComboDelegate = new CloseComboHandler(this.CloseDropDown);
            this.control.SetUserInterface();
            // The host does not move the control to its own place under Mono.
            ((Control)control).Location = Point.Empty;
            this.controlHost = new ToolStripControlHost((Control)control);
            this.controlHost.AutoSize = false;
            this.controlHost.Margin = Padding.Empty;
            this.controlHost.Padding = Padding.Empty;
            this.cmbDropDown.Items.Clear();
            this.cmbDropDown.Items.Add(this.controlHost);
        }

        public void cmbDropDown_Closed(object sender, ToolStripDropDownClosedEventArgs e)
        {
            string text = this.control != null ? this.control.DisplayText : null;
            if (!string.IsNullOrEmpty(text))
            {
                this.Items.Clear();
                this.Items.Add(text);
                this.SelectedIndex = 0;
            }
        }

        protected override void WndProc(ref Message m)
        {
            if ((m.Msg == WM_LBUTTONDOWN || m.Msg == WM_LBUTTONDBLCLK) && this.controlHost != null)
            {
                this.Focus();
                this.ShowDropDown();
                return;
            }
            base.WndProc(ref m);
        }

        private void ShowDropDown()
        {
            this.controlHost.Size = new Size(this.Width, ((Control)this.control).Height);
            this.cmbDropDown.Show(this, new Point(0, this.Height));
            ((Control)this.control).Focus();
        }

        private void CloseDropDown()
        {
            this.cmbDropDown.Close(ToolStripDropDownCloseReason.ItemClicked);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (this.cmbDropDown != null))
            {
                this.cmbDropDown.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.cmbDropDown = new ToolStripDropDown();
            this.SuspendLayout();
            // 
            // cmbDropDown
            // 
            this.cmbDropDown.Padding = Padding.Empty;
            this.cmbDropDown.Closed += new ToolStripDropDownClosedEventHandler(this.cmbDropDown_Closed);
            // 
            // EXTCombo
            // 
            this.DropDownStyle = ComboBoxStyle.DropDownList;
            this.ResumeLayout(false);
        }
    }
}
