namespace ExchangeAnalytics
{
    using System.Windows.Forms;

    /// <summary>
    /// Shown, not modal, while the calendars are being downloaded.
    /// </summary>
    public class StatusBox : Form
    {
        public StatusBox()
        {
            this.Controls.Add(new Label { Text = "Downloading calendars, please wait...", Dock = DockStyle.Fill });
            this.Text = "Calendar Refresh";
            this.Height = 100;
        }
    }
}
