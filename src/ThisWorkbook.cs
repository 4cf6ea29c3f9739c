namespace ExchangeAnalytics
{
    using System;
    using System.Windows.Forms;
    using Microsoft.Office.Interop.Excel;

    /// <summary>
    /// The workbook's code, which Excel starts when the workbook opens. On Startup it puts the Refresh
    /// Calendar button in the actions pane.
    /// </summary>
    public class ThisWorkbook : Microsoft.Office.Tools.Excel.WorkbookBase
    {
        public ThisWorkbook(Workbook workbook)
            : base(workbook)
        {
            Globals.ThisWorkbook = this;
            Globals.Input = workbook.Worksheets["Input"];
            Globals.Categories = workbook.Worksheets["Categories"];
            this.Startup += new EventHandler(ThisWorkbook_Startup);
        }

        private void ThisWorkbook_Startup(object sender, EventArgs e)
        {
            Button refreshButton = new Button();
            refreshButton.Text = "Refresh Calendar";
            refreshButton.AutoSize = true;
            refreshButton.Click += (s, args) => new Main().Run();
            this.ActionsPane.Controls.Add(refreshButton);
        }
    }
}
