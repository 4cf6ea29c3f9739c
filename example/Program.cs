// The start: does Excel's part for the workbook's code, and no more. Usage:
//   mono Example.exe WORKBOOK.xml [COM add-in ProgId ...]
namespace ExchangeAnalytics.Example
{
    using System;
    using System.IO;
    using System.Linq;
    using System.Windows.Forms;
    using Microsoft.Office.Interop.Excel;

    public static class Program
    {
        [STAThread]
        public static void Main(string[] args)
        {
            Workbook workbook = new Workbook(new Microsoft.Office.Interop.Excel.Application(args.Skip(1).ToArray()), args[0]);
            ThisWorkbook thisWorkbook = new ThisWorkbook(workbook);
            thisWorkbook.OnStartup();

            Form window = new Form { Text = Path.GetFileName(args[0]) };
            thisWorkbook.ActionsPane.Dock = DockStyle.Fill;
            window.Controls.Add(thisWorkbook.ActionsPane);
            window.FormClosed += (sender, e) => workbook.Save();
            System.Windows.Forms.Application.Run(window);
        }
    }
}
