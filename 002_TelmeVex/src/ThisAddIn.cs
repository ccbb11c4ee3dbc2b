/*
 * Connects the Excel host to the shared add-in services and runs macro-virus scans. The
 * constructor builds the context and OfficeAddin from the host's version. Startup turns scanning
 * on only if StartProtection succeeds, and each scan reports any hit and the grey-macro details
 * through OfficeAddin. Shutdown cancels the shared token before it disposes OfficeAddin.
 */
using System;
using AlbeDor;
using GRpcBase;
using TelmeVex.Immunitys;
using Excel = Microsoft.Office.Interop.Excel;

namespace TelmeVex
{
    public static class Globals
    {
        /// <summary>
        /// The constructor sets this, so it points at the most recently built add-in.
        /// </summary>
        public static ThisAddIn ThisAddIn { get; internal set; }
    }

    /// <summary>
    /// Excel 插件入口：宿主创建它并交给它 Application，启动时连接引擎、检查注册与插件状态，
    /// 并在启动时和每次打开工作簿时查杀宏病毒。
    /// </summary>
    public class ThisAddIn
    {
        public const string AddinName = "LorvadexImmunityExcelAddin";

        public Excel.Application Application { get; }
        public AppBaseCtx BaseCtx { get; }
        public OfficeAddin Addin { get; }
        private ImmunitysScanClean Scanner;

        public ThisAddIn(Excel.Application application)
        {
            Application = application;
            Globals.ThisAddIn = this;
            string addinVer = GetType().Assembly.GetName().Version.ToString();
            BaseCtx = new AppBaseCtx(RpcBase.OAVWS_CLIENT_ID.CLIENT_ID_OAVEXCELADDINPLUGINS, AddinName, addinVer, "Excel", Application.Version);
            Addin = new OfficeAddin(BaseCtx);
        }

        public void ThisAddIn_Startup(object sender, EventArgs e)
        {
            // When protection does not start, Scanner stays null and no open handler is attached,
            // so no scan runs in this session.
            if (!Addin.StartProtection("ExcelCleanEngType", RpcBase.FeedBackDataType.FeedBackDataType_ExcelAddinProtectActiveReport))
                return;

            Scanner = new ImmunitysScanClean(BaseCtx);
            // The first pass covers workbooks already open at startup. After that, each
            // WorkbookOpen reruns the same scan, because ScanCleanVirus takes no workbook
            // argument.
            ScanWorkbooks();
            Application.WorkbookOpen += wb => ScanWorkbooks();
        }

        public void ThisAddIn_Shutdown(object sender, EventArgs e)
        {
            BaseCtx.AppCancelTokenSource.Cancel();
            Addin.Dispose();
        }

        private void ScanWorkbooks()
        {
            ScanCleanResult result = Scanner.ScanCleanVirus();
            // Only a real hit is reported. The grey-macro report below is sent on its own whenever
            // a workbook name is present.
            if (result.VirusID != VirusIDS.Notavirus)
            {
                Addin.OnScanVirusCompleted(true, result.VirusName, result.Cleaned);
                Addin.ReportFeedBack(RpcBase.FeedBackDataType.FeedBackDataType_ExcelAddinProtectScanData, result);
            }
            var greyInfo = Scanner.GetWorkbooksGreyMacrosInfo();
            if (!string.IsNullOrEmpty(greyInfo.WBName))
                Addin.ReportFeedBack(RpcBase.FeedBackDataType.FeedBackDataType_ExcelAddinProtectGrayQueryData, greyInfo);
        }
    }
}
