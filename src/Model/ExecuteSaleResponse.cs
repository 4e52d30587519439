/*
 * Sale result holding tokens, raw response data, a numeric status and a message; with no
 * JsonProperty attributes, Newtonsoft maps JSON keys to these property names.
 */
namespace TalviBex.Model
{
    public class ExecuteSaleResponse
    {
        public string PaymentToken { get; set; }

        public string LocalToken { get; set; }

        public string ResponseData { get; set; }

        public int Status { get; set; }

        public string Message { get; set; }
    }
}
