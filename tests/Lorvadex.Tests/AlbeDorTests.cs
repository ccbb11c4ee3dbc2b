/*
 * Exercises the AlbeDor library: package checks against a JSON manifest, the local update check by
 * size and MD5, reading Office recent files and add-in state from the registry, the engine type
 * that SetDefaultScanMode writes to the shared ini, the two tip windows, and property updates from
 * a worker thread. The tests write their files into folders from TestEnv.NewDir and their keys
 * under the current user and classes root. None of these keys are removed afterwards, except the
 * macro-enabled workbook class, so they persist for later tests and runs.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using AlbeDor;
using Newtonsoft.Json;
using Xunit;

namespace Lorvadex.Tests
{
    public class AlbeDorTests
    {
        [Fact]
        public void PackageParserReportsIntactAndBrokenFolders()
        {
            // A manifest naming only a.dll with MinSize 50 matches the 100-byte file, so the
            // folder is expected to be intact with no entries; the extra b.dll on disk, absent
            // from the manifest, does not break it.
            string dir = TestEnv.NewDir();
            File.WriteAllBytes(Path.Combine(dir, "a.dll"), new byte[100]);
            File.WriteAllBytes(Path.Combine(dir, "b.dll"), new byte[10]);
            var pkg = new PackageInfo { Files = new List<FileSumInfo> { new FileSumInfo { FileName = "a.dll", FilePath = "a.dll", MinSize = 50 } } };
            File.WriteAllText(Path.Combine(dir, PackageParser.PACKAGE_FILE_NAME), JsonConvert.SerializeObject(pkg));
            Assert.False(new PackageParser(dir).AppIntegrityIsBroken(out var missing));
            Assert.Empty(missing);

            // b.dll is 10 bytes against a MinSize of 50, and c.dll was never written. The expected
            // messages follow manifest order: the size mismatch first, then the missing file.
            pkg.Files.Add(new FileSumInfo { FileName = "b.dll", FilePath = "b.dll", MinSize = 50 });
            pkg.Files.Add(new FileSumInfo { FileName = "c.dll", FilePath = "c.dll", MinSize = 1 });
            File.WriteAllText(Path.Combine(dir, PackageParser.PACKAGE_FILE_NAME), JsonConvert.SerializeObject(pkg));
            Assert.True(new PackageParser(dir).AppIntegrityIsBroken(out missing));
            Assert.Equal(new[] { "file size not match", "file not exist" }, missing.ConvertAll(m => m.ErrMsg));

            // A fresh folder has no manifest file at all and is still expected to count as broken.
            Assert.True(new PackageParser(TestEnv.NewDir()).AppIntegrityIsBroken(out _));
        }

        [Fact]
        public void CheckLocalUpdateAcceptsOnlyAPackageMatchingItsSizeAndMd5()
        {
            string dir = TestEnv.NewDir();
            string pkg = Path.Combine(dir, "setup.exe");
            File.WriteAllBytes(pkg, new byte[2000]);
            // Size and Md5 are taken from the 2000-byte package itself, so the first check passes
            // and reports version 2.0.
            var info = new UpdateInfo { Version = "2.0", Url = "http://127.0.0.1/x", Size = 2000, Md5 = Common.CalculateMD5(pkg) };
            File.WriteAllText(Path.Combine(dir, "setup.json"), JsonConvert.SerializeObject(info));
            var mgr = new UpdateMgr("http://127.0.0.1", dir, "setup", TestEnv.Logger);
            Assert.True(mgr.CheckLocalUpdate());
            Assert.Equal("2.0", mgr.GetUpdateVersion());

            // At 1999 bytes the size no longer matches. Once Size is also set to 1999, the stored
            // MD5 of the 2000-byte file still differs, so both fields must agree for the check to
            // pass.
            File.WriteAllBytes(pkg, new byte[1999]);
            Assert.False(new UpdateMgr("http://127.0.0.1", dir, "setup", TestEnv.Logger).CheckLocalUpdate());
            info.Size = 1999;
            File.WriteAllText(Path.Combine(dir, "setup.json"), JsonConvert.SerializeObject(info));
            Assert.False(new UpdateMgr("http://127.0.0.1", dir, "setup", TestEnv.Logger).CheckLocalUpdate());
        }

        [Fact]
        public void OfficeInfoReadsMruAndAddinStateFromTheRegistry()
        {
            string doc = Path.Combine(TestEnv.NewDir(), "book.xls");
            File.WriteAllText(doc, "x");
            using (var key = Microsoft.Win32.Registry.CurrentUser.CreateSubKey(@"Software\Kingsoft\Office\6.0\et\RecentFiles\Sequence"))
                key.SetValue("C:" + doc, "");
            using (var key = Microsoft.Win32.Registry.CurrentUser.CreateSubKey(@"SOFTWARE\Microsoft\Office\Excel\Addins\LorvadexImmunityExcelAddin"))
                key.SetValue("LoadBehavior", 3);
            // Only the Excel add-in key was written, so PowerPoint is expected to read as not
            // installed.
            Assert.True(OfficeInfo.IsAddinInstalledFromReg("Excel"));
            Assert.False(OfficeInfo.IsAddinInstalledFromReg("PowerPoint"));
            const string openKey = @"Excel.SheetMacroEnabled.12\shell\Open\command";
            // With the macro-enabled workbook class deleted there is no open command to find Excel
            // by. GetUserExcelWpsInfo is then expected to return a non-empty message, and the MRU
            // lookup its not-found message with an empty list.
            Microsoft.Win32.Registry.ClassesRoot.DeleteSubKeyTree(@"Excel.SheetMacroEnabled.12", false);
            var info = new OfficeInfo(TestEnv.Logger);
            Assert.NotEqual("", info.GetUserExcelWpsInfo(out _));
            Assert.Equal("not found ms office app", info.GetMSOfficeFileMRU(out var mru));
            Assert.Empty(mru);

            // the open command quotes the program and its argument; Word's MRU keys are missing
            string excel = Path.Combine(TestEnv.NewDir(), "EXCEL.EXE");
            // An existing file named EXCEL.EXE is put at the path the open command below points
            // to.
            File.Copy(typeof(OfficeInfo).Assembly.Location, excel);
            using (var key = Microsoft.Win32.Registry.ClassesRoot.CreateSubKey(openKey))
                key.SetValue("", "\"" + excel + "\" \"%1\"");
            // The current directory is switched to a new folder for the files written below and
            // restored in finally.
            string cwd = Environment.CurrentDirectory;
            Environment.CurrentDirectory = TestEnv.NewDir();
            try
            {
                Directory.CreateDirectory("C:");
                File.WriteAllText("C:/recent.xlsm", "x");
                info = new OfficeInfo(TestEnv.Logger);
                // An empty string is the success answer here, and the detected app is expected to
                // be Excel.
                Assert.Equal("", info.GetUserExcelWpsInfo(out var app));
                Assert.Equal(OfficeAppType.Excel, app.AppType);
                // The MRU key is built from the version that was just detected, so the entry is
                // written where a lookup for that version reads. The expected result is the full
                // path of the part after the asterisk.
                using (var key = Microsoft.Win32.Registry.CurrentUser.CreateSubKey(@"Software\Microsoft\Office\" + app.AppVer + @".0\excel\File MRU"))
                    key.SetValue("Item 1", "[F00000000][T01D9]*C:/recent.xlsm");
                Assert.Equal("", info.GetMSOfficeFileMRU(out mru));
                Assert.Equal(new[] { Path.GetFullPath("C:/recent.xlsm") }, mru);
            }
            finally
            {
                Environment.CurrentDirectory = cwd;
                // Removing the class key again keeps later tests from finding this open command.
                Microsoft.Win32.Registry.ClassesRoot.DeleteSubKeyTree(@"Excel.SheetMacroEnabled.12", false);
            }
        }

        [Fact]
        public void SetDefaultScanModeSetsTheLocalEngineOnlyOutsideVbaMode()
        {
            // Both keys are seeded in the shared ini: TestEngType is 0 and UserEngType is 2.
            TestEnv.Ini.WriteString("AppSetting", "TestEngType", "0");
            TestEnv.Ini.WriteString("AppSetting", "UserEngType", "2");
            // VBAWarnings 1 for ScanHostA is expected to give VbaWarningLevel 1, and at that level
            // SetDefaultScanMode leaves TestEngType at 0.
            using (var key = Microsoft.Win32.Registry.CurrentUser.CreateSubKey(@"Software\Microsoft\Office\16.0\ScanHostA\Security"))
                key.SetValue("VBAWarnings", 1);
            var vbaCtx = new AppBaseCtx(GRpcBase.RpcBase.OAVWS_CLIENT_ID.CLIENT_ID_TESTSERVER, "TestAddin", "1.0", "ScanHostA", "16.0");
            Assert.Equal(1, vbaCtx.VbaWarningLevel);
            new OfficeAddin(vbaCtx).SetDefaultScanMode("ScanHostA", "TestEngType");
            Assert.Equal("0", vbaCtx.IniOp.ReadString("AppSetting", "TestEngType", ""));

            // ScanHostB gets no key here and is expected to read level 2. An empty host name
            // leaves TestEngType at 0. With ScanHostB, the asserts below show 0 becoming 1, 2
            // staying 2, and the absent NewEngType being created as 1.
            var ctx = new AppBaseCtx(GRpcBase.RpcBase.OAVWS_CLIENT_ID.CLIENT_ID_TESTSERVER, "TestAddin", "1.0", "ScanHostB", "16.0");
            Assert.Equal(2, ctx.VbaWarningLevel);
            var addin = new OfficeAddin(ctx);
            addin.SetDefaultScanMode("", "TestEngType");
            Assert.Equal("0", ctx.IniOp.ReadString("AppSetting", "TestEngType", ""));
            addin.SetDefaultScanMode("ScanHostB", "TestEngType");
            addin.SetDefaultScanMode("ScanHostB", "UserEngType");
            addin.SetDefaultScanMode("ScanHostB", "NewEngType");
            // Values written through the context's IniOp are read back through TestEnv.Ini, so
            // both refer to the same file.
            var section = TestEnv.Ini.ReadSection("AppSetting");
            Assert.Equal("1", section["TestEngType"]);
            Assert.Equal("2", section["UserEngType"]);
            Assert.Equal("1", section["NewEngType"]);
            // A first byte of '[' means the file starts with a section header and carries no
            // byte-order mark.
            Assert.Equal((byte)'[', File.ReadAllBytes(Common.GetAppIniFilePath())[0]);
        }

        [Fact]
        public void OfficeAddinTipWindowsOpenWithTheirContent()
        {
            var addin = new OfficeAddin(new AppBaseCtx(GRpcBase.RpcBase.OAVWS_CLIENT_ID.CLIENT_ID_TESTSERVER, "TestAddin", "1.0", "Excel", "16.0"));
            // Both calls are expected to return with their windows still open, so Single finds
            // exactly one form of each type in Application.OpenForms.
            addin.ShowSoonToExpireTipWindow(3);
            addin.ShowGuardPluginDeadTipWindow("Synaptics 感染型病毒免疫器");
            var forms = Application.OpenForms.Cast<Form>().ToList();
            var expire = forms.OfType<AlbeDor.UIForms.FrmUnRegister>().Single();
            Assert.Contains(expire.Controls.Cast<Control>(), c => c.Text == "软件将于3天后过期");
            var about = forms.OfType<AlbeDor.UIForms.FrmAbout>().Single();
            Assert.Contains(about.Controls.Cast<Control>(), c => c.Text == "Synaptics 感染型病毒免疫器");
            // The window for a dead plugin shows the plugin name as passed and a picture with a
            // loaded image.
            Assert.Contains(about.Controls.Cast<Control>(), c => c is PictureBox p && p.Image != null);
            // The forms are closed so they do not stay open for other tests.
            expire.Close();
            about.Close();
        }

        [Fact]
        public void AsyncUISetsAPropertyFromAnotherThread()
        {
            var label = new Label();
            var form = new Form();
            form.Controls.Add(label);
            // Load runs once the form's handle exists, so the calls from the pool thread have a
            // window to marshal to. The unknown property name must not throw, because an exception
            // would skip the BeginInvoke below and leave Application.Run blocked.
            form.Load += (s, e) => System.Threading.Tasks.Task.Run(() =>
            {
                AsyncUI.UpdateControlUI(label, "Text", "done");
                AsyncUI.UpdateControlUI(label, "NoSuchProperty", 1);
                AsyncUI.SetControlFront(label);
                // Close is posted to the UI thread, which ends Application.Run, and only then is
                // the label's Text checked.
                form.BeginInvoke(new Action(form.Close));
            });
            Application.Run(form);
            Assert.Equal("done", label.Text);
        }
    }
}
