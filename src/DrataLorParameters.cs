/*
 * Holds a transaction's amount, description, type, payment method, callback, merchant reference
 * and order XML, all as text.
 */
namespace Dratalor.API
{
    public class DrataLorParameters
    {
        public string TransactionAmount { get; set; }
        public string Description { get; set; }
        public string TransactionType { get; set; }
        public string TransactionPaymentMethod { get; set; }
        public string CallBackUri { get; set; }
        public string MerchantReference { get; set; }
        public string OrderXMLData { get; set; }
    }
}
