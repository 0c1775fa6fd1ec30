namespace Selritro.Core.Models
{
	/// <summary>
	/// Has no JsonProperty attributes. StoreId uses the same numeric codes listed for
	/// InAppPurchase, and TransactionId is set only on Android.
	/// </summary>
	public class RestoreSubscription
	{
        /// <summary>
        /// Gets or sets the product id of the purchase.
        /// </summary>
        public string ProductId { get; set; }

        /// <summary>
        /// Gets or sets the purchase token that can be used to verify the purchase ane start a recurring subscription.
        /// </summary>
        public string Token { get; set; }

        /// <summary>
        /// Gets or sets the purchase token to avoid duplicate purchases. Only available on Android.
        /// </summary>
        public string TransactionId { get; set; }

		/// <summary>
		/// Gets or sets the aditional purchase data as it was passed on a purchase.
		/// </summary>
		public string Payload { get; set; }

        /// <summary>
        /// (Only Android) Returns where the purchase was made: 0 = Google Play, 1=App Store, 2=Amazon Store, 3=Windows Store, 4=Google Play NATIVE, 5=Amazon Store NATIVE
        /// </summary>
        public int StoreId { get; set; }
    }
}
