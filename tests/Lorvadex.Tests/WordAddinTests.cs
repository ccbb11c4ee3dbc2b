/*
 * Tests the Word add-in's macro scanning on a Word object model that loads documents and the
 * Normal template from text listing VBA modules, each from a "module Name kind" line to "end
 * module". Every test makes a fresh folder and Normal template through NewWord and opens documents
 * there. It then drives the add-in's startup and shutdown, the ImmunitysScanClean scanner, or
 * CoreAPIs directly, and checks which modules remain.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using AlbeDor;
using Microsoft.Office.Interop.Word;
using Microsoft.Vbe.Interop;
using SynoZo;
using SynoZo.CoreAPI;
using SynoZo.Immunitys;
using Xunit;

namespace Lorvadex.Tests
{
    public class WordAddinTests
    {
        /// <summary>
        /// Spread copies its own code lines into a new Normal template module, and ThisDocument's
        /// open handler calls it. Helper is a class module with a field, a comment and several
        /// procedure forms used by the lookup test.
        /// </summary>
        private const string Infected = "module Spread std\nSub AutoOpen()\n  Dim code As String\n  code = ActiveDocument.VBProject.VBComponents(\"Spread\").CodeModule.Lines(1, 20)\n  NormalTemplate.VBProject.VBComponents.Add(1).CodeModule.AddFromString code\nEnd Sub\nend module\n"
            + "module ThisDocument document\nSub Document_Open()\n  AutoOpen\nEnd Sub\n\nend module\nmodule Helper class\nPrivate x\nSub A()\nEnd Sub\n' note\nProperty Get B()\nEnd Property\nProperty Let B(v)\nEnd Property\nSub C(): End Sub\nend module";
        /// <summary>
        /// Loader imports a module file into the active project from AutoOpen, while Harmless has
        /// one ordinary procedure.
        /// </summary>
        private const string Importer = "module Loader std\nSub AutoOpen()\n  Load ActiveDocument.VBProject\nEnd Sub\n\nSub Load(p): p.VBComponents.Import \"x.bas\": End Sub\nend module";
        private const string Harmless = "module Tools std\nOption Explicit\n\nSub FormatAll()\n  Selection.WholeStory\nEnd Sub\nend module";

        private static (ApplicationClass app, string dir) NewWord()
        {
            string dir = TestEnv.NewDir();
            // The template holds two standard modules with auto macros and a document module, and
            // the tests check which of them survive.
            File.WriteAllText(Path.Combine(dir, "Normal.dotm"), "module NormalMod std\nSub AutoExec()\nEnd Sub\nend module\nmodule NormalMod2 std\nSub AutoNew()\nEnd Sub\nend module\nmodule ThisDocument document\nSub Document_Open()\nEnd Sub\nend module");
            return (new ApplicationClass(Path.Combine(dir, "Normal.dotm")), dir);
        }

        private static Document Open(ApplicationClass app, string dir, string name, string content)
        {
            File.WriteAllText(Path.Combine(dir, name), content);
            return app.Documents.Open(Path.Combine(dir, name));
        }

        /// <summary>
        /// The names come in project order, so the asserts compare both names and order.
        /// </summary>
        private static string[] Modules(VBProject project) => project.VBComponents.Cast<VBComponent>().Select(c => c.Name).ToArray();

        [Fact]
        public void StartScansEachDocumentThatOpensAndCleansTheNormalTemplate()
        {
            var (app, dir) = NewWord();
            var addin = new ThisAddIn(app);
            var found = new List<string>();
            // Each report is recorded as its virus name, with " cleaned" appended when the add-in
            // removed it.
            addin.Addin.ScanVirusDoneEvent += (s, e) => found.Add(e.VirusName + (e.IsCleaned ? " cleaned" : ""));
            addin.ThisAddIn_Startup(app, EventArgs.Empty);
            var harmless = Open(app, dir, "Harmless.docm", Harmless);
            var infected = Open(app, dir, "Infected.DOCM", Infected);
            addin.ThisAddIn_Shutdown(app, EventArgs.Empty);
            // Only the infected document is reported, under the Normal-copy signature. Spread is
            // removed while ThisDocument and Helper stay, and the Normal template keeps only its
            // document module.
            Assert.Equal(new[] { "MSWord.NormalCopy.gen cleaned" }, found);
            Assert.Equal(new[] { "ThisDocument", "Helper" }, Modules(infected.VBProject));
            Assert.Equal(new[] { "Tools" }, Modules(harmless.VBProject));
            Assert.Equal(new[] { "ThisDocument" }, Modules(app.NormalTemplate.VBProject));
        }

        [Fact]
        public void ScannerRemovesTheMatchesOfTwoDocumentsAndReportsTheFirstSignature()
        {
            var (app, dir) = NewWord();
            var importer = Open(app, dir, "a.docm", Importer);
            var spread = Open(app, dir, "b.doc", Infected);
            var ctx = new ThisAddIn(app).BaseCtx;
            var scanner = new ImmunitysScanClean(new CoreAPIs(app, ctx), ctx);
            // With both documents open, the module-import signature is reported, yet both are
            // cleaned: Loader is removed entirely and only Spread leaves the second document.
            Assert.True(scanner.ScanCleanVirus(out var virus, out bool cleaned));
            Assert.Equal(VirusIDS.MswordModuleImportGen, virus.VirusID);
            Assert.True(cleaned);
            Assert.Empty(Modules(importer.VBProject));
            Assert.Equal(new[] { "ThisDocument", "Helper" }, Modules(spread.VBProject));
        }

        [Fact]
        public void ScannerLeavesHarmlessDocumentsAndSkipsOnesWithoutCode()
        {
            var (app, dir) = NewWord();
            Open(app, dir, "Short.docm", "module Short std\nSub A()\n  NormalTemplate.VBProject.Name\nEnd Sub\nend module");
            Open(app, dir, "Plain.docx", "");
            Open(app, dir, "Harmless.docm", Harmless);
            var ctx = new ThisAddIn(app).BaseCtx;
            // The warning level set here comes back in the grey-macro info, whose document name is
            // empty before any scan.
            ctx.VbaWarningLevel = 3;
            var scanner = new ImmunitysScanClean(new CoreAPIs(app, ctx), ctx);
            Assert.Equal("", scanner.GetDocumentsGreyMacrosInfo().DocName);
            // No document matches, so the result is false with the not-a-virus id. The grey info
            // then names the harmless document in lower case, maps module and procedure to its
            // prototype line, and the Normal template is left whole.
            Assert.False(scanner.ScanCleanVirus(out var virus, out _));
            Assert.Equal(VirusIDS.Notavirus, virus.VirusID);
            var grey = scanner.GetDocumentsGreyMacrosInfo();
            Assert.Equal("harmless.docm", grey.DocName);
            Assert.Equal(3, grey.VBALevel);
            Assert.True(grey.HasVBProjects);
            Assert.Equal("Sub FormatAll()", grey.VBAModulesFunctionsMap["Tools"]["FormatAll"].FuncProtoType);
            Assert.Equal(new[] { "NormalMod", "NormalMod2", "ThisDocument" }, Modules(app.NormalTemplate.VBProject));
        }

        [Fact]
        public void CoreApisMapProceduresSearchModulesAndKeepClassAndDocumentModules()
        {
            var (app, dir) = NewWord();
            Open(app, dir, "Infected.docm", Infected);
            var api = new CoreAPIs(app, new ThisAddIn(app).BaseCtx);
            // An unknown name returns null. The base info is keyed by lower-cased document name
            // and lists lower-cased module names in project order.
            Assert.Null(api.GetDocumentByName("missing.docm"));
            Assert.True(api.GetDocumentsBaseInfo(out var info));
            var doc = info["infected.docm"];
            Assert.Equal(new[] { "spread", "thisdocument", "helper" }, doc.VBModuleNameList);
            // B resolves to its Property Let line, and the one-line Sub is returned whole.
            var procs = api.FindVBAModuleFunctionsDefines(info, "infected.docm", "Helper", new List<string> { "A", "B", "C" });
            Assert.Equal(new[] { "Sub A()", "Property Let B(v)", "Sub C(): End Sub" }, procs.Select(p => p.FuncProtoType));
            // Signs match regardless of case, with one bool per sign in order. The document module
            // yields an empty result even though its code calls AutoOpen.
            Assert.Equal(new[] { false, true, false }, api.FindSignsInVBAModule(doc, "spread", new List<string> { "Kill ", ".addfromstring", "NoSuch" }));
            Assert.Empty(api.FindSignsInVBAModule(doc, "thisdocument", new List<string> { "AutoOpen" }));

            // Asking to remove the document and class modules returns false and leaves all three
            // modules. Lookup by a differently cased name still finds the document, and closing it
            // leaves none open.
            Assert.False(api.RemoveVBAVirusInDocuments(new List<MatchedSignature> { new MatchedSignature { DocName = "infected.docm", VBAModuleName = "thisdocument" }, new MatchedSignature { DocName = "infected.docm", VBAModuleName = "helper" } }));
            Assert.Equal(new[] { "Spread", "ThisDocument", "Helper" }, Modules(api.GetDocumentByName("INFECTED.docm").VBProject));
            Assert.True(api.CloseDocument("infected.docm"));
            Assert.Equal(0, app.Documents.Count);
        }
    }
}
