/*
 * Defines the JSON shapes exchanged with the server: an upgrade request with version, registration
 * name and old and new machine IDs, a client request envelope and a server reply envelope. Each is
 * converted with Newtonsoft.Json under the names given in its attributes.
 */
using Newtonsoft.Json;
using System;

namespace AlbeDor
{
    public struct ReqUpgradeSN
    {
        [JsonProperty("ver")]
        public string Ver { get; set; }
        [JsonProperty("register_name")]
        public string RegisterName { get; set; }
        [JsonProperty("old_machine_id")]
        public string OldMachineId { get; set; }
        [JsonProperty("new_machine_id")]
        public string NewMachineId { get; set; }
    };

    public class ReqClientCommon
    {
        [JsonProperty("uuid")]
        public string Uuid { get; set; }
        [JsonProperty("appver")]
        public string AppVer { get; set; }
        /// <summary>
        /// Any serializable object is written as it is. After FromJson this holds Newtonsoft's
        /// generic form, a JSON token or a plain value, not the caller's original type, so callers
        /// convert it themselves; RespServerCommon.Data behaves the same way.
        /// </summary>
        [JsonProperty("data")]
        public Object Data { get; set; }
        public string ToJson()
        {
            return JsonConvert.SerializeObject(this);
        }
        public static ReqClientCommon FromJson(string json)
        {
            return JsonConvert.DeserializeObject<ReqClientCommon>(json);
        }
    };

    public class RespServerCommon
    {
        [JsonProperty("code")]
        public int Code { get; set; }
        [JsonProperty("message")]
        public string Message { get; set; }
        [JsonProperty("data")]
        public Object Data { get; set; }
        public string ToJson()
        {
            return JsonConvert.SerializeObject(this);
        }
        public static RespServerCommon FromJson(string json)
        {
            return JsonConvert.DeserializeObject<RespServerCommon>(json);
        }
    }

}
