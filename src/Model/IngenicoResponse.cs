/*
 * Transaction result fields: status and message, card details with a masked number, token fields
 * and two raw XML strings. With no JsonProperty attributes, Newtonsoft matches JSON keys to the
 * property names and ignores case when reading.
 */
namespace TalviBex.Model
{
    public sealed class IngenicoResponse
    {
        public int Status { get; set; }

        public string Message { get; set; }

        public string TransactionId { get; set; }

        public string ClientTransactionId { get; set; }

        public string CardholderName { get; set; }

        public string CardType { get; set; }

        public string CardExpiration { get; set; }

        public string TransactionType { get; set; }

        public string CardnumberMasked { get; set; }

        public string TransactionAmount { get; set; }

        public string TokenId { get; set; }

        public string TokenResponseCode { get; set; }

        public string XmlResponse { get; set; }

        public string XmlResponse2 { get; set; }

        public string TransactionTimestamp { get; set; }

        public string ResponseCode { get; set; }
    }
}
