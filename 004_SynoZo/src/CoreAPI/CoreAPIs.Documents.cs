using System;
using Microsoft.Office.Interop.Word;

namespace SynoZo.CoreAPI
{
    public partial class CoreAPIs
    {
        /// <summary>
        /// The open document with this name, compared without regard to case (callers pass the
        /// lower-cased names GetDocumentsBaseInfo keys by); null when none matches.
        /// </summary>
        public Document GetDocumentByName(string name)
        {
            foreach (Document item in mThisApp.Documents)
            {
                if (item != null && string.Equals(item.Name, name, StringComparison.OrdinalIgnoreCase))
                {
                    return item;
                }
            }
            return null;
        }
    }
}
