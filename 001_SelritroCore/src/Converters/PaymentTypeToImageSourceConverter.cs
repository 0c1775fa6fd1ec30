/*
 * Returns the bundled image file name for a payment type, as a binding converter that shows a card
 * or wallet logo.
 */
using System;
using System.Globalization;
using Selritro.Core.Common;
using Xamarin.Forms;

namespace Selritro.Core.Converters
{
	public class PaymentTypeToImageSourceConverter : IValueConverter
	{
		#region IValueConverter implementation

		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			// The value must be a PaymentType, or this cast throws.
			var paymentType = (CommonEnums.PaymentType)value;
            switch (paymentType)
            {
                case CommonEnums.PaymentType.Visa:
                    return "payment_visa.png";
				case CommonEnums.PaymentType.MasterCard:
                    return "payment_master.png";
				case CommonEnums.PaymentType.AmericanExpress:
                    return "payment_amex.png";
				case CommonEnums.PaymentType.Paypal:
                    return "payment_paypal.png";
                // Any payment type without its own logo falls back to the generic card image.
                default:
                    return "payment_generic_card.png";
            }
		}

		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			// Converting back gives an empty string, not a payment type.
			return String.Empty;
		}
		#endregion
	}
}
