/*
 * A payment request as XML: Amount, Description and Reference are attributes. Recepients has no
 * XmlAttribute, so it becomes a child element holding one element per recipient.
 */
using System.Collections.Generic;
using System;
using System.Xml.Serialization;

namespace Dratalor.API
{
    [Serializable]
    [XmlRoot(Namespace = "http://www.dratalor.com")]
    public class DratalorPaymentRequestInfo:BaseXmlDataObject<DratalorPaymentRequestInfo>
    {
        [XmlAttribute]
        public string Amount { get; set; }
        [XmlAttribute]
        public string Description { get; set; }
        [XmlAttribute]
        public string Reference { get; set; }
        public List<DratalorPaymentRequestRecepientDetailsInfo> Recepients { get; set; }
    }
}
