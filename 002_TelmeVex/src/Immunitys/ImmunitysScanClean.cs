/*
 * Detects and removes a fixed set of known Excel macro infections from the workbooks open in the
 * running Excel instance, and reports what was found as a ScanCleanResult. ScanCleanVirus first
 * takes a snapshot of every open workbook from CoreAPIs into mAllWorkBooksBaseInfoMap. When the
 * VBA warning level is 1 it runs the named detectors in a fixed order and returns the first hit,
 * then falls back to an XLStart-name and autorun-label sweep. Otherwise it matches XLStart names
 * and sends every other workbook file to an RPC scanner that can clean the file. Every detector
 * reads and updates the shared snapshot map, so ScanCleanVirus has to fill it before they run.
 */
using Microsoft.Office.Interop.Excel;
using AlbeDor;
using TelmeVex.CoreAPI;
using RpcProto;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using GRpcBase;

namespace TelmeVex.Immunitys
{
    public class ImmunitysScanClean
    {
        /// <summary>
        /// A WbgState equal to this value in an RPC scan response marks the file as malicious; any
        /// other state is ignored.
        /// </summary>
        private const int FILE_WBG_STATUS_BLACK = 2;

        private const string VirusXlStartFileNameResults = "results.xls";
        private const string VirusXlStartFileNameTodole = "k4.xls";
        private const string VirusXlStartFileNameCopyMod = "rpt_pdm2cvs.xls";
        private const string VirusXlStartFileNameKangatang = "mypersonnel.xls";
        private const string VirusXlStartFileNamePatchTaobao = "accelerate.xls";
        private const string VirusXlStartFileNameGeneral = "Generals_Trash";
        private const string VirusXlStartFileNameEmpty = "Empty_FileName";

        private const string VirusNameResults = "MSExcel.Laroux.gen";
        private const string VirusNameToDole = "MSExcel.Todole.gen";
        private const string VirusNameCopyMod = "MSExcel.CopyMod.gen";
        private const string VirusNameKangatang = "MSExcel.KangaTang.gen";
        private const string VirusNamePatchTaobao = "MSExcel.PatchTaobao.gen";
        private const string VirusNameCopyModTrash = "MSExcel.CopyMod_Trash.gen";
        private const string VirusNameGeneralTrash = "MSExcel.Generals_Trash.gen";

        /// <summary>
        /// Maps a lowercased XLStart file name to the virus it identifies, so that a workbook name
        /// found in XLStart can be turned into a VirusID and VirusName. The Generals_Trash entry is
        /// never matched by name; it is read directly for the autorun-label case in ScanCleanVirus.
        /// </summary>
        Dictionary<string, VirusXlStartDBDefine> VirusXlStartDBDefinesMap = null;

        private CoreAPIs mCoreAPIs;
        private Serilog.ILogger AppLogger;
        private Application mExcelApp;
        private AppBaseCtx BaseCtx;

        /// <summary>
        /// Snapshot of the open workbooks, keyed by workbook name, that ScanCleanVirus fills. The
        /// detector methods search it, and the cleaning calls take entries out of it, so later
        /// checks in the same scan no longer see removed XLStart files.
        /// </summary>
        private Dictionary<string, CoreAPIs.WorkbookBaseInfo> mAllWorkBooksBaseInfoMap;

        /// <summary>
        /// Binds to the Excel application that hosts the add-in and builds the detection table, so
        /// an instance can scan as soon as it is constructed.
        /// </summary>
        public ImmunitysScanClean(AppBaseCtx baseCtx)
        {
            this.BaseCtx = baseCtx;
            this.AppLogger = baseCtx.AppLogger;
            this.mExcelApp = Globals.ThisAddIn.Application;
            this.mCoreAPIs = new CoreAPIs(this.mExcelApp, this.BaseCtx);
            this.InitVars();
        }

        /// <summary>
        /// Calls the sheet-activate cleanup once and drops its result; the detectors call this
        /// wrapper after they find a virus that hooks sheet activation.
        /// </summary>
        public void Loop_CleanOnSheetActivateFunction()
        {
            CleanOnSheetActivateFunction();
        }

        /// <summary>
        /// Clears the application-level OnSheetActivate macro hook, so Excel no longer runs a named
        /// macro each time a sheet is activated. Returns true only when the property reads back as
        /// an empty string afterwards. An exception while setting it is logged and then the
        /// read-back decides the result.
        /// </summary>
        public bool CleanOnSheetActivateFunction()
        {
            bool ret = false;
            try
            {
                this.mExcelApp.OnSheetActivate = "";
                this.mExcelApp.Application.OnSheetActivate = "";
            }
            catch (Exception e)
            {
                this.AppLogger.Error("exception at: clean activate\n" + e.ToString());
            }
            if(this.mExcelApp.OnSheetActivate == "")
            {
                ret = true;
            }
            return ret;
        }

        /// <summary>
        /// Turns the status bar on before writing, so the message is visible even when the user hid
        /// the bar. Any failure only goes to the console, so a status-bar problem never interrupts
        /// cleaning.
        /// </summary>
        public void SetStatusBarText(String message)
        {
            try
            {
                this.mExcelApp.DisplayStatusBar = true;
                this.mExcelApp.StatusBar = message;
            }
            catch (Exception e)
            {
                Console.WriteLine(e.StackTrace);
            }
        }

        /// <summary>
        /// Each lookup key equals the entry's VirusTemplateFileName, except the two catch-all
        /// entries, whose template names are empty.
        /// </summary>
        private void InitVars()
        {
            VirusXlStartDBDefinesMap = new Dictionary<string, VirusXlStartDBDefine>
            {
                {VirusXlStartFileNameResults, new VirusXlStartDBDefine{VirusTemplateFileName= VirusXlStartFileNameResults, VirusName = VirusNameResults, VirusID = VirusIDS.MsexcelLarouxGen } }, // MsexcelLarouxGen
                {VirusXlStartFileNameTodole, new VirusXlStartDBDefine{VirusTemplateFileName= VirusXlStartFileNameTodole, VirusName =  VirusNameToDole, VirusID = VirusIDS.MsexcelTodoleGen } }, // MsexcelTodoleGen
                {VirusXlStartFileNameCopyMod, new VirusXlStartDBDefine{VirusTemplateFileName= VirusXlStartFileNameCopyMod, VirusName = VirusNameCopyMod, VirusID = VirusIDS.MsexcelCopyModGen } }, // MsexcelCopyModGen
                {VirusXlStartFileNameKangatang, new VirusXlStartDBDefine{VirusTemplateFileName= VirusXlStartFileNameKangatang, VirusName =  VirusNameKangatang, VirusID = VirusIDS.MsexcelKangatangGen } }, // MsexcelKangatangGen
                {VirusXlStartFileNamePatchTaobao, new VirusXlStartDBDefine{VirusTemplateFileName= VirusXlStartFileNamePatchTaobao, VirusName = VirusNamePatchTaobao, VirusID = VirusIDS.MsexcelPatchtaobaoGen} },
                {VirusXlStartFileNameEmpty, new VirusXlStartDBDefine{VirusTemplateFileName=  "", VirusName = VirusNameCopyModTrash, VirusID = VirusIDS.MsexcelCopymodTrashGen} },
                {VirusXlStartFileNameGeneral, new VirusXlStartDBDefine{VirusTemplateFileName = "", VirusName = VirusNameGeneralTrash, VirusID = VirusIDS.MsexcelGeneralTrashGen} },
            };
        }

        /// <summary>
        /// Takes a fresh snapshot of the open workbooks and returns the first infection found, or a
        /// Notavirus result when nothing matches or no workbooks are open. Each branch returns
        /// right after its first hit, so at most one infection is reported and cleaned per call.
        /// </summary>
        public ScanCleanResult ScanCleanVirus()
        {

            ScanCleanResult ret = new ScanCleanResult { VirusID = VirusIDS.Notavirus } ;
            mAllWorkBooksBaseInfoMap = mCoreAPIs.GetWorkBooksBaseInfo();
            if(mAllWorkBooksBaseInfoMap == null || mAllWorkBooksBaseInfoMap.Count < 1 )
            {
                return ret;
            }
            if (this.BaseCtx.VbaWarningLevel == 1/* enable vba && set warning is enable all*/)
            {
                AppLogger.Information("Guard mode: VBA");
                AppLogger.Debug("start scan results");
                ScanCleanResult ret_temp = ProcessVirusResults();
                if (ret_temp.VirusID != VirusIDS.Notavirus)
                {
                    return ret_temp;
                }
                AppLogger.Debug("start scan todole");
                ret_temp = ProcessVirusToDoleCopyMod();
                if (ret_temp.VirusID != VirusIDS.Notavirus)
                {
                    return ret_temp;
                }
                AppLogger.Debug("start scan kangatang");
                ret_temp = ProcessVirusKangatang();
                if (ret_temp.VirusID != VirusIDS.Notavirus)
                {
                    return ret_temp;
                }
                AppLogger.Debug("start scan patchtaobao");
                ret_temp = ProcessVirusPatchTaobao();
                if (ret_temp.VirusID != VirusIDS.Notavirus)
                {
                    return ret_temp;
                }
                AppLogger.Debug("start scan copymodtrash");
                ret_temp = ProcessVirusTrashCopyMod();
                if (ret_temp.VirusID != VirusIDS.Notavirus)
                {
                    return ret_temp;
                }
                //trash need scan all file;
                foreach (KeyValuePair<string, CoreAPIs.WorkbookBaseInfo> pair in mAllWorkBooksBaseInfoMap)
                {
                    string wbName = pair.Key.ToLower();
                    if (wbName == null || wbName == "")
                    {
                        continue;
                    }
                    CoreAPIs.WorkbookBaseInfo baseInfo = pair.Value;
                    if (baseInfo.IsXlStartWorkBook)
                    {
                        if (VirusXlStartDBDefinesMap.ContainsKey(wbName))
                        {
                            AppLogger.Information(string.Format("find xlstart virus: {0}, fullPath:{1}", wbName, baseInfo.WBFilePath));
                            VirusXlStartDBDefine dbInfo = VirusXlStartDBDefinesMap[wbName];
                            // Cleaned reflects only whether the startup file was deleted; the
                            // workbook stays open in this session.
                            bool ret1 = mCoreAPIs.RemoveXlStartFile(mExcelApp.StartupPath, wbName);
                            return new ScanCleanResult { 
                                VirusID = dbInfo.VirusID, 
                                VirusName = dbInfo.VirusName, 
                                Cleaned = ret1,
                                Description = "防御状态: 已防御" };
                        }
                    }
                    else if (baseInfo.HasAutoRunLabelNames)
                    {
                        AppLogger.Information(string.Format("find virus trash: {0}, fullPath:{1}", wbName, baseInfo.WBFilePath));
                        // The generic trash entry is looked up by its fixed key, not by the
                        // workbook name.
                        VirusXlStartDBDefine dbInfo = VirusXlStartDBDefinesMap[VirusXlStartFileNameGeneral];
                        bool ret2 = mCoreAPIs.RemoveLabelsInAllWorkbooks(mAllWorkBooksBaseInfoMap, new string[] { "Auto_Activate" });
                        return new ScanCleanResult
                        {
                            VirusID = dbInfo.VirusID,
                            VirusName = dbInfo.VirusName,
                            Cleaned = ret2,
                            Description = "防御状态: 已防御"
                        };
                    }
                }
            }
            else
            {
                AppLogger.Information("Guard mode: static with oavcore.");
                // XLStart workbooks are matched by name exactly as in the VBA branch. Every other
                // workbook with a file path is sent to the scanner process over RPC.
                foreach (KeyValuePair<string, CoreAPIs.WorkbookBaseInfo> pair in mAllWorkBooksBaseInfoMap)
                {
                    string wbName = pair.Key.ToLower();
                    if (wbName == null || wbName == "")
                    {
                        continue;
                    }
                    CoreAPIs.WorkbookBaseInfo baseInfo = pair.Value;
                    if (baseInfo.IsXlStartWorkBook)
                    {
                        if (VirusXlStartDBDefinesMap.ContainsKey(wbName))
                        {
                            AppLogger.Information(string.Format("find xlstart virus: {0}, fullPath:{1}", wbName, baseInfo.WBFilePath));
                            VirusXlStartDBDefine dbInfo = VirusXlStartDBDefinesMap[wbName];
                            bool ret1 = mCoreAPIs.RemoveXlStartFile(mExcelApp.StartupPath, wbName);
                            return new ScanCleanResult { 
                                VirusID = dbInfo.VirusID,
                                VirusName = dbInfo.VirusName,
                                Cleaned = ret1,
                                Description = "防御状态: 已防御"
                            };
                        }
                    }
                    else //no xlstart
                    {
                        // A workbook with no file path has nothing on disk to scan, so it is
                        // skipped.
                        if (baseInfo.WBFilePath == null || baseInfo.WBFilePath == "")
                        {
                            continue;
                        }

                        AppLogger.Information(string.Format("scan file:{0}, invoke oavcore", wbName));

                        RpcBase status = this.BaseCtx.GRpcBaseClient;
                        // Without a connected client the workbook is only logged and skipped, and
                        // the loop carries on with the next workbook. When the connection is down,
                        // the scan therefore ends with a Notavirus result.
                        if (status == null || status.IsConnected == false)
                        {
                            AppLogger.Information("rpc is empty or connect oavcore failed");
                            continue;
                        }

                        RespScanFile respScanRet = status.RpcScanFile(baseInfo.WBFilePath);
                        // Only a black verdict with a virus name that does not contain "Heuristic"
                        // counts. For example, state 2 with a heuristic name is passed over and
                        // the next workbook is scanned.
                        if (respScanRet.WbgState == FILE_WBG_STATUS_BLACK && respScanRet.VirusName != null && !respScanRet.VirusName.Contains("Heuristic") )
                        {
                            ScanCleanResult scRes = new ScanCleanResult
                            {
                                VirusName = respScanRet.VirusName,
                                VirusID = VirusIDS.MSExcelTrojanGeneric,
                                Description = "防御状态: 已防御",
                                Cleaned = false,
                            };

                            // The workbook is closed before the file is cleaned. If the close
                            // fails, the result goes back with Cleaned false, and the file is
                            // neither cleaned nor reopened.
                            bool bCloseRes = mCoreAPIs.CloseWorkbook(wbName);//关闭打开的文件
                            AppLogger.Information("found virus:"+ respScanRet.VirusName + ", workbook:"+ wbName);

                            if (!bCloseRes)
                            {
                                AppLogger.Information(string.Format("close workbook failed, wbName={0}", wbName));
                                return scRes;
                            }
                           // Cleaned now carries the scanner's clean result, and the file is
                           // reopened whether or not that clean succeeded.
                           bool bCleanState = status.RpcCleanFile(baseInfo.WBFilePath, respScanRet.VirusName);//clean virus
                            scRes.Cleaned = bCleanState;

                            AppLogger.Information(string.Format("oavcore clean state={0}", bCleanState));
                            System.Threading.Thread.Sleep(1000);
                            string wbFilePath;
                            // For an .xlsm path a copy with the same base name and an .xlsx
                            // extension is made and that copy is reopened, e.g. "C:\a\b.xlsm"
                            // becomes "C:\a\b.xlsx". File.Copy throws if the target already
                            // exists; that is logged and the cleaned file itself is reopened.
                            if (baseInfo.WBFilePath.EndsWith(".xlsm"))
                            {
                                wbFilePath = baseInfo.WBFilePath.Substring(0, baseInfo.WBFilePath.Length - ".xlsm".Length) + ".xlsx";
                                try
                                {
                                    File.Copy(baseInfo.WBFilePath, wbFilePath);
                                    System.Threading.Thread.Sleep(1000);
                                    AppLogger.Information("recopy xlsm to xlsx");
                                }
                                catch (Exception e)
                                {
                                    AppLogger.Error(e.StackTrace);
                                    wbFilePath = baseInfo.WBFilePath;
                                }
                            }
                            else
                            {
                                wbFilePath = baseInfo.WBFilePath;
                            }

                            try
                            {
                                // The file is reopened only if it is present on disk. Every
                                // optional Workbooks.Open argument is passed as Type.Missing so
                                // Excel uses its defaults, and a failure to open is only logged.
                                if (File.Exists(wbFilePath))
                                    mExcelApp.Workbooks.Open(
                                        wbFilePath,
                                        Type.Missing
                                    , Type.Missing, Type.Missing
                                    , Type.Missing, Type.Missing
                                    , Type.Missing, Type.Missing
                                    , Type.Missing, Type.Missing
                                    , Type.Missing, Type.Missing
                                    , Type.Missing, Type.Missing
                                    , Type.Missing);
                            }
                            catch(Exception e)
                            {
                                AppLogger.Error(e.StackTrace);
                            }

                           
                            return scRes;
                        }
                    }
                }
            }
            return ret;
        }

        /// <summary>
        /// Reports the macro features of an XLStart workbook from the last snapshot. Only workbooks
        /// that have a name and at least one of VB projects, XLM4 macros or autorun labels qualify.
        /// The loop does not stop early, so the last qualifying workbook in iteration order fills
        /// the report. An empty WBName means none qualified or no snapshot exists yet.
        /// </summary>
        public CoreAPIs.XlStartFileReportBase GetWorkbooksGreyMacrosInfo()
        {
            CoreAPIs.XlStartFileReportBase ret = new CoreAPIs.XlStartFileReportBase
            {
                WBName = ""
            };
            if (this.mAllWorkBooksBaseInfoMap == null || this.mAllWorkBooksBaseInfoMap.Count < 1)
            {
                return ret;
            }
            foreach (CoreAPIs.WorkbookBaseInfo tmpBaseInfo in this.mAllWorkBooksBaseInfoMap.Values)
            {
                if (tmpBaseInfo.IsXlStartWorkBook == false || tmpBaseInfo.WBName == null || tmpBaseInfo.WBName == "")
                {
                    AppLogger.Debug("workbook name is empty");
                    continue;
                }
                if (tmpBaseInfo.HasVBProjects == false &&
                    tmpBaseInfo.HasXlm4Macros == false &&
                    tmpBaseInfo.HasAutoRunLabelNames == false)
                {
                    AppLogger.Debug("workbook has no macros");
                    continue;
                }
                ret.WBName = tmpBaseInfo.WBName;
                ret.VBALevel = BaseCtx.VbaWarningLevel;
                ret.HasVBProjects = tmpBaseInfo.HasVBProjects;
                ret.HasXlm4Macros = tmpBaseInfo.HasXlm4Macros;
                ret.HasAutoRunLabelNames = tmpBaseInfo.HasAutoRunLabelNames;
                ret.VBAModulesFunctionsMap = tmpBaseInfo.VBAModulesFunctionsMap;
            }
            return ret;
        }
        #region 补丁淘宝
        public ScanCleanResult ProcessVirusPatchTaobao()
        {
            ScanCleanResult ret = new ScanCleanResult { VirusID = VirusIDS.Notavirus };
            try
            {
                // A workbook counts as infected only when its ThisWorkbook module defines all four
                // of these functions, so the returned list must have exactly four entries.
                List<string> patchTaobaoFunctionNames = new List<string> { "OfficeCheck", "runtimer", "p2d", "d2p" };
                bool bFounded = false;
                if (this.mAllWorkBooksBaseInfoMap == null || this.mAllWorkBooksBaseInfoMap.Count < 1)
                {
                    return ret;
                }

                foreach (string key in this.mAllWorkBooksBaseInfoMap.Keys)
                {
                    List<CoreAPIs.FunctionDefine> tmpFuncList = this.mCoreAPIs.FindVBAModuleFunctionsDefines(this.mAllWorkBooksBaseInfoMap, key, "ThisWorkbook", patchTaobaoFunctionNames);
                    if (tmpFuncList != null && tmpFuncList.Count == patchTaobaoFunctionNames.Count)
                    {
                        bFounded = true;
                        break;
                    }
                }
                if (!bFounded)
                {
                    return ret;
                }

                ret.VirusID = VirusIDS.MsexcelPatchtaobaoGen;
                ret.VirusName = VirusNamePatchTaobao;
                ret.Description = "防御状态: 已防御";

                SetStatusBarText(string.Format("发现病毒: {0}, 清除病毒中...", VirusNamePatchTaobao));

                //2: remove startup file
                string wbName = VirusXlStartFileNamePatchTaobao.ToLower();
                bool xlstartRemoveState = mCoreAPIs.RemoveXlStartFile(mExcelApp.StartupPath, wbName);
                if (xlstartRemoveState)
                {
                    mCoreAPIs.RemoveXlStartFileInfoInBaseInfoMap(this.mAllWorkBooksBaseInfoMap, wbName);
                }


                SetStatusBarText("清除完毕");
                ret.Cleaned = xlstartRemoveState ;
                ret.Description = "防御状态: 已修复";
                // The ThisWorkbook module is removed from every workbook after Cleaned is set, so
                // the outcome of this removal does not change the reported result.
                string[] tmpModuleNamesToRemove = new string[] { "thisworkbook" };
                this.mCoreAPIs.RemoveVBAModulesInAllWorkbooks(this.mAllWorkBooksBaseInfoMap, tmpModuleNamesToRemove);
            }
            catch (Exception e)
            {
                AppLogger.Error("exception at ProcessVirusPatchTaobao:\n" + e.StackTrace);
            }
            return ret;
        }
        #endregion 补丁淘宝

        #region 海南躲GA软件
        /// <summary>
        /// Detects the infection by the OnSheetActivate hook value ending in "allocated". It then
        /// clears the hook, deletes the startup file, and removes the "kangatang" module from all
        /// workbooks. Any exception is logged, and whatever result was built so far is returned.
        /// </summary>
        public ScanCleanResult ProcessVirusKangatang()
        {
            ScanCleanResult ret = new ScanCleanResult { VirusID = VirusIDS.Notavirus };
            try
            {
                string wbName = "allocated";
                // A value that does not end with the marker, such as an empty hook, means no
                // infection, and the method returns Notavirus.
                string onSheetActivateVal = mExcelApp.Application.OnSheetActivate;
                if (!onSheetActivateVal.EndsWith(wbName))
                {
                    return ret;
                }

                ret.VirusID = VirusIDS.MsexcelKangatangGen;
                ret.VirusName = VirusNameKangatang;
                ret.Description = "防御状态: 已防御";

                SetStatusBarText(string.Format("发现病毒: {0}, 清除病毒中...", VirusNameKangatang));
                //1: clean sheet activate handler
                Loop_CleanOnSheetActivateFunction();
                string onlyOneMacroModuleName = "kangatang";
                //2: remove startup file
                string wbName2 = VirusXlStartFileNameKangatang.ToLower();
                bool xlstartRemoveState = mCoreAPIs.RemoveXlStartFile(mExcelApp.StartupPath, wbName2);
                if (xlstartRemoveState)
                {
                    mCoreAPIs.RemoveXlStartFileInfoInBaseInfoMap(this.mAllWorkBooksBaseInfoMap, wbName2);
                }

                SetStatusBarText("清除完毕");
                // Cleaned tracks only the startup-file deletion; clearing the hook and removing
                // the module do not affect it.
                ret.Cleaned = xlstartRemoveState;
                ret.Description = "防御状态: 已修复";
                string[] tmpModuleNamesToRemove = new string[] { onlyOneMacroModuleName.ToLower() };
                this.mCoreAPIs.RemoveVBAModulesInAllWorkbooks( this.mAllWorkBooksBaseInfoMap, tmpModuleNamesToRemove);
            }
            catch (Exception e)
            {
                AppLogger.Error("exception at ProcessVirusKangatang:\n" + e.StackTrace);
            }
            return ret;
        }
        #endregion 海南躲GA软件
        /// <summary>
        /// Public entry for the CopyMod trash check, which looks only at the active workbook.
        /// </summary>
        public ScanCleanResult ProcessVirusTrashCopyMod()
        {
            return this.CleanVirusTrashCopymod();
        }

        #region 查病毒与清理

        #region 回扣病毒-清理
        private ScanCleanResult CleanVirusTrashCopymod()
        {
            ScanCleanResult ret = new ScanCleanResult { VirusID = VirusIDS.Notavirus };
            try
            {
                // Only the active workbook is examined. If its lowercased name is not in the
                // snapshot, the result is Notavirus.
                Workbook wb = mExcelApp.ActiveWorkbook;
                if (!mAllWorkBooksBaseInfoMap.ContainsKey(wb.Name.ToLower()))
                {
                    return ret;
                }
                //workbook found, check if is virus.
                CoreAPIs.WorkbookBaseInfo tmpBaseInfo = mAllWorkBooksBaseInfoMap[wb.Name.ToLower()];
                // To be a candidate, the workbook needs XLM4 macro sheets or autorun label names.
                // A workbook with only a VB project passes the first check but fails the second.
                if (tmpBaseInfo.HasVBProjects == false &&
                    tmpBaseInfo.HasXlm4Macros == false &&
                    tmpBaseInfo.HasAutoRunLabelNames == false)
                {
                    return ret;
                }
                if (tmpBaseInfo.Xlm4MacroSheetNameList.Count == 0 && tmpBaseInfo.HasAutoRunLabelNames == false)
                {
                    return ret;
                }
                //virus found process it.
                ret.VirusID = VirusIDS.MsexcelCopymodTrashGen;
                ret.VirusName = VirusNameCopyModTrash;
                ret.Description = "防御状态: 已防御";

                SetStatusBarText(string.Format("发现病毒:{0}, 清除病毒中...", ret.VirusName));

                //1: clean names
                bool labelOk = mCoreAPIs.RemoveLabelsInAllWorkbooks(mAllWorkBooksBaseInfoMap, new string[] { "Auto_Activate" });

                // Cleaned is true when the label removal or, below, the macro-sheet removal succeeded.
                bool bRemoveState = labelOk;

                SetStatusBarText("清除完毕");
                ret.Cleaned = bRemoveState;
                ret.Description = "防御状态: 已修复";

                // A null list means no sheet matched the macro-sheet signature, and the removal
                // step is skipped. Otherwise Cleaned becomes true if either step succeeded.
                string[] sheetNames = GetHasCodeSheetNameList(this.mAllWorkBooksBaseInfoMap);
                if (sheetNames != null)
                {
                    ret.Cleaned |= mCoreAPIs.RemoveXl4MacrosInAllWorkbooks(this.mAllWorkBooksBaseInfoMap, sheetNames);
                }
            }
            catch (Exception e)
            {
                AppLogger.Error("exception at CleanVirusTrashCopymod:\n" + e.StackTrace);
            }
            return ret;
        }

        /// <summary>
        /// Returns the names of sheets that look like the trash macro sheet in any workbook that
        /// has XLM4 macros, or null when none match. An exception ends the search early; it is
        /// logged and any names found so far are still returned.
        /// </summary>
        private string[] GetHasCodeSheetNameList(Dictionary<string, CoreAPIs.WorkbookBaseInfo> wbsBaseInfo)
        {
            string[] ret = null;
            List<string> sheetNameList = new List<string>();
            try
            {
                foreach (KeyValuePair<string, CoreAPIs.WorkbookBaseInfo> pair in wbsBaseInfo)
                {
                    string key = pair.Key;
                    CoreAPIs.WorkbookBaseInfo val = pair.Value;
                    // A workbook is skipped only when it has no XLM4 macros and no macro sheet
                    // list at all.
                    if (val.HasXlm4Macros == false && val.Xlm4MacroSheetNameList == null)
                    {
                        continue;
                    }

                    Workbook tmpWB = mCoreAPIs.GetWorkBookByName(key);
                    if (tmpWB == null)
                        continue;

                    Sheets sheets = tmpWB.Sheets;
                    int sheetsCount = sheets.Count;
                    if (sheetsCount < 1)
                    {
                        AppLogger.Information(string.Format("not found any sheets. workbook={0}", tmpWB.Name));
                        continue;
                    }

                    // COM sheet collections are 1-based, so the loop runs from 1 through Count.
                    for (int i = 1; i <= sheetsCount; i++)
                    {
                        dynamic tmpSheet = sheets[i];
                        if (tmpSheet != null)
                        {
                            Range usedRange = tmpSheet.UsedRange;
                            if (usedRange != null)
                            {
                                // The used range must hold between 5 and 100 cells inclusive and
                                // must contain formulas. For example, a used range of A1:A10 (10
                                // cells) is checked, while A1:A3 (3 cells) is not.
                                if (usedRange.Cells != null && 5 <= usedRange.Cells.Count && usedRange.Cells.Count <= 100)
                                {
                                    if (usedRange.HasFormula != false)
                                    {
                                        // Cells are indexed relative to the used range, so if the
                                        // range starts at B3, cell (1,1) is B3 and cell (4,1) is
                                        // B6. A sheet matches only when the first cell is
                                        // =ERROR(FALSE) and the fourth cell down is
                                        // =FILE.CLOSE(FALSE).
                                        string formula = usedRange.Cells[1, 1].Formula;
                                        if (formula != null && formula == "=ERROR(FALSE)")
                                        {
                                            formula = usedRange.Cells[4, 1].Formula;
                                            if (formula != null && formula == "=FILE.CLOSE(FALSE)")
                                            {
                                                sheetNameList.Add(tmpSheet.Name);
                                                continue;
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }

                }
            }
            catch (Exception e)
            {
                AppLogger.Information(string.Format("exception at GetHasCodeSheetNameList\n{0}", e.StackTrace));
            }
            if (sheetNameList.Count > 0)
            {
                ret = sheetNameList.ToArray();
            }
            return ret;
        }

        #endregion 回扣病毒-清理

        #region 帐套病毒 & 帐套腾脱-清理

        public ScanCleanResult ProcessVirusToDoleCopyMod()
        {
            ScanCleanResult ret = CleanVirusToDoleCopyMod("todole", VirusXlStartFileNameTodole, VirusNameToDole);
            if (ret.VirusID == VirusIDS.Notavirus)
            {
                ret = CleanVirusToDoleCopyMod("copymod", VirusXlStartFileNameCopyMod, VirusNameCopyMod);
            }
            return ret;
        }

        /// <summary>
        /// Checks the active workbook for a variant identified by its VBA module name and its
        /// XLStart file name. If found, it strips the labels, the startup file, the modules and the
        /// Macro1 sheet from every workbook.
        /// </summary>
        private ScanCleanResult CleanVirusToDoleCopyMod(string inVirusVbaModuleName, string inStartupFileName, string inVirusName)
        {
            ScanCleanResult ret = new ScanCleanResult { VirusID = VirusIDS.Notavirus };
            try
            {
                Workbook wb = this.mExcelApp.ActiveWorkbook;
                if (!this.mAllWorkBooksBaseInfoMap.ContainsKey(wb.Name.ToLower()))
                {
                    return ret;
                }
                CoreAPIs.WorkbookBaseInfo tmpBaseInfo = this.mAllWorkBooksBaseInfoMap[wb.Name.ToLower()];
                // The workbook needs both a VB project and XLM4 macros to be a candidate.
                if (!tmpBaseInfo.HasVBProjects || !tmpBaseInfo.HasXlm4Macros)
                {
                    return ret;
                }
                List<string> tmpXl4MacroSheetNameList = tmpBaseInfo.Xlm4MacroSheetNameList;
                List<string> tmpVBModuleNameList = tmpBaseInfo.VBModuleNameList;
                string tmpSheetNameToDole = "Macro1";
                // It is reported as infected when it has a "Macro1" macro sheet or a module with
                // the variant's name. It returns Notavirus only when both are missing, and
                // List.Contains compares names case-sensitively.
                if(!tmpXl4MacroSheetNameList.Contains(tmpSheetNameToDole)&& !tmpVBModuleNameList.Contains(inVirusVbaModuleName))
                {
                    return ret;
                }
                ret.VirusID = VirusXlStartDBDefinesMap[inStartupFileName].VirusID;
                ret.VirusName = inVirusName;
                ret.Description = "防御状态: 已防御";
                SetStatusBarText(string.Format("发现病毒:{0}, 清除病毒中...", ret.VirusName));
                //1: remove label name in workbook
                bool removeLabelNameOk = this.mCoreAPIs.RemoveLabelsInAllWorkbooks(this.mAllWorkBooksBaseInfoMap, new string[] { "Auto_Activate" });

                //2: remove xlstart file, remove sheetname and vbmodule;
                string wbName2 = inStartupFileName.ToLower();
                bool removeXLStartWBOK = this.mCoreAPIs.RemoveXlStartFile( this.mExcelApp.StartupPath, wbName2);
                if (removeXLStartWBOK)
                {
                    this.mCoreAPIs.RemoveXlStartFileInfoInBaseInfoMap(this.mAllWorkBooksBaseInfoMap, wbName2);
                }

                // Cleaned is true when the label removal or the startup-file deletion succeeded;
                // the module and sheet removals below are not counted.
                bool bRemoveState = false;
                if (removeLabelNameOk || removeXLStartWBOK)
                {
                    bRemoveState = true;
                }

                SetStatusBarText("清除完毕");
                ret.Cleaned = bRemoveState;
                ret.Description = "防御状态: 已修复";

                //3: delete sheet and modules
                string[] tmpModuleNameToRemove = new string[] { inVirusVbaModuleName, "ThisWorkbook".ToLower() };
                this.mCoreAPIs.RemoveVBAModulesInAllWorkbooks(this.mAllWorkBooksBaseInfoMap, tmpModuleNameToRemove);
                this.mCoreAPIs.RemoveXl4MacrosInAllWorkbooks(this.mAllWorkBooksBaseInfoMap, new string[] { tmpSheetNameToDole });
            }
            catch (Exception e)
            {
                AppLogger.Error("exception at CleanVirusToDoleCopyMod:\n" + e.StackTrace);
            }
            return ret;
        }
        #endregion 帐套病毒 & 帐套腾脱-清理

        #region ResultsXls-Clean

        /// <summary>
        /// Treats the infection as present when the OnSheetActivate hook ends with "ck_files" or
        /// results.xls is among the XLStart workbooks, so either sign alone triggers the cleanup.
        /// </summary>
        public ScanCleanResult ProcessVirusResults()
        {
            ScanCleanResult ret = new ScanCleanResult { VirusID = VirusIDS.Notavirus };
            try
            {
                string onSheetActivateKey = "ck_files";
                string onSheetActivateVal = mExcelApp.Application.OnSheetActivate;
                string wbName = VirusXlStartFileNameResults.ToLower();
                bool isResults = mCoreAPIs.HasXlStartFile(mAllWorkBooksBaseInfoMap, wbName);
                if (!onSheetActivateVal.EndsWith(onSheetActivateKey) && !isResults)
                {
                    return ret;
                }

                ret.VirusID = VirusIDS.MsexcelLarouxGen;
                ret.VirusName = VirusNameResults;
                ret.Description = "防御状态: 已防御";

                SetStatusBarText(string.Format("发现病毒: {0}, 清除病毒中...", VirusNameResults));
                //1: clean sheet activate handler
                Loop_CleanOnSheetActivateFunction();
                // The module name is lowercased before removal, so "RESULTS" is passed as
                // "results".
                string onlyOneMacroModuleName = "RESULTS";
                //2: remove startup file
                string wbName2 = VirusXlStartFileNameResults.ToLower();
                bool xlstartRemoveState = mCoreAPIs.RemoveXlStartFile(mExcelApp.StartupPath, wbName2);
                if (xlstartRemoveState)
                {
                    mCoreAPIs.RemoveXlStartFileInfoInBaseInfoMap(this.mAllWorkBooksBaseInfoMap, wbName2);
                }

                SetStatusBarText("清除完毕");
                // Cleaned tracks only the startup-file deletion; clearing the hook and removing
                // the module do not affect it.
                ret.Cleaned = xlstartRemoveState ;
                ret.Description = "防御状态: 已修复";
                string[] tmpModuleNamesToRemove = new string[] { onlyOneMacroModuleName.ToLower() };
                this.mCoreAPIs.RemoveVBAModulesInAllWorkbooks(this.mAllWorkBooksBaseInfoMap, tmpModuleNamesToRemove);
            }
            catch (Exception e)
            {
                AppLogger.Error("exception at ProcessVirusResults:\n" + e.StackTrace);
            }
            return ret;
        }
        #endregion ResultsXls-Clean
        #endregion 查病毒与清理
    }
}
