/*
 * Scans the workbooks open in one Excel instance for macro content and removes named items of it.
 * GetWorkBooksBaseInfo builds a map keyed by lowercase workbook name. For each workbook it records
 * whether it sits under Excel's startup folder, its VBA modules and their procedures, its Excel
 * 4.0 macro sheets and its defined names containing "Auto_"; the detailed lists are filled only
 * when BaseCtx.VbaWarningLevel is 1. The Remove...InAllWorkbooks methods take that map and a list
 * of names, delete the matching items through the live Excel objects, and report whether anything
 * was removed. None of them updates the map, so it is a snapshot that must be rebuilt to reflect
 * later changes.
 */
using Microsoft.Vbe.Interop;
using AlbeDor;
using Serilog;
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using Excel = Microsoft.Office.Interop.Excel;

namespace TelmeVex.CoreAPI
{
    /// <summary>
    /// Wraps one Excel.Application and the shared context; all state it holds is set in the
    /// constructor, and every scan or removal goes through that one Excel instance.
    /// </summary>
    public class CoreAPIs
    {
        /// <summary>
        /// Per-workbook snapshot made by GetWorkBooksBaseInfo. The flags HasVBProjects and
        /// HasXlm4Macros are set at every warning level, but the three name lists and
        /// VBAModulesFunctionsMap are left empty unless BaseCtx.VbaWarningLevel is 1.
        /// </summary>
        public struct WorkbookBaseInfo
        {
            public string WBName;
            /// <summary>
            /// Full path of the workbook, or empty when the workbook has no file on disk.
            /// </summary>
            public string WBFilePath;
            public bool IsXlStartWorkBook;
            public bool HasVBProjects;
            public bool HasXlm4Macros;
            public bool HasAutoRunLabelNames;
            /// <summary>
            /// Lowercased names of modules holding at least one line of code, so lookups against it
            /// must use lowercase names.
            /// </summary>
            public List<string> VBModuleNameList;
            /// <summary>
            /// Macro sheet names as Excel reports them, case not changed.
            /// </summary>
            public List<string> Xlm4MacroSheetNameList;
            /// <summary>
            /// Only the part after the last '!' is stored, so "Sheet1!Auto_Open" is kept as
            /// "Auto_Open".
            /// </summary>
            public List<string> AutoRunLabelNameList;                 //xlstart文件中的名称列表
            /// <summary>
            /// Keys here keep the VBA component's own case, unlike VBModuleNameList, so a module
            /// can be found in one collection but not the other by the same string.
            /// </summary>
            public Dictionary<string, Dictionary<string, FunctionDefine>> VBAModulesFunctionsMap;  //模块对应的定义， string； 模块名称， Dictionary： 函数名，函数信息
        }

        public struct XlStartFileReportBase
        {
            public string WBName;
            public int VBALevel;
            public bool HasVBProjects;
            public bool HasXlm4Macros;
            public bool HasAutoRunLabelNames;
            public Dictionary<string, Dictionary<string, FunctionDefine>> VBAModulesFunctionsMap;  //模块对应的定义， string； 模块名称， Dictionary： 函数名，函数信息
        }

        /// <summary>
        /// One VBA procedure found by GetModuleVBAFunctionsDefines; FuncLength is the line count
        /// VBE reports for the procedure.
        /// </summary>
        public struct FunctionDefine
        {
            public string FuncName;
            public bool HasChineseChars;
            public string FuncProtoType;
            public int FuncLength;
        }

        private readonly Excel.Application mExcelApp;
        private readonly ILogger AppLogger;
        private readonly AppBaseCtx BaseCtx;

        /// <summary>
        /// Reads the logger from baseCtx at construction, so baseCtx must not be null.
        /// </summary>
        public CoreAPIs(Excel.Application app, AppBaseCtx baseCtx)
        {
            this.mExcelApp = app;
            this.BaseCtx = baseCtx;
            this.AppLogger = baseCtx.AppLogger;

        }

        /// <summary>
        /// Walks every open workbook and returns the map described by WorkbookBaseInfo. A workbook
        /// that throws while being read is left out silently, and the walk goes on with the next
        /// one. An exception from the Workbooks enumeration itself is logged, and the workbooks
        /// gathered so far are still returned.
        /// </summary>
        public Dictionary<string, WorkbookBaseInfo> GetWorkBooksBaseInfo()
        {
            Dictionary<string, WorkbookBaseInfo> workbookBaseInfoMap = new Dictionary<string, WorkbookBaseInfo>();
            string strUserExcelStartupDir = this.mExcelApp.StartupPath;
            try
            {
                foreach (Excel.Workbook wb in this.mExcelApp.Workbooks)
                {
                    if (wb.Name != null && wb.Name != "")
                    {
                        string wbName = "";
                        try
                        {
                            // The lowercase name is both the map key and WBName, so callers must
                            // look workbooks up in lowercase.
                            wbName = wb.Name.ToLower();
                            // Workbooks whose extension Common.IsMacroDocumentWorkBook rejects are
                            // not recorded at all.
                            if (!Common.IsMacroDocumentWorkBook(Path.GetExtension(wbName)))
                            {
                                continue;
                            }

                            string fullName = wb.FullName;
                            bool isXlStartWorkBook = false;
                            // A plain prefix test on the path string: the workbook counts as a
                            // startup file when its full name begins with Application.StartupPath.
                            if (fullName != null && fullName.StartsWith(strUserExcelStartupDir))
                            {
                                isXlStartWorkBook = true;
                            }
                            string workbookFilePath = "";
                            try
                            {
                                // Stays empty for a workbook that has never been saved, or whose
                                // file no longer exists.
                                if (wb.FullName != "" && File.Exists(wb.FullName))
                                {
                                    workbookFilePath = wb.FullName;
                                }
                            }
                            catch (Exception)
                            {

                            }


                            Excel.Sheets xlm4MSheets = wb.Excel4MacroSheets;
                            bool hasXlm4Macros = false;
                            List<string> xlm4MacroSheetNameList = new List<string>();
                            // HasXlm4Macros depends only on the sheet count, so it can be true
                            // while the name list stays empty below warning level 1.
                            if (xlm4MSheets != null && xlm4MSheets.Count > 0)
                            {
                                hasXlm4Macros = true;
                                if (this.BaseCtx.VbaWarningLevel == 1)
                                {
                                    foreach (Excel.Worksheet xlm4MSheet in xlm4MSheets)
                                    {
                                        string name = xlm4MSheet.Name;
                                        if (name != null && name != "")
                                        {
                                            xlm4MacroSheetNameList.Add(name);
                                        }
                                    }
                                }
                            }

                            bool hasVBProjects = wb.HasVBProject;
                            List<string> vbModuleNameList = new List<string>();
                            Dictionary<string, Dictionary<string, FunctionDefine>> vbaModuleFunctionsMap = new Dictionary<string, Dictionary<string, FunctionDefine>>();
                            // Module names and procedure definitions are read only at warning
                            // level 1; at other levels the removal methods find no module names to
                            // match.
                            if (hasVBProjects && this.BaseCtx.VbaWarningLevel == 1)
                            {
                                //判断是否有代码，是否有functions
                                vbModuleNameList = GetWorkbookHasCodeVBAModules(wb); //already filter simple moudle
                                //只有vba的函数才可维护
                                //获取代码文本并进行分析，保存计算后的定义至每个module，逐文件，不能看只所以缺少减少消耗
                                vbaModuleFunctionsMap = GetWorkBookVBACodeDefines(wb);
                            }

                            Excel.Names wnLabelNames = wb.Names;
                            bool hasAutoRunLabelNames = false;
                            List<string> wbNamesList = new List<string>();
                            if (this.BaseCtx.VbaWarningLevel == 1)
                            {
                                // Only names containing "Auto_" with that exact case are
                                // collected. HasAutoRunLabelNames is true only when at least one
                                // such name was found, which can happen only at warning level 1.
                                foreach (Excel.Name wn in wnLabelNames)
                                {
                                    string name = wn.Name;
                                    if (name != null && name != "" && name.Contains("Auto_"))
                                    {
                                        string wnName = name;
                                        if (name.Contains("!"))
                                        {
                                            string[] nameSplit = name.Split('!');
                                            wnName = nameSplit[nameSplit.Length - 1];
                                        }
                                        wbNamesList.Add(wnName);
                                    }
                                }
                                if (wbNamesList != null && wbNamesList.Count > 0)
                                {
                                    hasAutoRunLabelNames = true;
                                }
                            }



                            WorkbookBaseInfo workbookBaseInfo = new WorkbookBaseInfo
                            {
                                WBName = wbName,
                                WBFilePath = workbookFilePath,
                                IsXlStartWorkBook = isXlStartWorkBook,
                                HasVBProjects = hasVBProjects,
                                HasXlm4Macros = hasXlm4Macros,
                                HasAutoRunLabelNames = hasAutoRunLabelNames,
                                VBModuleNameList = vbModuleNameList,
                                Xlm4MacroSheetNameList = xlm4MacroSheetNameList,
                                AutoRunLabelNameList = wbNamesList,
                                VBAModulesFunctionsMap = vbaModuleFunctionsMap,
                            };
                            // Assigning by index means a second workbook with the same lowercase
                            // name replaces the first rather than throwing.
                            workbookBaseInfoMap[wbName] = workbookBaseInfo;
                        }
                        catch (Exception)
                        {


                        }


                    }

                }

            }
            catch (Exception ex)
            {
                AppLogger.Error("exception at: GetWorkBooksBaseInfo\n" + ex.ToString());
            }

            return workbookBaseInfoMap;
        }

        /// <summary>
        /// Returns lowercase names of all open workbooks, or the names collected before an
        /// exception, which is logged.
        /// </summary>
        public List<string> GetWorkBooksNameList()
        {
            List<string> wbName = new List<string>();
            try
            {
                foreach (Excel.Workbook wb in this.mExcelApp.Workbooks)
                {
                    if (wb.Name != null && wb.Name != "")
                    {
                        wbName.Add(wb.Name.ToLower());
                    }
                }

            }
            catch (Exception ex)
            {
                AppLogger.Error("exception at: GetWorkBooksNameList\n" + ex.ToString());
            }

            return wbName;
        }

        /// <summary>
        /// Closes the named workbook without saving and returns true unless the lookup or Close
        /// throws. The indexer throws for a workbook that is not open, so that case returns false.
        /// DisplayAlerts is off during the close so no save prompt appears, and it is switched back
        /// on afterwards whatever happens.
        /// </summary>
        public bool CloseWorkbook(string workbookName)
        {
            bool isCloseSuccess = false;
            Excel.Workbook workBook = null;
            try
            {
                this.mExcelApp.DisplayAlerts = false;
                workBook = this.mExcelApp.Workbooks[workbookName];
                if (workBook != null)
                {
                    workBook.Close(false);
                }
                isCloseSuccess = true;
            }
            catch (Exception)
            {
            }
            finally
            {
                if (workBook != null && Marshal.IsComObject(workBook))
                {
                    // Releasing the COM wrapper, then collecting and waiting for finalizers, lets
                    // Excel drop its hold on the workbook so its file can be deleted afterwards.
                    Marshal.FinalReleaseComObject(workBook);
                }
            }
            GC.Collect();
            GC.WaitForPendingFinalizers();
            this.mExcelApp.DisplayAlerts = true;
            return isCloseSuccess;
        }

        /// <summary>
        /// True only when the map holds an entry whose key equals fileName, ignoring case, and
        /// which is flagged as a startup-folder workbook; a null map gives false.
        /// </summary>
        public bool HasXlStartFile(Dictionary<string, WorkbookBaseInfo> workbooksBaseInfoMap, string fileName)
        {
            bool isHasXlsStartFile = false;
            try
            {
                if (workbooksBaseInfoMap == null)
                {
                    return isHasXlsStartFile;
                }
                foreach (var itemPair in workbooksBaseInfoMap)
                {
                    if (itemPair.Value.IsXlStartWorkBook && string.Equals(itemPair.Key, fileName, StringComparison.OrdinalIgnoreCase))
                    {
                        isHasXlsStartFile = true;
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                AppLogger.Error("exception at: HasXlStartFile\n" + ex.ToString());
            }
            return isHasXlsStartFile;
        }

        /// <summary>
        /// Closes the workbook if it is open, deletes its file from baseDir, and returns true once
        /// the workbook is no longer open in Excel, whatever the state of the file.
        /// </summary>
        public bool RemoveXlStartFile(string baseDir, string fileName)
        {
            bool cleaned = false;
            try
            {
                List<string> wbsNameList = GetWorkBooksNameList();
                string lowerFileName = fileName.ToLower();
                if (wbsNameList.Contains(lowerFileName))
                {
                    this.CloseWorkbook(lowerFileName);
                }
                //尝试3次
                string resultsFilePath = Path.Combine(baseDir, lowerFileName);
                // Cleandelete returns true only for a file already gone, so a successful delete
                // shows up on the next pass. For example, the first pass deletes the file and
                // returns false, and the second pass finds no file, returns true and stops. With
                // three failed deletes, cleaned stays false here.
                for (int i = 0; i < 3; i++)
                {
                    cleaned = Cleandelete(resultsFilePath);
                    if (cleaned)
                    {
                        break;
                    }
                }
                //复查，也许有占用
                if (GetWorkBookByName(lowerFileName) == null)
                {
                    cleaned = true;
                    //有的win11启动有延迟，导致大量误报，特别是xlstart目录下开头单字母的使用清理功能
                    Task.Delay(3000).ContinueWith(_ =>
                    {
                        cleaned = Cleandelete(resultsFilePath);
                    });
                }

                // Reports whether the file was absent at the start of the call, not whether this
                // call deleted it; an absent file is left alone. The read-only attribute is
                // cleared first, because File.Delete refuses read-only files. If the delete fails,
                // the workbook is closed again so the next try can succeed.
                bool Cleandelete(string filePath)
                {
                    bool isDeleted = false;
                    if (!File.Exists(filePath))
                    {
                        isDeleted = true;
                        return isDeleted;
                    }
                    try
                    {
                        File.SetAttributes(filePath, FileAttributes.Normal);
                        File.Delete(filePath);
                    }
                    catch (Exception)
                    {
                        // Closing again releases any hold Excel has regained on the file before
                        // the next pass of the retry loop.
                        this.CloseWorkbook(lowerFileName);
                    }
                    return isDeleted;
                }
            }
            catch (Exception ex)
            {
                AppLogger.Error("exception at: RemoveXlStartFile\n" + ex.ToString());
            }

            AppLogger.Debug(string.Format("remove xlstart file result: {0}", cleaned));
            return cleaned;
        }

        //获取wb内所有的, 包含code的， 且代码长度大于4的  VBA模块子函数定义
        private Dictionary<string, Dictionary<string, FunctionDefine>> GetWorkBookVBACodeDefines(Excel.Workbook wb)
        {
            Dictionary<string, Dictionary<string, FunctionDefine>> vbaModuleFunctionsMap = new Dictionary<string, Dictionary<string, FunctionDefine>>();
            try
            {
                if (!wb.HasVBProject || wb.Name == null || wb.Name == "")
                {
                    AppLogger.Debug("skip no vbproject workbook: " + wb.Name);
                    return vbaModuleFunctionsMap;
                }
                VBComponents xlsModules = wb.VBProject.VBComponents;
                foreach (VBComponent xlsModule in xlsModules)
                {
                    if (xlsModule.Name == null || xlsModule.Name == "")
                    {
                        AppLogger.Debug("skip no vba module name code\n");
                        continue;
                    }
                    //储存每个vba module的函数调用信息，不是风险函数调用表，因为vba不是入口，不触发并不表示一定没有风ii
                    CodeModule module = xlsModule.CodeModule;

                    // A module needs five lines or more to be read; shorter modules, including
                    // empty ones, are skipped here.
                    if (module.CountOfLines < 5)
                    {
                        AppLogger.Debug(string.Format("skip mini limit code module, module={0}, length={1}", xlsModule.Name, module.CountOfLines));
                        continue;
                    }
                    int countOfLines = module.CountOfLines;
                    int linenum = module.CountOfDeclarationLines;
                    if (countOfLines - linenum <= 2)
                    {
                        AppLogger.Debug(string.Format("skip no functions module, module={0}, length={1}", xlsModule.Name, module.CountOfLines));
                        continue;
                    }
                    AppLogger.Debug(string.Format("get functions define info, module={0}, length={1}", xlsModule.Name, module.CountOfLines));
                    //两行一个最简单的函数， 前后2行声明代码，还不到5行
                    Dictionary<string, FunctionDefine> functionsDefinesMap = GetModuleVBAFunctionsDefines(module, countOfLines, linenum + 1);
                    if (functionsDefinesMap != null && functionsDefinesMap.Count > 0)
                    {
                        // Add throws on a repeated module name, which would end the scan through
                        // the outer catch; VBA component names within one project are unique.
                        vbaModuleFunctionsMap.Add(xlsModule.Name, functionsDefinesMap);
                    }
                    //忽略在出发函数sub中的流程调用关系，因为对于xlm4自动作用无影响
                }
            }
            catch (Exception ex)
            {
                AppLogger.Debug("exception  at GetWorkBookVBACodeDefines \n" + ex.ToString());
            }
            return vbaModuleFunctionsMap;
        }
        //存储模块的函数定义，谁调用信息可变需要实时去查找计算
        private Dictionary<string, FunctionDefine> GetModuleVBAFunctionsDefines(CodeModule module, int codeLength, int startLine)
        {
            Dictionary<string, FunctionDefine> funcsMap = new Dictionary<string, FunctionDefine>();
            try
            {
                for (int lineIndex = startLine; lineIndex <= codeLength;)
                {
                    //获取每行代码， 获取函数准确的长度，返回了准确的代码长度和调用语句， 忽略empty函数
                    string funcName = module.get_ProcOfLine(lineIndex, out vbext_ProcKind pOut);
                    if (funcName == "")
                    {
                        lineIndex++;
                        continue;
                    }
                    // The kind from get_ProcOfLine is passed back, so Property Get, Let and Set
                    // procedures of one name are measured separately.
                    int functionLength = module.get_ProcCountLines(funcName, pOut);
                    // The procedure's declaration line is its prototype.
                    string funcProtoType = module[module.get_ProcBodyLine(funcName, pOut), 1];
                    FunctionDefine functionDefine = new FunctionDefine
                    {
                        FuncName = funcName,
                        FuncLength = functionLength,
                        HasChineseChars = Common.HasChinese(funcName),
                        FuncProtoType = funcProtoType
                    };
                    // A Property Get and Let pair shares one name; the later one is kept.
                    funcsMap[funcName] = functionDefine;
                    lineIndex += functionLength;
                }

            }
            catch (Exception ex)
            {
                AppLogger.Debug("exception  at GetModuleVBAFunctionsDefines \n" + ex.ToString());
            }
            return funcsMap;
        }
        //获取所有包含代码的VBA模块
        private List<string> GetWorkbookHasCodeVBAModules(Excel.Workbook wb)
        {
            List<string> moduleNameList = new List<string>();
            try
            {
                if (!wb.HasVBProject || wb.Name == null || wb.Name == "")
                {
                    AppLogger.Debug("skip no vbproject workbook: " + wb.Name);
                    return moduleNameList;
                }
                VBComponents xlsModules = wb.VBProject.VBComponents;
                foreach (VBComponent xlsModule in xlsModules)
                {
                    if (xlsModule.Name == null || xlsModule.Name == "")
                    {
                        continue;
                    }
                    if (xlsModule.CodeModule.CountOfLines <= 0)
                    {
                        continue;
                    }
                    //都转为小写
                    moduleNameList.Add(xlsModule.Name.ToLower());
                }
            }
            catch (Exception ex)
            {
                AppLogger.Debug("exception  at GetWorkbookHasCodeVBAModules \n" + ex.ToString());
            }
            return moduleNameList;
        }

        /// <summary>
        /// Looks the name up in Excel's Workbooks collection and returns null instead of throwing
        /// when no open workbook matches.
        /// </summary>
        public Excel.Workbook GetWorkBookByName(string workbookName)
        {
            try
            {
                return mExcelApp.Workbooks[workbookName];
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Returns the first component whose name matches, ignoring case, or null if none matches
        /// or the project cannot be read.
        /// </summary>
        public VBComponent GetVBComponentByName(Excel.Workbook wb, string componentName)
        {
            VBComponent vbComponent = null;
            string lowerModuleName = componentName.ToLower();
            try
            {
                foreach (VBComponent component in wb.VBProject.VBComponents)
                {
                    if (component != null && component.Name.ToLower() == lowerModuleName)
                    {
                        vbComponent = component;
                        break;
                    }
                }
            }
            catch (Exception)
            {
                vbComponent = null;
            }
            return vbComponent;
        }

        /// <summary>
        /// Deletes the first sheet whose name equals macroSheetName, ignoring case, and returns
        /// true only if a delete succeeded. Only sheets reached through the workbook's Sheets
        /// collection are searched.
        /// </summary>
        public bool RemoveXl4MacroSheet(string wbName, string macroSheetName)
        {
            bool isRemoveMacroSheet = false;
            Excel.Workbook wb = GetWorkBookByName(wbName);
            Excel.Sheets sheets = wb.Sheets;
            if (sheets.Count < 1)
            {
                AppLogger.Information(string.Format("not found any sheets. workbook={0}", wb.Name));
                return isRemoveMacroSheet;
            }
            try
            {
                foreach (Excel.Worksheet item in sheets)
                {
                    if (item.Name.ToLower() == macroSheetName.ToLower())
                    {
                        try
                        {
                            // Alerts are turned off so Sheet.Delete cannot wait on a confirmation
                            // prompt, and switched back on after it. A failure on one sheet is
                            // logged, and the search moves on to the next sheet.
                            this.mExcelApp.DisplayAlerts = false;
                            item.Delete();
                            isRemoveMacroSheet = true;
                            break;
                        }
                        catch (Exception ex)
                        {
                            AppLogger.Information(string.Format("delete, sheet failed, workbook={0}, sheet={1}\n {2}", wb.Name, macroSheetName, ex.StackTrace));
                        }
                        finally
                        {
                            this.mExcelApp.DisplayAlerts = true;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                AppLogger.Information(string.Format("delete, sheet failed, workbook={0}, sheet={1}\n {2}", wb.Name, macroSheetName, ex.StackTrace));
            }

            return isRemoveMacroSheet;
        }


        /// <summary>
        /// Clears every line of the matching component, and also removes the component from the
        /// project if it is a standard module. Other component types, such as sheet and workbook
        /// modules, stay in the project with their code emptied. vbaModuleName must be lowercase,
        /// because only the component's name is lowercased before comparing. The result is already
        /// true once the lines are deleted, even if the later Remove throws.
        /// </summary>
        private bool RemoveVBAModule(string wbName, string vbaModuleName)
        {
            bool isRemoveSuccess = false;
            try
            {
                Excel.Workbook wb = this.mExcelApp.Workbooks[wbName];

                foreach (VBComponent component in wb.VBProject.VBComponents)
                {
                    if (component != null && component.Name.ToLower() == vbaModuleName)
                    {
                        CodeModule codeModule = component.CodeModule;
                        codeModule.DeleteLines(1, codeModule.CountOfLines);
                        isRemoveSuccess = true;
                        if (component.Type == vbext_ComponentType.vbext_ct_StdModule)
                        {
                            wb.VBProject.VBComponents.Remove(component);
                        }
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                AppLogger.Information(string.Format("cleandelete vbamodule failed, workbook={0}, module={1}\n {2}", wbName, vbaModuleName, ex.ToString()));
            }
            return isRemoveSuccess;
        }

        /// <summary>
        /// For each workbook with a VB project, removes every listed module found in its recorded
        /// lowercase module list. Names must therefore be lowercase to match. Returns true if at
        /// least one removal succeeded.
        /// </summary>
        public bool RemoveVBAModulesInAllWorkbooks(Dictionary<string, WorkbookBaseInfo> wbsBaseInfo, string[] virusVBAModuleNameArray)
        {
            bool isHaveVBACleaned = false;
            try
            {
                if (wbsBaseInfo == null)
                {
                    return isHaveVBACleaned;
                }
                foreach (var itemPair in wbsBaseInfo)
                {
                    string workBookName = itemPair.Key;
                    WorkbookBaseInfo workbookBaseInfo = itemPair.Value;
                    if (workbookBaseInfo.HasVBProjects)
                    {
                        List<string> vbaModulesList = workbookBaseInfo.VBModuleNameList;

                        foreach (string virusModuleName in virusVBAModuleNameArray)
                        {
                            if (vbaModulesList.Contains(virusModuleName))
                            {
                                bool isRemoveSuccess = RemoveVBAModule(workBookName, virusModuleName);
                                if (isRemoveSuccess)
                                {
                                    // Only the first successful removal is logged; later successes
                                    // change nothing and are not logged.
                                    if (!isHaveVBACleaned)
                                    {
                                        isHaveVBACleaned = isRemoveSuccess;
                                        AppLogger.Information(string.Format("clean vbaModule success,workbook={0}, module={1}", workBookName, virusModuleName));
                                    }
                                }
                                else
                                {
                                    AppLogger.Information(string.Format("clean vbaModule failed,workbook={0}, module={1}", workBookName, virusModuleName));
                                }

                            }
                        }
                    }
                }

            }
            catch (Exception ex)
            {
                AppLogger.Information("exception at RemoveVBAModulesInAllWorkbooks\n" + ex.StackTrace);
            }
            return isHaveVBACleaned;
        }
        /// <summary>
        /// Deletes defined names in each workbook whose recorded Auto_ list contains one of the
        /// listed names. Returns true if any delete succeeded.
        /// </summary>
        public bool RemoveLabelsInAllWorkbooks(Dictionary<string, WorkbookBaseInfo> wbsBaseInfo, string[] virusLabelNameArray)
        {
            bool isHaveLabelCleaned = false;
            try
            {
                if (wbsBaseInfo == null)
                {
                    return isHaveLabelCleaned;
                }
                foreach (var itemPair in wbsBaseInfo)
                {
                    string workBookName = itemPair.Key;
                    WorkbookBaseInfo workbookBaseInfo = itemPair.Value;

                    Excel.Workbook workbook = GetWorkBookByName(workBookName);
                    if (workbookBaseInfo.HasAutoRunLabelNames)
                    {
                        List<string> labelNamesList = workbookBaseInfo.AutoRunLabelNameList;

                        List<Excel.Name> vbLabelList = new List<Excel.Name>();
                        foreach (string virusLabelName in virusLabelNameArray)
                        {
                            if (labelNamesList.Contains(virusLabelName))
                            {
                                Excel.Names wnLabelNames = workbook.Names;
                                // Matching here is by substring on the full name, so "Auto_Open"
                                // selects both "Sheet1!Auto_Open" and "Auto_Open2".
                                foreach (Excel.Name wn in wnLabelNames)
                                {
                                    string name = wn.Name;
                                    if (name != null && name != "" && name.Contains(virusLabelName))
                                    {
                                        vbLabelList.Add(wn);
                                    }
                                }
                            }
                        }
                        if (vbLabelList != null && vbLabelList.Count > 0)
                        {
                            // Names are collected first and deleted afterwards, so the Names
                            // collection is not changed while it is being enumerated.
                            foreach (Excel.Name vbLabel in vbLabelList)
                            {
                                string vbLabelName = vbLabel.Name;
                                try
                                {
                                    vbLabel.Delete();
                                    isHaveLabelCleaned = true;
                                }
                                catch (Exception)
                                {
                                    AppLogger.Information(string.Format("delete labelname failed. labelName={0}", vbLabelName));

                                }

                            }
                        }
                    }
                }

            }
            catch (Exception ex)
            {
                AppLogger.Information("exception at RemoveLabelsInAllWorkbooks\n" + ex.StackTrace);
            }
            return isHaveLabelCleaned;
        }

        /// <summary>
        /// Removes listed macro sheets from each workbook whose recorded sheet list contains the
        /// name; that Contains test is case-sensitive against the stored names. Returns true if any
        /// sheet was removed.
        /// </summary>
        public bool RemoveXl4MacrosInAllWorkbooks(Dictionary<string, WorkbookBaseInfo> wbsBaseInfo, string[] xl4MacroSheetNameArray)
        {
            bool isHaveXlm4Cleaned = false;
            try
            {
                if (wbsBaseInfo == null)
                {
                    return isHaveXlm4Cleaned;
                }
                foreach (var itemPair in wbsBaseInfo)
                {
                    string workBookName = itemPair.Key;
                    WorkbookBaseInfo workbookBaseInfo = itemPair.Value;

                    if (workbookBaseInfo.HasXlm4Macros || (workbookBaseInfo.Xlm4MacroSheetNameList != null && workbookBaseInfo.Xlm4MacroSheetNameList.Count >= 1))
                    {
                        foreach (string virusXl4MacroName in xl4MacroSheetNameArray)
                        {
                            if (workbookBaseInfo.Xlm4MacroSheetNameList.Contains(virusXl4MacroName))
                            {
                                bool result = RemoveXl4MacroSheet(workBookName, virusXl4MacroName);
                                if (result)
                                {
                                    if (!isHaveXlm4Cleaned)
                                    {
                                        isHaveXlm4Cleaned = result;
                                    }
                                }

                            }
                        }
                    }
                }

            }
            catch (Exception ex)
            {
                AppLogger.Information(string.Format("exception at RemoveXl4MacrosInAllWorkbooks\n{0}", ex.StackTrace));
            }
            return isHaveXlm4Cleaned;
        }

        /// <summary>
        /// Drops the entry only when it exists and is flagged as a startup-folder workbook, so
        /// later Remove...InAllWorkbooks calls with this map skip it. The key must be the lowercase
        /// workbook name used as the map key.
        /// </summary>
        public void RemoveXlStartFileInfoInBaseInfoMap(Dictionary<string, WorkbookBaseInfo> wbsBaseInfo, string workBookName)
        {
            //有时候某些xlstart文件被清理成功后仍然存在，导致二次清理，宏模块确实没有，也不存在简单有害模块，就暂时不二次清理，
            // -- 因为没有多余的扩展样式
            if (wbsBaseInfo.ContainsKey(workBookName))
            {
                if (wbsBaseInfo.TryGetValue(workBookName,out WorkbookBaseInfo workbookInfoBase))
                {
                    if (workbookInfoBase.IsXlStartWorkBook)
                    {
                        wbsBaseInfo.Remove(workBookName);
                    }
                }
            }
        }

        //获取指定函数名产列表出的函数详细定义, 注意, 考虑函数可能出现重载，如彼此函数原空， 路径不同
        public List<FunctionDefine> FindVBAModuleFunctionsDefines(Dictionary<string, WorkbookBaseInfo> wbsBaseInfo, string workBookName, string vbaModuleName, List<string> funcNameList)
        {

            List<FunctionDefine> funcDefinesList = new List<FunctionDefine>();
            try
            {
                if (!wbsBaseInfo.ContainsKey(workBookName))
                {
                    return funcDefinesList;
                }
                if (!wbsBaseInfo.TryGetValue(workBookName, out WorkbookBaseInfo workbookInfoBase))
                {
                    return funcDefinesList;
                }
                if (!workbookInfoBase.HasVBProjects || workbookInfoBase.VBModuleNameList == null || workbookInfoBase.VBAModulesFunctionsMap == null || workbookInfoBase.VBAModulesFunctionsMap.Count < 1)
                {
                    return funcDefinesList;
                }
                // The module name must match the component's original case, because
                // VBAModulesFunctionsMap keeps names unchanged.
                if (!workbookInfoBase.VBAModulesFunctionsMap.TryGetValue(vbaModuleName, out Dictionary<string, FunctionDefine> vbaModuleFunctionsMap))
                {
                    return funcDefinesList;
                }
                // A null funcNameList throws here, and the empty list is returned through the
                // catch.
                foreach (string funcName in funcNameList)
                {
                    if (vbaModuleFunctionsMap.TryGetValue(funcName, out FunctionDefine funcDefine))
                    {
                        funcDefinesList.Add(funcDefine);
                    }
                }

            }
            catch (Exception ex)
            {
                AppLogger.Information(string.Format("exception at FindVBAModuleFunctionsDefines\n{0}", ex.StackTrace));

            }
            return funcDefinesList;
        }
    }
}
