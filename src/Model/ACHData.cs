namespace TalviBex.Model
{
    /// <summary>
    /// Bank account entered on the e-check page.
    /// </summary>
    public class ACHData
    {
        public string ABARouting { get; set; }
        public string ACHAccount { get; set; }
        /// <summary>
        /// The e-check page takes checking accounts only.
        /// </summary>
        public string ACHType { get; set; } = "Checking";

        public ACHData(string routingNumber, string accountNumber)
        {
            ABARouting = routingNumber;
            ACHAccount = accountNumber;
        }
    }
}
