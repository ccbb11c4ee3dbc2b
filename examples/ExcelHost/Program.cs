// Example: does Excel's part for the Excel add-in and no more. It builds the stand-in Excel
// application (startup folder, macro security level, workbooks), hands it to the add-in, starts it,
// opens the workbooks and prints what Excel would show and what the add-in found.
// Usage: ExcelHost.exe STARTUP_DIR VBA_WARNINGS [WORKBOOK ...]
using System;
using System.IO;
using System.Linq;
using Microsoft.Office.Interop.Excel;
using Microsoft.Win32;
using TelmeVex;

static class Program
{
    [STAThread]
    static void Main(string[] args)
    {
        var app = new ApplicationClass { StartupPath = Path.GetFullPath(args[0]) };
        using (var key = Registry.CurrentUser.CreateSubKey(@"Software\Microsoft\Office\" + app.Version + @"\Excel\Security"))
            key.SetValue("VBAWarnings", int.Parse(args[1]), RegistryValueKind.DWord);
        foreach (string file in Directory.GetFiles(app.StartupPath))
            app.Workbooks.Open(file);

        var addin = new ThisAddIn(app);
        addin.Addin.ScanVirusDoneEvent += (s, e) => Console.WriteLine("add-in found: " + e.VirusName + ", cleaned: " + e.IsCleaned);
        addin.ThisAddIn_Startup(app, EventArgs.Empty);
        Console.WriteLine("status bar: " + app.StatusBar);
        foreach (string file in args.Skip(2))
        {
            Console.WriteLine("open " + file);
            app.Workbooks.Open(file);
            Console.WriteLine("status bar: " + app.StatusBar);
        }
        Console.WriteLine("open workbooks: " + string.Join(", ", app.Workbooks.Cast<Workbook>().Select(w => w.Name)));
        Console.WriteLine("startup folder: " + string.Join(", ", Directory.GetFiles(app.StartupPath).Select(Path.GetFileName)));
        Console.WriteLine("Excel stays open until a line (or the end) of standard input");
        Console.ReadLine();
        addin.ThisAddIn_Shutdown(app, EventArgs.Empty);
    }
}
