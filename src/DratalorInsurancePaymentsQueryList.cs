/*
 * Carries the integer keys that PostQueryInsurancePaymentsList deserializes; the backing list is
 * created empty, so a new instance starts with a usable list.
 */
using System.Collections.Generic;
using System;
using System.Xml.Serialization;

namespace Dratalor.API
{
    [Serializable]
    [XmlRoot(Namespace = "http://www.dratalor.com")]
    public class DratalorInsurancePaymentsQueryList:BaseXmlDataObject<DratalorInsurancePaymentsQueryList>
    {
        public List<int> InsurancePaymentItems
        {
            get { return _insurancePaymentItems; }
            set { _insurancePaymentItems = value; }
        }
        private List<int> _insurancePaymentItems = new List<int>();
    }
}
