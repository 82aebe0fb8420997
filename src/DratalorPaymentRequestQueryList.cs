/*
 * A recipient list as XML: Items becomes one element holding a
 * DratalorPaymentRequestRecepientDetailsInfo element for each entry.
 */
using System.Collections.Generic;
using System;
using System.Xml.Serialization;

namespace Dratalor.API
{
    [Serializable]
    [XmlRoot(Namespace = "http://www.dratalor.com")]
    public class DratalorPaymentRequestQueryList:BaseXmlDataObject<DratalorPaymentRequestQueryList>
    {
        public List<DratalorPaymentRequestRecepientDetailsInfo> Items { get; set; }
    }
}
