using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using System;

namespace LorvadexMain.Utils
{
    /// <summary>
    /// 发起支付请求返回的信息
    /// </summary>
    public struct RespPrepayInfo
    {

        /// <summary>
        /// 发起支付成功后，会返回一个订单编号
        /// </summary>
        [JsonProperty("unique_id")]
        public string UniqueId { get; set; }

        /// <summary>
        /// 支付地址
        /// </summary>
        [JsonProperty("uri")]
        public string Uri { get; set; }

        /// <summary>
        /// 种子值
        /// </summary>
        [JsonProperty("seed")]
        public string Seed { get; set; }

        /// <summary>
        /// 描述信息
        /// </summary>
        [JsonProperty("description")]
        public string Description { get; set; }

        // 将对象序列化为 JSON 字符串
        public string ToJson()
        {
            // Serializes with the same keys it reads, so a round trip through ToJson and FromJson
            // keeps all four fields.
            return JsonConvert.SerializeObject(this);
        }

        // 将 JSON 字符串反序列化为对象
        public static RespPrepayInfo FromJson(string json)
        {
            // Missing unique_id or uri leave those properties null; callers should check before
            // using the order number or payment address.
            return JsonConvert.DeserializeObject<RespPrepayInfo>(json);
        }
    }
}
