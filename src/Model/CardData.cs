/*
 * Card-reader data with no JSON attributes; its device, serial, track and encrypted-track fields
 * match same-named properties on Cart.
 */
namespace TalviBex.Model
{
	public class CardData
	{
		#region vars

		public string Device { get; set; }

		public string Serial { get; set; }

		public string Track1 { get; set; }

		public string Track2 { get; set; }

		public string EncryptedTrack { get; set; }

		public string CardHolder { get; set; }

		public string MaskedPan { get; set; }

		public string CardExpiryMonth { get; set; }

		public string CardExpiryYear { get; set; }


		#endregion

	}
}
