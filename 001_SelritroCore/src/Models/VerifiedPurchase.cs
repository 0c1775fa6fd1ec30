/*
 * Purchase receipt sent for server checking; StoreId is 1 on Android, 2 on iOS, otherwise 0.
 */
namespace Selritro.Core.Models
{
    public class VerifiedPurchase
    {
        public string ProductId { get; set; }
        public string SignedData { get; set; }
        public string Signature { get; set; }
        public string TransactionId { get; set; }
        public int StoreId { get; set; }
    }
}
