/*
 * Data shapes shared by the add-ins: registration info, the JSON body of an activation report with
 * snake_case field names, the host application kind and the virus numbering.
 */
using Newtonsoft.Json;

namespace AlbeDor
{
    public class SimpleRegInfo
    {
        public string? RegisterName { get; set; }
        public int AuthType { get; set; }
        public string? ExpireDate { get; set; }
    }

    public class AddinActiveReportBase
    {
        [JsonProperty("engine")]
        public string? Engine { get; set; }
        [JsonProperty("host_name")]
        public string? HostName { get; set; }
        [JsonProperty("host_ver")]
        public string? HostVer { get; set; }
    }

    public enum OfficeAppType
    {
        Other = 0,
        Excel = 1,
        Wps = 2,
    }

    /// <summary>
    /// 插件识别的病毒编号
    /// </summary>
    public enum VirusIDS
    {
        /// <summary>
        /// Notavirus is 0, so a default value means no virus. The others take 1 upward in
        /// declaration order, so inserting a new member renumbers every member after it.
        /// </summary>
        Notavirus = 0,
        MsexcelLarouxGen,
        MsexcelTodoleGen,
        MsexcelCopyModGen,
        MsexcelKangatangGen,
        MsexcelPatchtaobaoGen,
        MsexcelCopymodTrashGen,
        MsexcelGeneralTrashGen,
        MSExcelTrojanGeneric,
        MswordNormalTemplateCopyGen,
        MswordCodeInjectGen,
        MswordModuleImportGen,
    }
}
