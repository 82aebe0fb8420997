/*
 * Holds one insurance payment record that APIHelper.PostQueryInsurancePaymentItem deserializes
 * from the reply payload. Scalar properties map to XML attributes on the root element.
 */
using System;
using System.Xml.Serialization;

namespace Dratalor.API
{
    [Serializable]
    [XmlRoot(Namespace = "http://www.dratalor.com")]
    public class DratalorInsurancePaymentItem:BaseXmlDataObject<DratalorInsurancePaymentItem>
    {
        [XmlAttribute]
        public int MerchantTransactionKey { get; set; }
        [XmlAttribute]
        public string PaymentDataType { get; set; }
        [XmlAttribute]
        public decimal Amount { get; set; }
        [XmlAttribute]
        public DateTime DateCreated { get; set; }
        [XmlAttribute]
        public string Description { get; set; }
        [XmlAttribute]
        public string ConfirmationCode { get; set; }
        [XmlAttribute]
        public string PaymentMethod { get; set; }
        [XmlAttribute]
        public string TransactionState { get; set; }
        [XmlAttribute]
        public string Reference { get; set; }
        [XmlAttribute]
        public Guid TrackingGuid { get; set; }
        /// <summary>
        /// Nested as a child element; when the reply has no such element, the property stays null.
        /// </summary>
        public DratalorInsuranceOrderInfo DratalorInsuranceOrderInfo { get; set; }
    }
}
