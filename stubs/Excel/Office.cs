// Stand-in for Office's COM add-in list (Microsoft.Office.Core) and for what the VSTO runtime gives a
// workbook's code (Microsoft.Office.Tools.Excel): host programs that can't run here.
namespace Microsoft.Office.Core
{
    using System.Collections.Generic;
    using System.Linq;

    /// <summary>
    /// The COM add-ins that the host has loaded, 1-based.
    /// </summary>
    public class COMAddIns
    {
        private readonly List<COMAddIn> addIns;

        public COMAddIns(IEnumerable<string> progIds)
        {
            this.addIns = progIds.Select(progId => new COMAddIn { ProgId = progId }).ToList();
        }

        public int Count { get { return this.addIns.Count; } }

        public COMAddIn Item(ref object Index)
        {
            return this.addIns[(int)Index - 1];
        }
    }

    public class COMAddIn
    {
        public string ProgId { get; set; }
    }
}

namespace Microsoft.Office.Tools.Excel
{
    using System;
    using System.Windows.Forms;

    /// <summary>
    /// The workbook's code as VSTO hosts it: the Excel application, an actions pane that the host
    /// shows, and a Startup event that the host raises once the workbook is open.
    /// </summary>
    public class WorkbookBase
    {
        public WorkbookBase(Microsoft.Office.Interop.Excel.Workbook workbook)
        {
            this.Application = workbook.Application;
            this.ActionsPane = new UserControl();
        }

        public Microsoft.Office.Interop.Excel.Application Application { get; private set; }
        public UserControl ActionsPane { get; private set; }
        public event EventHandler Startup;

        public void OnStartup()
        {
            if (this.Startup != null)
            {
                this.Startup(this, EventArgs.Empty);
            }
        }
    }
}
