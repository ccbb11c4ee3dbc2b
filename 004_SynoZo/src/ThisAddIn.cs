/*
 * Connects the Word host to the shared add-in services and runs macro-virus scans over the open
 * documents. The constructor builds the context and OfficeAddin. Startup turns scanning on only if
 * StartProtection succeeds, and each scan reports any hit, then the grey-macro details of the last
 * listed document. Shutdown cancels the shared token before it disposes OfficeAddin.
 */
using System;
using AlbeDor;
using GRpcBase;
using SynoZo.CoreAPI;
using SynoZo.Immunitys;
using Word = Microsoft.Office.Interop.Word;

namespace SynoZo
{
    public static class Globals
    {
        public static ThisAddIn ThisAddIn { get; internal set; }
    }

    /// <summary>
    /// Word 插件入口：宿主创建它并交给它 Application，启动时连接引擎、检查注册与插件状态，
    /// 并在启动时和每次打开文档时查杀宏病毒。
    /// </summary>
    public class ThisAddIn
    {
        public const string AddinName = "LorvadexImmunityWordAddin";

        public Word.Application Application { get; }
        public AppBaseCtx BaseCtx { get; }
        public OfficeAddin Addin { get; }
        private ImmunitysScanClean Scanner;

        public ThisAddIn(Word.Application application)
        {
            Application = application;
            Globals.ThisAddIn = this;
            string addinVer = GetType().Assembly.GetName().Version.ToString();
            BaseCtx = new AppBaseCtx(RpcBase.OAVWS_CLIENT_ID.CLIENT_ID_OAVWORDADDINPLUGINS, AddinName, addinVer, "Word", Application.Version);
            Addin = new OfficeAddin(BaseCtx);
        }

        public void ThisAddIn_Startup(object sender, EventArgs e)
        {
            // When this fails, Scanner stays null and DocumentOpen is never hooked, so nothing is
            // scanned.
            if (!Addin.StartProtection("WordCleanEngType", RpcBase.FeedBackDataType.FeedBackDataType_WordAddinProtectActiveReport))
                return;

            // The scanner gets its own CoreAPIs over this Application. It uses it to read the
            // documents and remove the matched modules and the Normal template's modules.
            Scanner = new ImmunitysScanClean(new CoreAPIs(Application, BaseCtx), BaseCtx);
            ScanDocuments();
            // The handler ignores the opened document and rescans all open documents.
            Application.DocumentOpen += doc => ScanDocuments();
        }

        public void ThisAddIn_Shutdown(object sender, EventArgs e)
        {
            BaseCtx.AppCancelTokenSource.Cancel();
            Addin.Dispose();
        }

        private void ScanDocuments()
        {
            if (Scanner.ScanCleanVirus(out VirusWordDBDefine virus, out bool cleaned))
            {
                Addin.OnScanVirusCompleted(true, virus.VirusName, cleaned);
                // cleaned is true when removal in the documents or in the Normal template changed
                // anything.
                Addin.ReportFeedBack(RpcBase.FeedBackDataType.FeedBackDataType_WordAddinProtectScanData, new { virus.VirusID, virus.VirusName, Cleaned = cleaned });
            }
            var greyInfo = Scanner.GetDocumentsGreyMacrosInfo();
            // An empty name means the last scan listed no macro document with a VB project.
            if (!string.IsNullOrEmpty(greyInfo.DocName))
                Addin.ReportFeedBack(RpcBase.FeedBackDataType.FeedBackDataType_WordAddinProtectGrayQueryData, greyInfo);
        }
    }
}
