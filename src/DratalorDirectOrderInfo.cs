/*
 * XmlSerializer writes an order as one DratalorDirectOrderInfo element with each property as an
 * attribute, such as Amount="25.00". A null property writes no attribute.
 */
using System;
using System.Xml.Serialization;

namespace Dratalor.API
{
    [Serializable]
    [XmlRoot(Namespace = "http://www.dratalor.com")]
    public class DratalorDirectOrderInfo:BaseXmlDataObject<DratalorDirectOrderInfo>
    {
        [XmlAttribute]
        public string Amount { get; set; }
        [XmlAttribute]
        public string Description { get; set; }
        [XmlAttribute]
        public string Type { get; set; }
        [XmlAttribute]
        public string PaymentMethod { get; set; }
        [XmlAttribute]
        public string Reference { get; set; }
    }
}
