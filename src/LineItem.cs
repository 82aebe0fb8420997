/*
 * One order line, a description and an amount, written by XmlSerializer as attributes of one
 * LineItem element.
 */
using System;
using System.Xml.Serialization;

namespace Dratalor.API
{
    [Serializable]
    [XmlRoot(Namespace = "http://www.dratalor.com")]
    public class LineItem:BaseXmlDataObject<LineItem>
    {
        [XmlAttribute]
        public string Description { get; set; }
        [XmlAttribute]
        public string Amount { get; set; }
    }
}
