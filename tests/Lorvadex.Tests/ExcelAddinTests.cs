/*
 * Runs ThisAddIn and its scanner against ApplicationClass workbooks whose contents are written as
 * line-based text: modules, sheets, macro sheets with cell formulas, names and an OnSheetActivate
 * hook. Host builds each scene. It writes any startup files into a fresh XLSTART folder and opens
 * them before the add-in is created. The add-in's VbaWarningLevel decides the mode: 1 cleans
 * inside the workbooks, 2 goes through the engine. Each reported virus is recorded in Found with "
 * cleaned" appended when IsCleaned, and the tests then check what is left in the workbooks and the
 * startup folder.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using AlbeDor;
using Microsoft.Office.Interop.Excel;
using Microsoft.Vbe.Interop;
using TelmeVex;
using TelmeVex.CoreAPI;
using TelmeVex.Immunitys;
using Xunit;

namespace Lorvadex.Tests
{
    public class ExcelAddinTests
    {
        /// <summary>
        /// An Auto_Open that hooks OnSheetActivate to results.xls!ck_files, with the hook also set
        /// directly. The first test expects it to be reported as MSExcel.Laroux.gen.
        /// </summary>
        private const string Results = "module RESULTS std\nSub Auto_Open()\n  Application.OnSheetActivate = \"results.xls!ck_files\"\nEnd Sub\nSub ck_files()\nEnd Sub\nend module\nonsheetactivate results.xls!ck_files";
        /// <summary>
        /// An ordinary sheet and module that must come through every scan unchanged.
        /// </summary>
        private const string Harmless = "sheet Sheet1\nmodule Module1 std\nOption Explicit\n\nSub Hello()\n  MsgBox \"hi\"\nEnd Sub\nend module";
        /// <summary>
        /// A document module with the Ver property and procedures that the tests expect to be
        /// reported as PatchTaobao.
        /// </summary>
        private const string PatchTaobao = "module ThisWorkbook document\nProperty Get Ver()\nEnd Property\nProperty Let Ver(v)\nEnd Property\nSub OfficeCheck()\nEnd Sub\nSub runtimer()\nEnd Sub\nSub p2d()\nEnd Sub\nSub d2p(): End Sub\nend module";
        /// <summary>
        /// Macro sheet Sheet2 holds a chain of formulas. TrashSheet adds a workbook-level
        /// Auto_Activate name pointing at its first cell.
        /// </summary>
        private const string TrashMacroSheet = "macrosheet Sheet2\ncell 1 1 =ERROR(FALSE)\ncell 2 1 =GOTO(A4)\ncell 3 1 =RUN(\"x\")\ncell 4 1 =FILE.CLOSE(FALSE)\ncell 5 1 =RETURN()";
        private const string TrashSheet = TrashMacroSheet + "\nname Auto_Activate Sheet2!$A$1";

        private class Host
        {
            public ApplicationClass App;
            public ThisAddIn Addin;
            public string Dir;
            public List<string> Found = new List<string>();

            public Workbook Open(string name, string content)
            {
                string file = Path.Combine(Dir, name);
                // Literal backslash-n pairs are turned into newlines, so content may use either
                // form.
                File.WriteAllText(file, content.Replace("\\n", "\n"));
                return App.Workbooks.Open(file);
            }

            /// <summary>
            /// The startup and shutdown handlers run back to back, so whatever either does to the
            /// open workbooks is done when Start returns.
            /// </summary>
            public void Start()
            {
                Addin.ThisAddIn_Startup(App, EventArgs.Empty);
                Addin.ThisAddIn_Shutdown(App, EventArgs.Empty);
            }
        }

        /// <summary>A stand-in Excel with the given startup files open and the add-in built, not yet started.</summary>
        private static Host NewHost(int vbaLevel, params (string name, string content)[] startupFiles)
        {
            var host = new Host { Dir = TestEnv.NewDir(), App = new ApplicationClass() };
            host.App.StartupPath = Directory.CreateDirectory(Path.Combine(host.Dir, "XLSTART")).FullName;
            foreach (var (name, content) in startupFiles)
            {
                File.WriteAllText(Path.Combine(host.App.StartupPath, name), content);
                host.App.Workbooks.Open(Path.Combine(host.App.StartupPath, name));
            }
            host.Addin = new ThisAddIn(host.App);
            // Set after construction, so vbaLevel overrides whatever level the context read from
            // the registry.
            host.Addin.BaseCtx.VbaWarningLevel = vbaLevel;
            host.Addin.Addin.ScanVirusDoneEvent += (s, e) => host.Found.Add(e.VirusName + (e.IsCleaned ? " cleaned" : ""));
            return host;
        }

        private static string[] ModuleNames(Workbook wb) => wb.VBProject.VBComponents.Cast<VBComponent>().Select(c => c.Name).ToArray();

        [Fact]
        public void StartScansTheStartupFilesAndEachWorkbookThatOpens()
        {
            using (var key = Microsoft.Win32.Registry.CurrentUser.CreateSubKey(@"Software\Microsoft\Office\16.0\Excel\Security"))
                key.SetValue("VBAWarnings", 1);
            // NewHost's level 0 is replaced by a second ThisAddIn built after VBAWarnings 1 was
            // written for Excel 16.0. The event is subscribed again on the new add-in, and its
            // level is expected to come from the registry.
            var host = NewHost(0, ("results.xls", Results));
            host.Addin = new ThisAddIn(host.App);
            host.Addin.Addin.ScanVirusDoneEvent += (s, e) => host.Found.Add(e.VirusName + (e.IsCleaned ? " cleaned" : ""));
            Assert.Equal(1, host.Addin.BaseCtx.VbaWarningLevel);
            // Startup alone is expected to deal with results.xls from the startup folder: report
            // it, delete the file, clear the hook and set the status bar.
            host.Addin.ThisAddIn_Startup(host.App, EventArgs.Empty);
            Assert.Equal(new[] { "MSExcel.Laroux.gen cleaned" }, host.Found);
            Assert.False(File.Exists(Path.Combine(host.App.StartupPath, "results.xls")));
            Assert.Equal("", host.App.OnSheetActivate);
            Assert.Equal("清除完毕", host.App.StatusBar);

            // Workbooks opened after startup are expected to be handled by the time shutdown
            // returns. The harmless one keeps Module1. The other, looked up by its lower-case
            // name, loses its modules, macro sheet and names, adding exactly one report.
            var harmless = host.Open("Harmless.xlsm", Harmless);
            host.Open("Todole.xls", "macrosheet Macro1\ncell 1 1 =ALERT(1)\nname Auto_Activate Macro1!$A$1\nmodule todole std\nSub todole()\nEnd Sub\nend module");
            host.Addin.ThisAddIn_Shutdown(host.App, EventArgs.Empty);
            Assert.Equal("MSExcel.Todole.gen cleaned", host.Found.Last());
            Assert.Equal(2, host.Found.Count);
            Assert.Equal(new[] { "Module1" }, ModuleNames(harmless));
            var todole = host.App.Workbooks["todole.xls"];
            Assert.Empty(ModuleNames(todole));
            Assert.Equal(0, todole.Excel4MacroSheets.Count);
            Assert.Equal(0, todole.Names.Count);
        }

        [Theory]
        [InlineData("Copymod.xls", "macrosheet Macro2\ncell 1 1 =ALERT(1)\nmodule copymod std\nSub copymod()\nEnd Sub\nend module", "MSExcel.CopyMod.gen cleaned", VirusIDS.MsexcelCopyModGen)]
        [InlineData("Trash.xls", "sheet Sheet1\n" + TrashSheet, "MSExcel.CopyMod_Trash.gen cleaned", VirusIDS.MsexcelCopymodTrashGen)]
        [InlineData("SheetOnly.xls", "sheet Sheet1\n" + TrashMacroSheet, "MSExcel.CopyMod_Trash.gen cleaned", VirusIDS.MsexcelCopymodTrashGen)]
        [InlineData("Book.xlsm", PatchTaobao, "MSExcel.PatchTaobao.gen cleaned", VirusIDS.MsexcelPatchtaobaoGen)]
        [InlineData("Hook.xls", "sheet Sheet1\nonsheetactivate mypersonnel.xls!allocated", "MSExcel.KangaTang.gen cleaned", VirusIDS.MsexcelKangatangGen)]
        public void VbaModeFindsAndCleansEachVirusInTheActiveWorkbook(string name, string content, string expected, VirusIDS id)
        {
            // Both startup files exist in every case. One of the two is expected to be removed for
            // PatchTaobao and KangaTang, leaving 1, and neither for the others, leaving 2.
            var host = NewHost(1, ("accelerate.xls", "sheet Sheet1"), ("mypersonnel.xls", "sheet Sheet1"));
            var wb = host.Open(name, content);
            // The scanner is called directly, without starting the add-in.
            var result = new ImmunitysScanClean(host.Addin.BaseCtx).ScanCleanVirus();
            Assert.Equal(expected, result.VirusName + (result.Cleaned ? " cleaned" : ""));
            Assert.Equal(id, result.VirusID);
            // No component may keep any code lines, no names may remain, and Sheet2 is gone; for
            // contents without a Sheet2 that last check holds trivially.
            Assert.Empty(wb.VBProject.VBComponents.Cast<VBComponent>().Where(c => c.CodeModule.CountOfLines > 0));
            Assert.Equal(0, wb.Names.Count);
            Assert.DoesNotContain(wb.Sheets.Cast<Worksheet>(), s => s.Name == "Sheet2");
            Assert.Equal(expected.Contains("PatchTaobao") ? 1 : expected.Contains("KangaTang") ? 1 : 2, Directory.GetFiles(host.App.StartupPath).Length);
            Assert.Equal("", host.App.OnSheetActivate);
        }

        [Fact]
        public void VbaModeRemovesKnownStartupFilesAndAutoRunNamesOfOtherWorkbooks()
        {
            var host = NewHost(1, ("k4.xls", "sheet Sheet1"));
            host.Start();
            Assert.Equal(new[] { "MSExcel.Todole.gen cleaned" }, host.Found);
            Assert.Empty(Directory.GetFiles(host.App.StartupPath));

            host = NewHost(1);
            // Both the workbook-level and the sheet-level Auto_Activate names are expected to go
            // with a single report, and the harmless workbook adds nothing.
            var named = host.Open("Named.xls", "sheet Sheet1\nname Auto_Activate Sheet1!$A$1\nname Sheet1!Auto_Activate Sheet1!$B$1");
            host.Open("Harmless.xlsm", Harmless);
            host.Start();
            Assert.Equal(new[] { "MSExcel.Generals_Trash.gen cleaned" }, host.Found);
            Assert.Equal(0, named.Names.Count);
        }

        [Fact]
        public void EngineModeCleansAMarkedWorkbookThroughTheEngineAndReopensIt()
        {
            // At level 2 the marked workbook is cleaned through the engine. It is expected to be
            // reopened as Infected.xlsx while the .xlsm on disk loses the marker. The clean
            // workbook stays open as it was, in the same order.
            var host = NewHost(2);
            host.Open("Clean.xlsm", Harmless);
            host.Open("Infected.xlsm", "module Module1 std\nSub A()\n  ' LORVADEX-TEST-MACRO-VIRUS\nEnd Sub\nend module");
            host.Start();
            Assert.Equal(new[] { "Macro.Test.Marker cleaned" }, host.Found);
            Assert.Equal(new[] { "Clean.xlsm", "Infected.xlsx" }, host.App.Workbooks.Cast<Workbook>().Select(w => w.Name));
            Assert.DoesNotContain("LORVADEX-TEST-MACRO-VIRUS", File.ReadAllText(Path.Combine(host.Dir, "Infected.xlsm")));
        }

        [Fact]
        public void GreyMacrosInfoDescribesAnUnknownStartupWorkbookWithMacros()
        {
            var host = NewHost(1, ("personal.xlsb", Harmless.Replace("\\n", "\n")), ("plain.xls", "sheet Sheet1"));
            var scanner = new ImmunitysScanClean(host.Addin.BaseCtx);
            // The grey info is empty before ScanCleanVirus and describes personal.xlsb after it,
            // so the scan is what fills it. personal.xlsb has macros but no known virus, and
            // plain.xls has no macros and is not picked.
            Assert.Equal("", scanner.GetWorkbooksGreyMacrosInfo().WBName);
            Assert.Equal(VirusIDS.Notavirus, scanner.ScanCleanVirus().VirusID);
            var grey = scanner.GetWorkbooksGreyMacrosInfo();
            Assert.Equal("personal.xlsb", grey.WBName);
            Assert.True(grey.HasVBProjects);
            Assert.Equal(1, grey.VBALevel);
            Assert.True(grey.VBAModulesFunctionsMap["Module1"].ContainsKey("Hello"));
        }

        [Fact]
        public void CoreApisMapProceduresAndRemoveStartupFilesNamesAndMacroSheets()
        {
            var host = NewHost(1, ("start.xls", "sheet Sheet1"));
            // Lengths traced from this text: First is 3 (Sub line, body, End Sub), without the
            // blank line after Dim x. Second is 5, counting the blank line and the ' note comment
            // above it. Third is one key whose prototype is the later Property Let, and Last is a
            // one-line Sub.
            host.Open("Code.xlsm", "module Module1 std\nOption Explicit\nDim x\n\nSub First()\n  x = 1\nEnd Sub\n\n' note\nPrivate Function Second(a)\n  Second = a\nEnd Function\nPublic Property Get Third()\nEnd Property\nPublic Property Let Third(v)\nEnd Property\nSub Last(): End Sub\nend module\n" + TrashSheet);
            var api = new CoreAPIs(host.App, host.Addin.BaseCtx);
            var info = api.GetWorkBooksBaseInfo();
            // Keys of the info map are lower-case workbook names.
            var procs = info["code.xlsm"].VBAModulesFunctionsMap["Module1"];
            Assert.Equal(new[] { "First", "Second", "Third", "Last" }, procs.Keys);
            Assert.Equal(new[] { 3, 5 }, new[] { procs["First"].FuncLength, procs["Second"].FuncLength });
            Assert.Equal(new[] { "Sub First()", "Private Function Second(a)", "Public Property Let Third(v)", "Sub Last(): End Sub" }, procs.Values.Select(p => p.FuncProtoType));
            Assert.True(info["start.xls"].IsXlStartWorkBook);
            Assert.Equal(new[] { "Sheet2" }, info["code.xlsm"].Xlm4MacroSheetNameList);

            // Code.xlsm has no ordinary sheet, so removing Sheet2 leaves 0 sheets. A macro sheet
            // name that no workbook has makes the call return false.
            Assert.True(api.RemoveLabelsInAllWorkbooks(info, new[] { "Auto_Activate" }));
            Assert.True(api.RemoveXl4MacrosInAllWorkbooks(info, new[] { "Sheet2" }));
            Assert.False(api.RemoveXl4MacrosInAllWorkbooks(info, new[] { "Missing" }));
            var code = host.App.Workbooks["Code.xlsm"];
            Assert.Equal(0, code.Names.Count);
            Assert.Equal(0, code.Sheets.Count);

            // The name is passed as Start.xls for the file start.xls, so the match is expected to
            // ignore case. The workbook is closed as well, since it can no longer be found by
            // name.
            Assert.True(api.RemoveXlStartFile(host.App.StartupPath, "Start.xls"));
            Assert.False(File.Exists(Path.Combine(host.App.StartupPath, "start.xls")));
            Assert.Null(api.GetWorkBookByName("start.xls"));
            // code.xlsm is not a startup workbook, so the second call leaves its entry in place.
            api.RemoveXlStartFileInfoInBaseInfoMap(info, "start.xls");
            api.RemoveXlStartFileInfoInBaseInfoMap(info, "code.xlsm");
            Assert.Equal(new[] { "code.xlsm" }, info.Keys);
        }
    }
}
