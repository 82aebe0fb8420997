/*
 * One recipient of a payment request, written as a single element whose four properties are
 * attributes. Lists of it sit inside the payment request and query-list classes.
 */
using System;
using System.Xml.Serialization;

namespace Dratalor.API
{
    [Serializable]
    [XmlRoot(Namespace = "http://www.dratalor.com")]
    public class DratalorPaymentRequestRecepientDetailsInfo:BaseXmlDataObject<DratalorPaymentRequestRecepientDetailsInfo>
    {
        [XmlAttribute]
        public string Name { get; set; }
        [XmlAttribute]
        public string Email { get; set; }
        [XmlAttribute]
        public string PhoneNumber { get; set; }
        [XmlAttribute]
        public string Amount { get; set; }
    }
}
