// Stand-in for Excel's interop API (Microsoft.Office.Interop.Excel); see OfficeFile.cs.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using Microsoft.Office.Interop;
using Microsoft.Vbe.Interop;

namespace Microsoft.Office.Interop.Excel
{
    public delegate void AppEvents_WorkbookOpenEventHandler(Workbook Wb);

    public interface Application
    {
        event AppEvents_WorkbookOpenEventHandler WorkbookOpen;
        Application Application { get; }
        Workbooks Workbooks { get; }
        Workbook ActiveWorkbook { get; }
        string StartupPath { get; }
        string Version { get; }
        bool DisplayAlerts { get; set; }
        bool DisplayStatusBar { get; set; }
        object StatusBar { get; set; }
        string OnSheetActivate { get; set; }
    }

    /// <summary>The host's application object; the host (or an example doing its part) sets it up.</summary>
    public class ApplicationClass : Application
    {
        public ApplicationClass()
        {
            Workbooks = new Workbooks(this);
        }

        public event AppEvents_WorkbookOpenEventHandler WorkbookOpen;

        public Application Application => this;
        public Workbooks Workbooks { get; }
        public Workbook ActiveWorkbook { get; internal set; }
        public string StartupPath { get; set; } = "";
        /// <summary>
        /// Fixed at 16.0 unless set, where Excel reports the version that is installed.
        /// </summary>
        public string Version { get; set; } = "16.0";
        public bool DisplayAlerts { get; set; } = true;
        public bool DisplayStatusBar { get; set; } = true;
        public object StatusBar { get; set; } = false;
        public string OnSheetActivate { get; set; } = "";

        internal void RaiseWorkbookOpen(Workbook wb) => WorkbookOpen?.Invoke(wb);
    }

    public class Workbooks : IEnumerable
    {
        private readonly ApplicationClass App;
        internal readonly List<Workbook> Items = new List<Workbook>();

        internal Workbooks(ApplicationClass app) => App = app;

        public int Count => Items.Count;

        /// <summary>By 1-based position or by name (any case); throws when there is none, as Excel does.</summary>
        public Workbook this[object index]
        {
            get
            {
                var wb = index is int i ? Items.ElementAtOrDefault(i - 1) : Items.FirstOrDefault(w => string.Equals(w.Name, index as string, StringComparison.OrdinalIgnoreCase));
                return wb ?? throw new COMException("Subscript out of range", unchecked((int)0x8002000B));
            }
        }

        public IEnumerator GetEnumerator() => Items.ToList().GetEnumerator();

        /// <summary>
        /// Only Filename is used here; ReadOnly, Password and the other arguments are ignored,
        /// whereas Excel honours them, for example opening read-only or asking for a password.
        /// </summary>
        public Workbook Open(string Filename, object UpdateLinks = null, object ReadOnly = null, object Format = null, object Password = null, object WriteResPassword = null,
            object IgnoreReadOnlyRecommended = null, object Origin = null, object Delimiter = null, object Editable = null, object Notify = null,
            object Converter = null, object AddToMru = null, object Local = null, object CorruptLoad = null)
        {
            string path = Path.GetFullPath(Filename);
            var wb = new Workbook(App, path, OfficeFile.Load(path));
            Items.Add(wb);
            App.ActiveWorkbook = wb;
            // In Excel this property changes only when the workbook's own auto-run code assigns
            // it; this stub copies the file's onsheetactivate line in on open without running any
            // code.
            if (!string.IsNullOrEmpty(wb.File.OnSheetActivate))
                App.OnSheetActivate = wb.File.OnSheetActivate;
            App.RaiseWorkbookOpen(wb);
            return wb;
        }
    }

    public class Workbook
    {
        private readonly ApplicationClass App;
        internal readonly OfficeFile File;

        internal Workbook(ApplicationClass app, string fullName, OfficeFile file)
        {
            App = app;
            File = file;
            FullName = fullName;
            Name = Path.GetFileName(fullName);
            Sheets = new Sheets(file.Sheets.Select(s => new Worksheet(s)).ToList());
            foreach (var sheet in Sheets.Items)
            {
                sheet.Parent = Sheets;
                sheet.App = app;
            }
            Names = new Names(file.Names.Select(n => (Name)new DefinedName(n.Key, n.Value)).ToList());
        }

        public string Name { get; }
        public string FullName { get; }
        public bool HasVBProject => VBProject.VBComponents.Cast<VBComponent>().Any(c => c.CodeModule.CountOfLines > 0);
        public VBProject VBProject => File.Project;
        public Sheets Sheets { get; }
        public Sheets Excel4MacroSheets => new Sheets(Sheets.Items.Where(s => s.IsMacroSheet).ToList());
        public Names Names { get; }

        /// <summary>Closes without saving: changes are dropped and the file stays as it was.</summary>
        public void Close(object SaveChanges = null, object Filename = null, object RouteWorkbook = null)
        {
            App.Workbooks.Items.Remove(this);
            if (App.ActiveWorkbook == this)
                App.ActiveWorkbook = App.Workbooks.Items.LastOrDefault();
        }
    }

    public class Sheets : IEnumerable
    {
        internal readonly List<Worksheet> Items;

        internal Sheets(List<Worksheet> items) => Items = items;

        public int Count => Items.Count;
        /// <summary>
        /// A position past the end or a name that no sheet has throws ArgumentOutOfRangeException
        /// or InvalidOperationException in this stub, where Excel throws a COMException (Subscript
        /// out of range), as the Workbooks indexer above does.
        /// </summary>
        public object this[object index] => index is int i ? Items[i - 1] : Items.First(s => string.Equals(s.Name, index as string, StringComparison.OrdinalIgnoreCase));
        public IEnumerator GetEnumerator() => Items.ToList().GetEnumerator();
    }

    public class Worksheet
    {
        private readonly OfficeFile.SheetData Data;
        internal Sheets Parent;
        internal ApplicationClass App;

        internal Worksheet(OfficeFile.SheetData data) => Data = data;

        internal bool IsMacroSheet => Data.IsMacroSheet;
        public string Name => Data.Name;

        /// <summary>
        /// With alerts on, Excel first asks whether to delete the sheet; no one answers here, so the
        /// question counts as cancelled and the sheet stays.
        /// </summary>
        public void Delete()
        {
            if (!App.DisplayAlerts)
                Parent.Items.Remove(this);
        }

        /// <summary>The rectangle from the first to the last cell that holds something; null on an empty sheet.</summary>
        public Range UsedRange
        {
            get
            {
                // Excel returns cell A1 as the used range of an empty sheet; this stub returns
                // null.
                if (Data.Cells.Count == 0)
                    return null;
                var rows = Data.Cells.Keys.Select(k => k.Item1).ToList();
                var cols = Data.Cells.Keys.Select(k => k.Item2).ToList();
                return new Range(Data, rows.Min(), cols.Min(), rows.Max() - rows.Min() + 1, cols.Max() - cols.Min() + 1);
            }
        }
    }

    public class Range
    {
        private readonly OfficeFile.SheetData Data;
        private readonly int Row, Column, Rows, Columns;

        internal Range(OfficeFile.SheetData data, int row, int column, int rows, int columns)
        {
            Data = data;
            Row = row;
            Column = column;
            Rows = rows;
            Columns = columns;
        }

        public Range Cells => this;
        public int Count => Rows * Columns;

        /// <summary>The cell at (row, column), counted from this range's first cell.</summary>
        public dynamic this[object RowIndex, object ColumnIndex] => new Range(Data, Row + (int)RowIndex - 1, Column + (int)ColumnIndex - 1, 1, 1);

        /// <summary>The first cell's text, as Excel gives it.</summary>
        public dynamic Formula => Data.Cells.TryGetValue((Row, Column), out var text) ? text : "";

        /// <summary>True when every cell holds a formula, false when none does, null when some do.</summary>
        public dynamic HasFormula
        {
            get
            {
                var cells = Enumerable.Range(Row, Rows).SelectMany(r => Enumerable.Range(Column, Columns).Select(c => Data.Cells.TryGetValue((r, c), out var t) ? t : "")).ToList();
                int formulas = cells.Count(t => t.StartsWith("="));
                return formulas == cells.Count ? true : formulas == 0 ? false : (object)null;
            }
        }
    }

    public class Names : IEnumerable
    {
        internal readonly List<Name> Items;

        internal Names(List<Name> items)
        {
            Items = items;
            foreach (DefinedName name in items)
                name.Parent = this;
        }

        public int Count => Items.Count;
        public IEnumerator GetEnumerator() => Items.ToList().GetEnumerator();
    }

    public interface Name
    {
        string Name { get; }
        string RefersTo { get; }
        void Delete();
    }

    internal class DefinedName : Name
    {
        internal Names Parent;

        internal DefinedName(string name, string refersTo)
        {
            Name = name;
            RefersTo = refersTo;
        }

        public string Name { get; }
        public string RefersTo { get; }

        public void Delete()
        {
            if (!Parent.Items.Remove(this))
                throw new COMException("Name was deleted already");
        }
    }
}
