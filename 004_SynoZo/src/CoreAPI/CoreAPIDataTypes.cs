/*
 * Plain value-type records for documents, their VBA modules, function definitions and match or
 * report results; they hold no logic, and a copy shares its lists and dictionaries with the
 * original.
 */
using System.Collections.Generic;

namespace SynoZo.CoreAPI
{
    public struct MatchedSignature
    {
        public string DocName;
        public string VBAModuleName;
        public List<bool> MatchResult;
    }

    public struct DocumentBaseInfo
    {
        public string DocName;
        public string DocFilePath;
        public bool HasVBProjects;
        public List<string> VBModuleNameList;
        /// <summary>
        /// Two-level lookup ending in a FunctionDefine; DocumentFileReportBase carries the same
        /// nested shape.
        /// </summary>
        public Dictionary<string, Dictionary<string, FunctionDefine>> VBAModulesFunctionsMap;
    }

    public struct FunctionDefine
    {
        public string FuncName;
        public bool HasChineseChars;
        public string FuncProtoType;
        public int FuncLength;
    }

    public struct DocumentFileReportBase
    {
        public string DocName;
        public int VBALevel;
        public bool HasVBProjects;
        public Dictionary<string, Dictionary<string, FunctionDefine>> VBAModulesFunctionsMap;
    }
}
