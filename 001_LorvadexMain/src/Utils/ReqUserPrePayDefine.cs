using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace LorvadexMain.Utils
{
    /// <summary>
    /// 向服务器发起支付请求时的请求格式
    /// </summary>
    public struct ReqUserPrePayDefine
    {
        /// <summary>
        /// 用户名，暂未实装，默认传"hello world"
        /// </summary>
        [JsonProperty("user_name")]
        public string UserName { get; set; }

        /// <summary>
        /// 用户手机号，暂未实装，默认传"12345678901"
        /// </summary>
        [JsonProperty("user_phone")]
        public string UserPhone { get; set; }

        /// <summary>
        /// 设备ID，暂未实装，默认传"whatever1"
        /// </summary>
        [JsonProperty("machine_id")]
        public string MachineId { get; set; } 

        /// <summary>
        /// 支付方式，来源于服务器返回的json中的key，比如：
        /// "FD":优付支付;
        /// Qrcode保留字段，未实装：微信支付;
        /// Certificate保留字段，未实装：公对公支付;
        /// ...更多...
        /// 注意客户端里1和2保留的作为本地支付使用，从0往后到MaxInt，都留作在线支付。
        /// </summary>
        [JsonProperty("pay_mode_id")]
        public string PayModeId { get; set; }

        /// <summary>
        /// 套餐类型
        /// </summary>
        [JsonProperty("plan_type_id")]
        public string PlanTypeId { get; set; }

        /// <summary>
        /// 套餐价格
        /// </summary>
        [JsonProperty("plan_price")]
        public float PlanPrice { get; set; }

        // 将对象序列化为 JSON 字符串
        public string ToJson()
        {
            // Price is a float, so a value like 139 serializes as 139.0; the server receives
            // whatever precision float keeps.
            return JsonConvert.SerializeObject(this);
        }

        // 将 JSON 字符串反序列化为对象
        public static ReqUserPrePayDefine FromJson(string json)
        {
            // Absent fields deserialize to null strings and 0 price rather than failing.
            return JsonConvert.DeserializeObject<ReqUserPrePayDefine>(json);
        }
    }
}
