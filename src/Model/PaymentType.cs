/*
 * An immutable label and enabled flag for one payment option, both set once by the constructor; an
 * option is enabled unless the caller passes false.
 */
namespace TalviBex.Model
{
    public class PaymentType
    {
        public string Text { get; }
        public bool IsEnabled { get; }

        public PaymentType(string text, bool isEnabled = true)
        {
            this.Text = text;
            this.IsEnabled = isEnabled;
        }
    }
}
