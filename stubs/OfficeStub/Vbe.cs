// Stand-in for the VBA editor's interop API (Microsoft.Vbe.Interop); see OfficeFile.cs.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace Microsoft.Vbe.Interop
{
    public enum vbext_ComponentType
    {
        vbext_ct_StdModule = 1,
        vbext_ct_ClassModule = 2,
        vbext_ct_MSForm = 3,
        vbext_ct_ActiveXDesigner = 11,
        vbext_ct_Document = 100,
    }

    public enum vbext_ProcKind
    {
        vbext_pk_Proc = 0,
        vbext_pk_Let = 1,
        vbext_pk_Set = 2,
        vbext_pk_Get = 3,
    }

    public class VBProject
    {
        public VBComponents VBComponents { get; } = new VBComponents();
    }

    public class VBComponents : IEnumerable
    {
        private readonly List<VBComponent> Items = new List<VBComponent>();

        public int Count => Items.Count;

        /// <summary>
        /// Takes a ready-made component; the VBA editor's VBComponents.Add instead takes a
        /// vbext_ComponentType and returns a new, empty component.
        /// </summary>
        public void Add(VBComponent component) => Items.Add(component);

        public void Remove(VBComponent component) => Items.Remove(component);

        // Walks the live list by position, as a COM collection does: removing the current component
        // makes the walk skip the one after it.
        public IEnumerator GetEnumerator()
        {
            for (int i = 0; i < Items.Count; i++)
                yield return Items[i];
        }
    }

    public class VBComponent
    {
        public VBComponent(string name, vbext_ComponentType type, IEnumerable<string> code)
        {
            Name = name;
            Type = type;
            CodeModule = new CodeModule(code);
        }

        public string Name { get; set; }
        public vbext_ComponentType Type { get; }
        public CodeModule CodeModule { get; }
    }

    /// <summary>
    /// A module's code. Procedures are read from its text: a procedure starts at a Sub, Function or
    /// Property line and runs to its End line; the declarations are the lines before the first one.
    /// Lines are numbered from 1.
    /// </summary>
    public class CodeModule
    {
        private static readonly Regex ProcStart = new Regex(@"^\s*(?:(?:Public|Private|Friend|Static)\s+)*(Sub|Function|Property\s+(Get|Let|Set))\s+(\w+)", RegexOptions.IgnoreCase);
        private static readonly Regex ProcEnd = new Regex(@"^\s*End\s+(Sub|Function|Property)\b", RegexOptions.IgnoreCase);
        private readonly List<string> Code;

        public CodeModule(IEnumerable<string> code)
        {
            Code = code.ToList();
            Lines = new LinesOfCode(this);
        }

        public int CountOfLines => Code.Count;

        public int CountOfDeclarationLines
        {
            get
            {
                int first = Code.FindIndex(l => ProcStart.IsMatch(l));
                return first < 0 ? Code.Count : first;
            }
        }

        public string this[int startLine, int count] => string.Join("\r\n", Code.Skip(startLine - 1).Take(count));

        public LinesOfCode Lines { get; }

        public class LinesOfCode
        {
            private readonly CodeModule Module;
            internal LinesOfCode(CodeModule module) => Module = module;
            public string this[int startLine, int count] => Module[startLine, count];
        }

        /// <summary>The procedure holding the line (with the lines up to the previous one's End), or "".</summary>
        public string get_ProcOfLine(int line, out vbext_ProcKind kind)
        {
            kind = vbext_ProcKind.vbext_pk_Proc;
            foreach (var proc in Procedures())
            {
                if (line >= proc.Start && line < proc.Start + proc.Count)
                {
                    kind = proc.Kind;
                    return proc.Name;
                }
            }
            return "";
        }

        public int get_ProcCountLines(string procName, vbext_ProcKind kind) => FindProcedure(procName, kind).Count;

        /// <summary>The line of the procedure's Sub, Function or Property statement.</summary>
        public int get_ProcBodyLine(string procName, vbext_ProcKind kind) => FindProcedure(procName, kind).Body;

        private Procedure FindProcedure(string procName, vbext_ProcKind kind)
        {
            var proc = Procedures().FirstOrDefault(p => string.Equals(p.Name, procName, StringComparison.OrdinalIgnoreCase) && p.Kind == kind);
            if (proc.Name == null)
                throw new ArgumentException("Sub or Function not defined: " + procName);
            return proc;
        }

        public void DeleteLines(int startLine, int count = 1)
        {
            if (count > 0)
                Code.RemoveRange(startLine - 1, Math.Min(count, Code.Count - startLine + 1));
        }

        /// <summary>
        /// Searches from (startLine, startColumn) to (endLine, endColumn); columns count from 1 and an end
        /// column of -1 or beyond the line means its end. On a match the four positions are set to it.
        /// </summary>
        public bool Find(string target, ref int startLine, ref int startColumn, ref int endLine, ref int endColumn, bool wholeWord = false, bool matchCase = false, bool patternSearch = false)
        {
            // wholeWord and patternSearch are ignored here, so the search always looks for the
            // plain text anywhere in a line, whereas the VBA editor honours both.
            var comparison = matchCase ? StringComparison.Ordinal : StringComparison.OrdinalIgnoreCase;
            for (int line = Math.Max(1, startLine); line <= Math.Min(endLine, Code.Count); line++)
            {
                string text = Code[line - 1];
                int from = line == startLine ? Math.Max(0, startColumn - 1) : 0;
                int to = line == endLine && endColumn >= 0 ? Math.Min(text.Length, endColumn) : text.Length;
                if (from >= to)
                    continue;
                int index = text.Substring(from, to - from).IndexOf(target, comparison);
                if (index >= 0)
                {
                    startLine = endLine = line;
                    startColumn = from + index + 1;
                    endColumn = startColumn + target.Length;
                    return true;
                }
            }
            return false;
        }

        private struct Procedure
        {
            public string Name;
            public vbext_ProcKind Kind;
            public int Start;
            public int Body;
            public int Count;
        }

        private List<Procedure> Procedures()
        {
            var procs = new List<Procedure>();
            int blockStart = CountOfDeclarationLines + 1;
            for (int i = 0; i < Code.Count; i++)
            {
                var match = ProcStart.Match(Code[i]);
                if (!match.Success)
                    continue;
                int end = Code.FindIndex(i, l => ProcEnd.IsMatch(l));
                end = end < 0 ? Code.Count - 1 : end;
                string kind = match.Groups[2].Value.ToLower();
                procs.Add(new Procedure
                {
                    Name = match.Groups[3].Value,
                    Kind = kind == "get" ? vbext_ProcKind.vbext_pk_Get : kind == "let" ? vbext_ProcKind.vbext_pk_Let : kind == "set" ? vbext_ProcKind.vbext_pk_Set : vbext_ProcKind.vbext_pk_Proc,
                    Start = blockStart,
                    Body = i + 1,
                    Count = end + 2 - blockStart,
                });
                blockStart = end + 2;
                i = end;
            }
            return procs;
        }
    }
}
