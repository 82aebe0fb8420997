/*
 * An order as XML: its five text fields are attributes, and LineItems is a child element with one
 * LineItem element per line. The gateway reads this XML from the dratalor_order_xml_data parameter
 * of /post_transaction.
 */
using System.Collections.Generic;
using System;
using System.Xml.Serialization;

namespace Dratalor.API
{
    [Serializable]
    [XmlRoot(Namespace = "http://www.dratalor.com")]
    public class Order:BaseXmlDataObject<Order>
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
        public List<LineItem> LineItems { get; set; }
    }
}
