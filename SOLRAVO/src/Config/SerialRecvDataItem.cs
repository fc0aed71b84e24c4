/*
 * Holds a serial receive entry's method name and optional enable flag for JSON.
 */
namespace SOLRAVO.Config
{
    public class SerialRecvDataItem
    {
        public string Method { get; set; }

        [Newtonsoft.Json.JsonProperty(NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public bool? Enable { get; set; }
    }
}
