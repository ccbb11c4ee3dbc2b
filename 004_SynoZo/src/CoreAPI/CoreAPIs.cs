/*
 * Scans the macro projects of the documents open in one Word instance, looks for text signatures
 * in their VBA modules, and removes flagged modules. GetDocumentsBaseInfo first builds a map keyed
 * by lowercased document name, holding each document's code-bearing module names and a per-module
 * table of procedure definitions. FindSignsInDocuments then searches every listed module of every
 * mapped document, reopening the live code module by name, and returns one MatchedSignature per
 * module with at least one hit. RemoveVBAVirusInDocuments takes those matches, groups them by
 * document and deletes the named standard modules; RemoveVBAVirusInNormalTemplate deletes every
 * standard module in the Normal template. All Word and VBA calls go through COM, and most methods
 * catch their exceptions, log them and return a default value.
 */
using Microsoft.Office.Interop.Word;
using Microsoft.Vbe.Interop;
using AlbeDor;
using Serilog;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;

using MsWord = Microsoft.Office.Interop.Word;

namespace SynoZo.CoreAPI
{
    public partial class CoreAPIs
    {
        private readonly MsWord.Application mThisApp;
        private readonly ILogger AppLogger;
        private readonly AppBaseCtx BaseCtx;
        private readonly string normalTemplatePath;

        public CoreAPIs(MsWord.Application app, AppBaseCtx baseCtx)
        {
            mThisApp = app;
            BaseCtx = baseCtx;
            if (BaseCtx == null) 
            {
                Console.WriteLine("CoreAPIs: BaseCtx is null");
            }
            AppLogger = baseCtx.AppLogger;
            // The Normal template path is read once here, so later calls to GetNormalTemplatePath
            // return this value even if Word's template changes afterwards.
            normalTemplatePath = mThisApp.NormalTemplate.FullName;
        }

        public string GetNormalTemplatePath()
        {
            return normalTemplatePath;
        }

        /// <summary>
        /// Returns true only for a non-empty name that resolves to an open document whose
        /// HasVBProject is set. With filterExt, the lowercased extension must also pass
        /// Common.IsMacroDocumentWorkBook, or the result is false. Any exception is logged and
        /// gives false.
        /// </summary>
        public bool IsNamedDocumentHasMacros(string docName, bool filterExt)
        {
            bool retValue = false;
            Document item = null;
            try
            {
                if (string.IsNullOrEmpty(docName))
                {
                    return retValue;
                }
                item = GetDocumentByName(docName);
                if (item != null)
                {
                    if (string.IsNullOrEmpty(item.Name)) { return retValue; }
                    if(filterExt && !Common.IsMacroDocumentWorkBook(Path.GetExtension(item.Name.ToLower())))
                    {
                        return retValue;
                    }
                    retValue = item.HasVBProject;
                }
            }
            catch (Exception ex)
            {
                AppLogger.Error(ex, "IsNamedDocumentHasMacros: {0}", docName);
            }
            return retValue;
        }

        /// <summary>
        /// Returns true once the walk over all open documents finishes, even when the map stays
        /// empty; false only if the walk itself throws. Each document's own failures are swallowed
        /// so that one bad document does not stop the others.
        /// </summary>
        public bool GetDocumentsBaseInfo(out Dictionary<string, DocumentBaseInfo> retBaseInfo)
        {
            bool retValue = false;
            retBaseInfo = new Dictionary<string, DocumentBaseInfo>();
            try
            {
                foreach (Document item in this.mThisApp.Documents)
                {
                    try
                    {
                        if (item == null) { continue; }
                        // The lowercased name is the map key and DocName. Two open documents whose
                        // names differ only in case share one key, and the later one overwrites
                        // the earlier.
                        string docName = item.Name.ToLower();
                        // The extension filter keeps only documents whose extension
                        // Common.IsMacroDocumentWorkBook accepts.
                        if (!IsNamedDocumentHasMacros(docName, true))
                        {
                            continue;
                        }
                        DocumentBaseInfo temp = new DocumentBaseInfo
                        {
                            DocName = docName,
                            DocFilePath = item.FullName,
                            HasVBProjects = item.HasVBProject,
                            VBModuleNameList = GetHasCodeVBAModules(item),
                            VBAModulesFunctionsMap = GetVBACodeDefines(item)
                        };
                        retBaseInfo[docName] = temp;
                    }
                    catch (Exception) { }
                }
                retValue = true;
            }
            catch (Exception ex)
            {
                AppLogger.Error(ex, "exception at: GetDocumentsBaseInfo");
            }
            return retValue;
        }

        /// <summary>
        /// Returns true when no exception occurs, including when no document has that name. Alerts
        /// are turned off so that closing without saving does not raise a prompt, and they are set
        /// back to wdAlertsAll afterwards regardless of the level they had before.
        /// </summary>
        public bool CloseDocument(string documentName)
        {
            bool retValue = false;
            Document item = null;
            try
            {
                mThisApp.DisplayAlerts = WdAlertLevel.wdAlertsNone;
                item = GetDocumentByName(documentName);
                if (item != null)
                {
                    item.Close(false);
                }

                retValue = true;
            }
            catch (Exception)
            {
                AppLogger.Error("exception at: CloseDocument");
            }
            finally
            {
                if (item != null && Marshal.IsComObject(item))
                {
                    // Releasing the runtime callable wrapper drops this process's reference to the
                    // closed document at once, rather than when the wrapper is finalized.
                    Marshal.ReleaseComObject(item);
                }
            }
            // In case closing document failed, make best effort to continue.
            GC.Collect();
            // Waiting for finalizers lets any other unreferenced COM wrappers release their
            // objects before alerts are turned back on.
            GC.WaitForPendingFinalizers();
            mThisApp.DisplayAlerts = WdAlertLevel.wdAlertsAll;
            return retValue;
        }

        private Dictionary<string, FunctionDefine> ParseVBComponentFuncDefines(VBComponent itemVBcm)
        {
            Dictionary<string, FunctionDefine> retValue= null;
            CodeModule codeModule = null;
            try
            {
                if (string.IsNullOrEmpty(itemVBcm?.Name))
                {
                    AppLogger.Debug("skip no vba module name code\n");
                    return null;
                }
                codeModule = itemVBcm.CodeModule;
                if (codeModule.CountOfLines < 5) 
                {
                    AppLogger.Debug($"skip mini limit code module, module={itemVBcm.Name}, length={codeModule.CountOfLines}");
                    return null;
                }
                int allCodeCount = codeModule.CountOfLines;
                int declarationLinesCount = codeModule.CountOfDeclarationLines;
                // Example: 7 lines with 5 declaration lines leaves 2, so the module counts as
                // having no procedures and is skipped.
                if ((allCodeCount - declarationLinesCount) <= 2)
                {
                    AppLogger.Debug($"skip no functions module, module={itemVBcm.Name}, length={codeModule.CountOfLines}");
                    return null;
                }
                AppLogger.Debug($"get functions define info, module={itemVBcm.Name}, length={codeModule.CountOfLines}");
                retValue = GetModuleVBAFunctionsDefines(codeModule, allCodeCount, declarationLinesCount+1);
            }
            catch (Exception ex)
            {
                AppLogger.Error(ex, "parse vb component failed");
            }
            return retValue;
        }

        /// <summary>
        /// Keys are component names in their original case. Only components with at least one
        /// parsed procedure get an entry, so the map can be empty for a document that has a
        /// project.
        /// </summary>
        private Dictionary<string, Dictionary<string, FunctionDefine>> GetVBACodeDefines(Document dc)
        {
            Dictionary<string, Dictionary<string, FunctionDefine>> retValue = new Dictionary<string, Dictionary<string, FunctionDefine>>();
            VBComponents arrayVBComponent = null;
            try
            {
                if (!IsNamedDocumentHasMacros(dc?.Name, false))
                {
                    AppLogger.Debug("skip no vbproject document: " + dc?.Name);
                    return retValue;
                }
                arrayVBComponent = dc.VBProject.VBComponents;
                foreach (VBComponent itemVBcm in arrayVBComponent)
                {
                    Dictionary<string, FunctionDefine> tempDefine = ParseVBComponentFuncDefines(itemVBcm);
                    if(tempDefine != null && tempDefine.Count > 0 )
                    {
                        // Add throws on a repeated key; the catch then ends the loop, and the
                        // entries added so far are returned.
                        retValue.Add(itemVBcm.Name, tempDefine);
                    }
                }
            }
            catch (Exception ex)
            {
                AppLogger.Debug("exception  at GetVBACodeDefines \n" + ex.ToString());
            }
            return retValue;
        }

        /// <summary>
        /// Walks the module from startLine, asking which procedure each line belongs to. When a
        /// line is outside any procedure it moves on one line; otherwise it records that procedure
        /// and jumps ahead by the procedure's line count. If an exception stops the walk, the
        /// entries gathered so far are still returned.
        /// </summary>
        private Dictionary<string, FunctionDefine> GetModuleVBAFunctionsDefines(CodeModule module, int codeLength, int startLine)
        {
            Dictionary<string, FunctionDefine> codeDefines = new Dictionary<string, FunctionDefine>();
            try
            {
                int codeIndex = startLine;
                // Lines are numbered from 1; the last line is codeLength.
                while (codeIndex <= codeLength)
                {
                    // get_ProcOfLine also reports the procedure kind (Sub/Function or a Property
                    // Get, Let or Set), and that kind must be passed to the count and body-line
                    // calls below.
                    string procName = module.get_ProcOfLine(codeIndex, out vbext_ProcKind kind);
                    if (procName == "")
                    {
                        codeIndex++;
                        continue;
                    }
                    int procLineCount = module.get_ProcCountLines(procName, kind);
                    // The procedure's declaration line is its prototype.
                    string protoType = module.Lines[module.get_ProcBodyLine(procName, kind), 1];
                    // A Property Get and Let pair shares one name; the later one is kept.
                    codeDefines[procName] = new FunctionDefine { FuncName = procName, FuncLength = procLineCount, 
                        HasChineseChars = Common.HasChinese(procName), FuncProtoType = protoType };
                    codeIndex += procLineCount;
                }
            }
            catch (Exception ex)
            {
                AppLogger.Debug("exception  at GetModuleVBAFunctionsDefines \n" + ex.ToString());
            }
            return codeDefines;
        }

        /// <summary>
        /// Lists the lowercased names of every component that has at least one line of code,
        /// whatever its type, so document and class modules can appear beside standard modules.
        /// </summary>
        private List<string> GetHasCodeVBAModules(Document dc)
        {
            List<string> hasVBAModules = new List<string>();
            VBComponents arrayVBComponent = null;
            try
            {
                if (!dc.HasVBProject || string.IsNullOrEmpty(dc.Name))
                {
                    AppLogger.Debug("skip no vbproject document: " + dc.Name);
                    return hasVBAModules;
                }
                arrayVBComponent = dc.VBProject.VBComponents;
                foreach (VBComponent itemVBcm in arrayVBComponent)
                {
                    if (!string.IsNullOrEmpty(itemVBcm.Name)) { 
                        if (itemVBcm.CodeModule.CountOfLines > 0) 
                        {
                            hasVBAModules.Add(itemVBcm.Name.ToLower());
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                AppLogger.Debug("exception  at GetHasCodeVBAModules \n" + ex.ToString());
            }
            return hasVBAModules;
        }

        /// <summary>
        /// Matches names case-insensitively and returns the first match; returns null if none
        /// matches or if walking the project throws.
        /// </summary>
        public VBComponent GetVBComponentByName(Document dc, string componentName)
        {
            VBComponent retValue = null;
            string moduleName = componentName.ToLower();
            try
            {
                foreach (VBComponent vBComponent in dc.VBProject.VBComponents)
                {
                    if(vBComponent != null &&  vBComponent.Name.ToLower() == moduleName)
                    {
                        retValue = vBComponent;
                        break;
                    }
                }
            }
            catch (Exception)
            {
                retValue = null;
            }
            return retValue;
        }

        /// <summary>
        /// With vbaModuleList null, every standard module in the collection is removed, as
        /// RemoveVBAVirusInNormalTemplate relies on. Otherwise a component is removed only when its
        /// lowercased name is in the list, so list entries must be lowercase to match. Returns true
        /// if at least one module was removed, even if a later removal throws.
        /// </summary>
        private bool CleanVBAModulesInVBComponents(VBComponents allVBcms, List<string> vbaModuleList = null)
        {
            bool retValue = false;
            try
            {
                if (allVBcms == null) { return retValue; }
                // The loop walks a copy of the collection, so removing a component cannot make
                // the walk skip or fail on the ones after it.
                foreach (VBComponent itemVBcm in allVBcms.Cast<VBComponent>().ToList())
                {
                    if (itemVBcm == null || string.IsNullOrEmpty(itemVBcm.Name)) { continue; }
                    if (vbaModuleList != null && !vbaModuleList.Contains(itemVBcm.Name.ToLower())) {
                        continue;
                    }
                    if (itemVBcm.Type == vbext_ComponentType.vbext_ct_StdModule)
                    {
                        // Only standard modules are removed, and only their removal counts as
                        // cleaned. Class, form and document modules stay in the project.
                        allVBcms.Remove(itemVBcm);
                        retValue = true;
                    }
                }
            }
            catch (Exception ex)
            {
                AppLogger.Error(ex, "remove vba modules failed.");
            }
            return retValue;
        }

        /// <summary>
        /// Returns false when the document is not open, has no reachable component collection, or
        /// loses no standard module from the list.
        /// </summary>
        private bool RemoveVBAModule(string docName, List<string> vbaModuleNameList)
        {
            bool retValue = false;
            try
            {
                Document documentVBA = GetDocumentByName(docName);
                if (documentVBA == null) { return retValue; }
                if(CleanVBAModulesInVBComponents(documentVBA.VBProject?.VBComponents, vbaModuleNameList))
                {
                    retValue = true;
                }
            }
            catch (Exception ex)
            {
                AppLogger.Error(ex, "cleandelete vbamodule failed, document=" + docName);
            }
            return retValue;
        }

        /// <summary>
        /// Returns true if at least one document lost a module. A document that appears in several
        /// matches is cleaned in one call, with all of its flagged module names.
        /// </summary>
        public bool RemoveVBAVirusInDocuments(List<MatchedSignature> hasVirusInfoList)
        {
            bool retValue = false;
            try
            {
                if(hasVirusInfoList == null || hasVirusInfoList.Count<1) { return retValue; }

                // 1.group vba modules with document file path
                Dictionary<string, List<string>> docsVBAModuleNames = new Dictionary<string, List<string>>();
                foreach (MatchedSignature itemMatchedResult in hasVirusInfoList)
                {
                    string matchedDocName = itemMatchedResult.DocName;
                    string vbaModuleName=itemMatchedResult.VBAModuleName;
                    if (docsVBAModuleNames.ContainsKey(matchedDocName))
                    {
                        // A module matched twice is listed twice, which is harmless because the
                        // cleaning step only tests whether a name is in the list.
                        docsVBAModuleNames[matchedDocName].Add(vbaModuleName);
                    }
                    else
                    {
                        docsVBAModuleNames.Add(matchedDocName, new List<string>() { vbaModuleName });
                    }
                }

                // 2.clean documents thes vba moudles.
                foreach (KeyValuePair<string,List<string>> itemPair in docsVBAModuleNames)
                {
                    string docName = itemPair.Key;
                    List<string> itemPairVal = itemPair.Value;
                    if (RemoveVBAModule(docName, itemPairVal))
                    {
                        retValue= true;
                    }
                }
            }
            catch (Exception ex)
            {
                AppLogger.Information("exception at RemoveVBAVirusInDocuments\n" + ex.StackTrace);
            }
            return retValue;
        }

        /// <summary>
        /// Returns the definitions for the requested procedure names, in the order of funcNameList,
        /// skipping names the module does not define. The module name is looked up exactly as
        /// given, against keys that keep the project's original casing. A missing document, a
        /// document without parsed definitions or an unknown module gives an empty list.
        /// </summary>
        public List<FunctionDefine> FindVBAModuleFunctionsDefines(
            Dictionary<string, DocumentBaseInfo> docsBaseInfoMap, string docName, String vbaModuleName,
            List<string> funcNameList)
        {
            List<FunctionDefine> retValue = new List<FunctionDefine>();
            try
            {
                if (!docsBaseInfoMap.ContainsKey(docName)) { 
                    return retValue;
                }
                if (!docsBaseInfoMap.TryGetValue(docName, out DocumentBaseInfo itemBaseInfo)) { return retValue; }
                if (!itemBaseInfo.HasVBProjects|| itemBaseInfo.VBModuleNameList == null || itemBaseInfo.VBAModulesFunctionsMap == null || itemBaseInfo.VBAModulesFunctionsMap.Count<1) {
                    return retValue; 
                }
                if (!itemBaseInfo.VBAModulesFunctionsMap.TryGetValue(vbaModuleName, out Dictionary<string, FunctionDefine> moduleFunctions)) { return retValue; }

                foreach (string itemFuncName in funcNameList)
                {
                    if (moduleFunctions.TryGetValue(itemFuncName, out FunctionDefine temp))
                    {
                        retValue.Add(temp);
                    }
                }
            }
            catch (Exception ex)
            {
                AppLogger.Information($"exception at FindVBAModuleFunctionsDefines\n{ex.StackTrace}");
            }
            return retValue;
        }

        /// <summary>
        /// Returns one flag per signature, in the order of signsList. Example: signatures [a, b, c]
        /// with only b present give [false, true, false]. An empty list means the module could not
        /// be searched or is shorter than 5 lines, and callers skip that module.
        /// </summary>
        public List<bool> FindSignsInVBAModule(DocumentBaseInfo itemBaseInfo, string vbaModuleName, List<string> signsList)
        {
            List<bool> foundResult = new List<bool>();
            try
            {
                if (!itemBaseInfo.HasVBProjects || itemBaseInfo.VBModuleNameList == null) { 
                    return foundResult; 
                }
                Document navigateDoc = this.GetDocumentByName(itemBaseInfo.DocName);
                if (navigateDoc == null || !navigateDoc.HasVBProject) {
                    return foundResult;
                }
                VBComponents allVBcms;
                CodeModule foundModuleCode = null;
                allVBcms = navigateDoc.VBProject.VBComponents;
                foreach (VBComponent vBComponent in allVBcms)
                {
                    // vbaModuleName is compared against the lowercased component name, so it must
                    // already be lowercase, as the names from GetHasCodeVBAModules are.
                    if( vBComponent!=null && vBComponent.Name.ToLower() == vbaModuleName)
                    {
                        foundModuleCode = vBComponent.CodeModule;
                        break;
                    }
                }
                int allCodeCount = foundModuleCode.CountOfLines;
                if(allCodeCount < 5){ return foundResult; }
                foreach (string itemString in signsList)
                {
                    bool beFound = false;
                    // Find writes the match position back into these ref variables, so they are
                    // reset for each signature to search the whole module again.
                    int iFoundModuleCodeStartLine = 1;
                    int iFoundModuleCodeStartCol = 1;
                    int iFoundModuleCodeEndLine = allCodeCount;
                    // An end column of -1 is the end of the last line.
                    int iFoundModuleCodeEndCol = -1;
                    // The three false flags ask for a plain substring search that ignores case and
                    // whole-word boundaries.
                    if (foundModuleCode.Find(itemString, ref iFoundModuleCodeStartLine, ref iFoundModuleCodeStartCol,
                        ref iFoundModuleCodeEndLine, ref iFoundModuleCodeEndCol, false, false, false))
                    {
                        beFound = true;
                    }
                    foundResult.Add(beFound);
                }
            }
            catch (Exception ex)
            {
                AppLogger.Information(ex, "find signs failed.");
            }
            return foundResult;
        }

        /// <summary>
        /// Returns true whenever the map is non-empty, whether or not anything matched; false only
        /// for a null or empty map. Failures inside one document are logged and the loop goes on to
        /// the next document.
        /// </summary>
        public bool FindSignsInDocuments(
            Dictionary<string, DocumentBaseInfo> docsBaseInfoMap, List<string> signsList,
            out List<MatchedSignature> outMatchedResult)
        {
            bool retValue = false;
            outMatchedResult = new List<MatchedSignature>();
            if (docsBaseInfoMap == null || docsBaseInfoMap.Count < 1)
            {
                return retValue;
            }

            foreach (KeyValuePair<string, DocumentBaseInfo> itemPair in docsBaseInfoMap)
            {
                try
                {
                    DocumentBaseInfo itemDocBaseInfo = itemPair.Value;
                    // The document is checked again because it may have been closed or lost its
                    // project since the map was built.
                    if(!IsNamedDocumentHasMacros(itemDocBaseInfo.DocName, false))
                    {
                        continue;
                    }
                    foreach (string itemVBAModuleName in itemDocBaseInfo.VBModuleNameList)
                    {
                        List<bool> searchResult = FindSignsInVBAModule(itemDocBaseInfo, itemVBAModuleName, signsList);
                        if (searchResult == null || searchResult.Count < 1) { continue; }
                        // If any sign found, document is infected
                        if (searchResult.Any(x => x))
                        {
                            // MatchResult keeps the full flag list, so callers can tell which
                            // signatures in signsList hit this module.
                            outMatchedResult.Add(new MatchedSignature
                            {
                                DocName = itemDocBaseInfo.DocName,
                                VBAModuleName = itemVBAModuleName,
                                MatchResult = searchResult
                            });
                        }
                    }
                }
                catch (Exception ex)
                {
                    AppLogger.Error(ex, "find signs in documents failed.");
                }
            }
            retValue = true;
            return retValue;
        }

        /// <summary>
        /// Removes every standard module from the Normal template's project, with no signature
        /// check. Returns false when the project cannot be reached or no standard module was
        /// removed.
        /// </summary>
        public bool RemoveVBAVirusInNormalTemplate()
        {
            bool retValue = false;
            try
            {
                if (mThisApp?.NormalTemplate?.VBProject == null) { return retValue; }
                retValue = CleanVBAModulesInVBComponents(mThisApp.NormalTemplate.VBProject.VBComponents);
            }
            catch (Exception ex)
            {
                AppLogger.Error(ex, "clean template virus failed.");
            }
            return retValue;
        }


    }
}
