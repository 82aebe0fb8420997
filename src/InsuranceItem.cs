/*
 * One insurance option, a name and an amount, written as attributes of a single element.
 */
using System;
using System.Xml.Serialization;

namespace Dratalor.API
{
    [Serializable]
    [XmlRoot(Namespace = "http://www.dratalor.com")]
    public class InsuranceItem:BaseXmlDataObject<InsuranceItem>
    {
        [XmlAttribute]
        public string Name { get; set; }
        [XmlAttribute]
        public string Amount { get; set; }
    }
}
