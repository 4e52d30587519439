/*
 * Request body for executing a sale: amount and survey data, billing address and account details,
 * processor and payment-method codes, plus token and recurrence fields, each serialized under its
 * JsonProperty name.
 */
using Newtonsoft.Json;

namespace TalviBex.Model
{
    public class ExecuteSaleData
    {
        [JsonProperty("ScriptId")]
        public int ScriptId { get; set; }

        [JsonProperty("Amount")]
        public string Amount { get; set; }

        [JsonProperty("MobileSurveyId")]
        public string MobileSurveyId { get; set; }

        [JsonProperty("SurveyData")]
        public string SurveyData { get; set; }

        /// <summary>
        /// Int code of the same kind as the Constants.PaymentMethodType values.
        /// </summary>
        [JsonProperty("PaymentMethodType")]
        public int PaymentMethodType { get; set; }

        [JsonProperty("BillingAddress")]
        public BillingAddress BillingAddress { get; set; }

        [JsonProperty("AccountInfo")]
        public AccountInfo AccountInfo { get; set; }

        [JsonProperty("LocalToken")]
        public string LocalToken { get; set; }

        [JsonProperty("NoProcessing")]
        public bool NoProcessing { get; set; }

        /// <summary>
        /// Nullable, as on Cart; when unset it serializes as JSON null under Newtonsoft's default
        /// settings.
        /// </summary>
        [JsonProperty("PaymentProcessorTypeId")]
        public int? PaymentProcessorTypeId { get; set; }

        [JsonProperty("Time")]
        public string Time { get; set; }

        [JsonProperty("OrderId")]
        public string OrderId { get; set; }

        [JsonProperty("RecurringPattern")]
        public string RecurringPattern { get; set; }

        [JsonProperty("IMEI")]
        public string IMEI { get; set; }

        [JsonProperty("IsHostedFormPayment")]
        public bool IsHostedFormPayment { get; set; }

        [JsonProperty("OmniToken")]
        public string OmniToken { get; set; }

        /// <summary>
        /// Defaults to USD, the same default as Cart.Currency.
        /// </summary>
        [JsonProperty("Currency")]
        public string Currency { get; set; } = "USD";
    }
}
