// Stand-in for the Office host programs (Excel, Word) and their VBA editor, which can't be had here:
// only the members the add-ins call, under the real interop API's names and shapes. Workbooks and
// documents are loaded from the plain text format read below (see the README).
using System;
using System.Collections.Generic;
using System.IO;
using Microsoft.Vbe.Interop;

namespace Microsoft.Office.Interop
{
    /// <summary>
    /// Reads a workbook or document file of the stand-in's text format, one directive a line:
    /// <c>sheet NAME</c> / <c>macrosheet NAME</c> start a sheet, <c>cell ROW COL TEXT</c> sets one of its
    /// cells, <c>name NAME REFERS_TO</c> adds a defined name, <c>module NAME std|class|document</c> starts a
    /// VBA module whose code runs up to <c>end module</c>, and <c>onsheetactivate TEXT</c> is the macro the
    /// file's auto-run code would hook to the application's sheet activation. Lines starting with # are
    /// comments.
    /// </summary>
    public class OfficeFile
    {
        public class SheetData
        {
            public string Name;
            public bool IsMacroSheet;
            public Dictionary<(int, int), string> Cells = new Dictionary<(int, int), string>();
        }

        public List<SheetData> Sheets = new List<SheetData>();
        public List<KeyValuePair<string, string>> Names = new List<KeyValuePair<string, string>>();
        public VBProject Project = new VBProject();
        public string OnSheetActivate;

        public static OfficeFile Load(string path)
        {
            var file = new OfficeFile();
            SheetData sheet = null;
            List<string> code = null;
            string moduleName = null;
            vbext_ComponentType moduleType = vbext_ComponentType.vbext_ct_StdModule;
            foreach (string line in File.ReadAllLines(path))
            {
                if (code != null)
                {
                    if (line.Trim() == "end module")
                    {
                        file.Project.VBComponents.Add(new VBComponent(moduleName, moduleType, code));
                        code = null;
                    }
                    else
                        code.Add(line);
                    continue;
                }
                string[] parts = line.Trim().Split(new[] { ' ' }, 2);
                string rest = parts.Length > 1 ? parts[1] : "";
                switch (parts[0])
                {
                    case "sheet":
                    case "macrosheet":
                        sheet = new SheetData { Name = rest, IsMacroSheet = parts[0] == "macrosheet" };
                        file.Sheets.Add(sheet);
                        break;
                    case "cell":
                        string[] cell = rest.Split(new[] { ' ' }, 3);
                        sheet.Cells[(int.Parse(cell[0]), int.Parse(cell[1]))] = cell.Length > 2 ? cell[2] : "";
                        break;
                    case "name":
                        string[] name = rest.Split(new[] { ' ' }, 2);
                        file.Names.Add(new KeyValuePair<string, string>(name[0], name.Length > 1 ? name[1] : ""));
                        break;
                    case "module":
                        string[] module = rest.Split(' ');
                        moduleName = module[0];
                        moduleType = module.Length < 2 || module[1] == "std" ? vbext_ComponentType.vbext_ct_StdModule
                            : module[1] == "class" ? vbext_ComponentType.vbext_ct_ClassModule : vbext_ComponentType.vbext_ct_Document;
                        code = new List<string>();
                        break;
                    case "onsheetactivate":
                        file.OnSheetActivate = rest;
                        break;
                }
            }
            return file;
        }
    }
}
