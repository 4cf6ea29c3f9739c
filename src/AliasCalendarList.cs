namespace ExchangeAnalytics
{
    using System.Collections.Generic;
    using System.Linq;
    using System.Windows.Forms;

    /// <summary>
    /// Alias dialog: the aliases whose calendars are downloaded, one a line, to add to and take from.
    /// </summary>
    public class AliasCalendarList : NextCancelDialog
    {
        private TextBox aliasBox = new TextBox { Width = 250, Height = 200, Multiline = true, AcceptsReturn = true, ScrollBars = ScrollBars.Vertical };

        public AliasCalendarList()
        {
            this.AddControls("Calendars to download", new Label { Text = "Aliases, one a line", AutoSize = true }, this.aliasBox);
            this.Height = 340;
        }

        public List<string> Aliases
        {
            get { return this.aliasBox.Lines.Select(line => line.Trim()).Where(line => line.Length > 0).ToList(); }
            set { this.aliasBox.Lines = value.ToArray(); }
        }
    }
}
