/*
 * Maps the JSON fields version, bind_device and customer_type onto a struct; absent fields stay
 * null, false and zero.
 */
using System;
using Newtonsoft.Json;

namespace LorvadexMain.Utils
{
    public struct REGFILEBASEINFO
    {
        [JsonProperty("version")]
        public string Version { get; set; }

        [JsonProperty("bind_device")]
        public bool BindDevice { get; set; }

        [JsonProperty("customer_type")]
        public int CustomerType { get; set; }
    }
}
