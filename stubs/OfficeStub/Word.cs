// Stand-in for Word's interop API (Microsoft.Office.Interop.Word); see OfficeFile.cs.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Microsoft.Vbe.Interop;

namespace Microsoft.Office.Interop.Word
{
    public enum WdAlertLevel
    {
        wdAlertsNone = 0,
        wdAlertsMessageBox = -2,
        wdAlertsAll = -1,
    }

    public delegate void ApplicationEvents4_DocumentOpenEventHandler(Document Doc);

    public interface Application
    {
        event ApplicationEvents4_DocumentOpenEventHandler DocumentOpen;
        Documents Documents { get; }
        Template NormalTemplate { get; }
        WdAlertLevel DisplayAlerts { get; set; }
        string Version { get; }
    }

    /// <summary>The host's application object; the host (or an example doing its part) sets it up.</summary>
    public class ApplicationClass : Application
    {
        public ApplicationClass(string normalTemplatePath)
        {
            Documents = new Documents(this);
            NormalTemplate = new Template(normalTemplatePath);
        }

        public event ApplicationEvents4_DocumentOpenEventHandler DocumentOpen;
        public Documents Documents { get; }
        public Template NormalTemplate { get; }
        public WdAlertLevel DisplayAlerts { get; set; } = WdAlertLevel.wdAlertsAll;
        /// <summary>
        /// Fixed at 16.0 unless set, where Word reports the version that is installed.
        /// </summary>
        public string Version { get; set; } = "16.0";

        internal void RaiseDocumentOpen(Document doc) => DocumentOpen?.Invoke(doc);
    }

    public class Documents : IEnumerable
    {
        private readonly ApplicationClass App;
        internal readonly List<Document> Items = new List<Document>();

        internal Documents(ApplicationClass app) => App = app;

        public int Count => Items.Count;
        public IEnumerator GetEnumerator() => Items.ToList().GetEnumerator();

        /// <summary>
        /// Only FileName is used; ConfirmConversions, ReadOnly and AddToRecentFiles are ignored
        /// here, whereas Word honours them.
        /// </summary>
        public Document Open(string FileName, object ConfirmConversions = null, object ReadOnly = null, object AddToRecentFiles = null)
        {
            var doc = new Document(this, Path.GetFullPath(FileName));
            Items.Add(doc);
            App.RaiseDocumentOpen(doc);
            return doc;
        }
    }

    public class Document
    {
        private readonly Documents Owner;

        internal Document(Documents owner, string fullName)
        {
            Owner = owner;
            FullName = fullName;
            Name = Path.GetFileName(fullName);
            VBProject = OfficeFile.Load(fullName).Project;
        }

        public string Name { get; }
        public string FullName { get; }
        public VBProject VBProject { get; }
        public bool HasVBProject => VBProject.VBComponents.Cast<VBComponent>().Any(c => c.CodeModule.CountOfLines > 0);

        /// <summary>Closes without saving: changes are dropped and the file stays as it was.</summary>
        public void Close(object SaveChanges = null, object OriginalFormat = null, object RouteDocument = null) => Owner.Items.Remove(this);
    }

    public class Template
    {
        internal Template(string fullName)
        {
            FullName = Path.GetFullPath(fullName);
            VBProject = File.Exists(FullName) ? OfficeFile.Load(FullName).Project : new VBProject();
        }

        public string FullName { get; }
        public VBProject VBProject { get; }
    }
}
