using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using Serilog;
using System.Collections.Generic;
using System.Security.Principal;
using System.Web;
using System.Windows;
using System.Windows.Media.TextFormatting;

namespace LorvadexMain.Utils
{
    /// <summary>
    /// 向服务器请求[支付方式]和[套餐价格]时的请求格式
    /// </summary>
    public struct PaymentRateItem
    {
        /// <summary>
        /// 套餐类型ID。可选值：
        /// "202403123100000001":pc_single_site_one_month
        /// "202403123100000002":pc_single_site_one_year
        /// </summary>
        [JsonProperty("plan_type_id")]
        public string PlanTypeId { get; set; }

        /// <summary>
        /// 是否为该支持支付的套餐类型
        /// </summary>
        [JsonProperty("enable")]
        public bool Enable { get; set; }

        /// <summary>
        /// 有效期，如果有，则显示有期，否则显示无限期
        /// </summary>
        [JsonProperty("expiration")]
        public string Expiration { get; set; }

        /// <summary>
        /// 银行卡，支付宝，微信等
        /// </summary>
        [JsonProperty("title")]
        public string PayTitle { get; set; }

        /// <summary>
        /// 没啥用的字段，目前为“原价”
        /// </summary>
        [JsonProperty("coupon_text")]
        public string CouponText { get; set; }

        /// <summary>
        /// 当前套餐的价格，比如：29、139、1997等等，货币单位为“人民币”
        /// </summary>
        [JsonProperty("price")]
        public float Price { get; set; }


        /// <summary>
        /// 没啥用的字段，目前存储的是“FD”、“Qrcode”、“Certificate”。
        /// FD:优付支付;
        /// Qrcode：微信支付，保留字段，未实装;
        /// Certificate：公对公支付，保留字段，未实装;
        /// 
        /// 而在客户端里1和2保留的作为本地支付使用，
        /// 从0往后到MaxInt，都留作在线支付。
        /// Qrcode = 1,
        /// Certificate = 2,
        /// FD = 3,
        /// AP = 4,
        /// </summary>
        [JsonProperty("description")]
        public string Description { get; set; }

        // 将对象序列化为 JSON 字符串
        public string ToJson()
        {
            // Serializes using the JsonProperty names, so the wire keys are the snake_case names,
            // not the C# property names.
            return JsonConvert.SerializeObject(this);
        }

        // 将 JSON 字符串反序列化为对象
        public static PaymentRateItem FromJson(string json)
        {
            // Because this is a struct, missing keys leave defaults: null strings, false for
            // Enable and 0 for Price; a JSON null input yields default(PaymentRateItem) rather
            // than null.
            return JsonConvert.DeserializeObject<PaymentRateItem>(json);
        }
    }

    /// <summary>
    /// 支付方式
    /// </summary>
    public struct PaymentMode
    {
        [JsonProperty("mode_id")]
        public string ModeId { get; set; }

        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("enable")]
        public bool Enable { get; set; }
    }

    /// <summary>
    /// 向服务器请求[支付方式]和[套餐价格]时的请求体
    /// </summary>
    public struct PaymentRatesDefine
    {
        /// <summary>
        /// 支付方式列表 可选值
        /// "FD":优付支付
        /// "Qrcode":微信支付保留字段，未实装
        /// "Certificate"：公对公支付，保留字段，未实装
        /// 注意客户端里1和2保留的作为本地支付使用，从0往后到MaxInt，都留作在线支付
        /// </summary>
        [JsonProperty("pay_mode_list")]
        public Dictionary<string, PaymentMode> PayModeList { get; set; }

        /// <summary>
        /// 套餐类型、价格以及是否可用列表
        /// </summary>
        [JsonProperty("pay_rates")]
        public List<PaymentRateItem> PayRates { get; set; }

        // 将对象序列化为 JSON 字符串
        public string ToJson()
        {
            // A null PayModeList or PayRates is written out as JSON null unless serializer
            // settings say otherwise.
            return JsonConvert.SerializeObject(this);
        }

        // 将 JSON 字符串反序列化为对象
        public static PaymentRatesDefine FromJson(string json)
        {
            // Keys of pay_mode_list become dictionary keys as given, for example "FD"; absent
            // lists stay null, so callers must check before iterating.
            return JsonConvert.DeserializeObject<PaymentRatesDefine>(json);
        }
    }
}
