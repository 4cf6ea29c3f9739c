namespace ExchangeAnalytics
{
    using System.Windows.Forms;

    /// <summary>
    /// A modal dialog of the refresh: its controls, then Next, its AcceptButton, and Cancel, its
    /// CancelButton. IsNextSelected is true only when it was closed by Next.
    /// </summary>
    public class NextCancelDialog : Form
    {
        public bool IsNextSelected
        {
            get { return this.DialogResult == DialogResult.OK; }
        }

        protected void AddControls(string caption, params Control[] controls)
        {
            Button next = new Button { Text = "Next", DialogResult = DialogResult.OK };
            Button cancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel };
            FlowLayoutPanel panel = new FlowLayoutPanel { Dock = DockStyle.Fill, FlowDirection = FlowDirection.TopDown };
            panel.Controls.AddRange(controls);
            panel.Controls.AddRange(new Control[] { next, cancel });
            this.Controls.Add(panel);
            this.Text = caption;
            this.AcceptButton = next;
            this.CancelButton = cancel;
        }
    }
}
