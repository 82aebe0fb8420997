/*
 * Holds insurance order details that APIHelper serializes to XML and sends as
 * dratalor_insurance_xml_data next to the direct-order XML when it builds an insurance order URL.
 * Scalar values are written as attributes on the root element.
 */
using System.Collections.Generic;
using System;
using System.Xml.Serialization;

namespace Dratalor.API
{
    /// <summary>
    /// These values are serialized as attributes in the dratalor.com namespace; renaming a property
    /// changes the wire format.
    /// </summary>
    [Serializable]
    [XmlRoot(Namespace = "http://www.dratalor.com")]
    public class DratalorInsuranceOrderInfo:BaseXmlDataObject<DratalorInsuranceOrderInfo>
    {
        [XmlAttribute]
        public string Name { get; set; }
        [XmlAttribute]
        public string Email { get; set; }
        [XmlAttribute]
        public string Phone { get; set; }
        [XmlAttribute]
        public string ProductCode { get; set; }
        [XmlAttribute]
        public string ProductType { get; set; }
        [XmlAttribute]
        public string Registration { get; set; }
        [XmlAttribute]
        public string RenewalStatus { get; set; }
        [XmlAttribute]
        public string SumInsured { get; set; }
        [XmlAttribute]
        public string BasicPremium { get; set; }
        [XmlAttribute]
        public string TotalPremium { get; set; }
        /// <summary>
        /// XmlSerializer writes DateTime attributes as xs:dateTime text, so the policy dates carry
        /// a time part as well as the date.
        /// </summary>
        [XmlAttribute]
        public DateTime PolicyStartDate { get; set; }
        [XmlAttribute]
        public DateTime PolicyEndDate { get; set; }
        [XmlAttribute]
        public string Location { get; set; }
        /// <summary>
        /// The four lists have no XmlAttribute, so they serialize as child elements; a list left
        /// null is omitted from the XML.
        /// </summary>
        public List<InsuranceItem> Discounts { get; set; }
        public List<InsuranceItem> Options { get; set; }
        public List<InsuranceItem> ExclusiveOptions { get; set; }
        public List<InsuranceItem> PremiumCharges { get; set; }
    }
}
