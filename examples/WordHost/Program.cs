// Example: does Word's part for the Word add-in and no more. It builds the stand-in Word application
// with its Normal template, hands it to the add-in, starts it, opens the documents and prints what
// the add-in found and what it removed.
// Usage: WordHost.exe NORMAL_TEMPLATE [DOCUMENT ...]
using System;
using System.Linq;
using Microsoft.Office.Interop.Word;
using Microsoft.Vbe.Interop;
using SynoZo;

static class Program
{
    [STAThread]
    static void Main(string[] args)
    {
        var app = new ApplicationClass(args[0]);
        var addin = new ThisAddIn(app);
        addin.Addin.ScanVirusDoneEvent += (s, e) => Console.WriteLine("add-in found: " + e.VirusName + ", cleaned: " + e.IsCleaned);
        addin.ThisAddIn_Startup(app, EventArgs.Empty);
        foreach (string file in args.Skip(1))
        {
            Console.WriteLine("open " + file);
            app.Documents.Open(file);
        }
        foreach (Document doc in app.Documents)
            Console.WriteLine(doc.Name + " modules: " + Modules(doc.VBProject));
        Console.WriteLine("Normal template modules: " + Modules(app.NormalTemplate.VBProject));
        Console.WriteLine("Word stays open until a line (or the end) of standard input");
        Console.ReadLine();
        addin.ThisAddIn_Shutdown(app, EventArgs.Empty);
    }

    static string Modules(VBProject project) => string.Join(", ", project.VBComponents.Cast<VBComponent>().Select(c => c.Name));
}
