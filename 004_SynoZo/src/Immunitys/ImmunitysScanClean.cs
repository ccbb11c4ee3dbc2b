using System.Collections.Generic;
using System.Linq;
using AlbeDor;
using SynoZo.CoreAPI;

namespace SynoZo.Immunitys
{
    /// <summary>
    /// 按特征码查找文档宏代码中的自我复制代码，找到后删除所在模块并清理 Normal 模板的标准模块。
    /// </summary>
    public class ImmunitysScanClean
    {
        /// <summary>
        /// Signature → virus. The signatures are generic marks of macro code that copies itself into
        /// the Normal template or into other projects.
        /// </summary>
        private static readonly Dictionary<string, VirusWordDBDefine> VirusSignsMap = new Dictionary<string, VirusWordDBDefine>
        {
            { "NormalTemplate.VBProject", new VirusWordDBDefine { VirusName = "MSWord.NormalCopy.gen", VirusID = VirusIDS.MswordNormalTemplateCopyGen } },
            { ".AddFromString", new VirusWordDBDefine { VirusName = "MSWord.CodeInject.gen", VirusID = VirusIDS.MswordCodeInjectGen } },
            { "VBComponents.Import", new VirusWordDBDefine { VirusName = "MSWord.ModuleImport.gen", VirusID = VirusIDS.MswordModuleImportGen } },
        };

        private readonly CoreAPIs mCoreAPIs;
        private readonly AppBaseCtx BaseCtx;
        private Dictionary<string, DocumentBaseInfo> mDocsBaseInfo;

        public ImmunitysScanClean(CoreAPIs coreAPIs, AppBaseCtx baseCtx)
        {
            mCoreAPIs = coreAPIs;
            BaseCtx = baseCtx;
        }

        /// <summary>
        /// Scans the open documents; on a match, virus is the one of the first signature found, the
        /// matched modules and the Normal template's standard modules are removed and cleaned tells
        /// whether that removal did anything.
        /// </summary>
        public bool ScanCleanVirus(out VirusWordDBDefine virus, out bool cleaned)
        {
            virus = new VirusWordDBDefine { VirusID = VirusIDS.Notavirus };
            cleaned = false;
            var signs = VirusSignsMap.Keys.ToList();
            if (!mCoreAPIs.GetDocumentsBaseInfo(out mDocsBaseInfo) || !mCoreAPIs.FindSignsInDocuments(mDocsBaseInfo, signs, out var matched) || matched.Count < 1)
            {
                return false;
            }
            virus = VirusSignsMap[signs[matched[0].MatchResult.IndexOf(true)]];
            bool docsCleaned = mCoreAPIs.RemoveVBAVirusInDocuments(matched);
            bool templateCleaned = mCoreAPIs.RemoveVBAVirusInNormalTemplate();
            cleaned = docsCleaned || templateCleaned;
            return true;
        }

        /// <summary>
        /// Reports the macro details of an open macro document with a VB project, as the last scan
        /// listed them (GetDocumentsBaseInfo lists only those); if several are open, the last one
        /// listed is reported. Without one the name is empty.
        /// </summary>
        public DocumentFileReportBase GetDocumentsGreyMacrosInfo()
        {
            if (mDocsBaseInfo == null || mDocsBaseInfo.Count < 1)
                return new DocumentFileReportBase { DocName = "" };
            DocumentBaseInfo info = mDocsBaseInfo.Values.Last();
            return new DocumentFileReportBase
            {
                DocName = info.DocName,
                VBALevel = BaseCtx.VbaWarningLevel,
                HasVBProjects = info.HasVBProjects,
                VBAModulesFunctionsMap = info.VBAModulesFunctionsMap,
            };
        }
    }
}
