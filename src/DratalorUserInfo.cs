/*
 * Holds user details that PostGetDratalorUserInfo serializes as its request payload and rebuilds
 * from the reply; each property is written as an XML attribute.
 */
using System;
using System.Xml.Serialization;

namespace Dratalor.API
{
    [Serializable]
    [XmlRoot(Namespace = "http://www.dratalor.com")]
    public class DratalorUserInfo:BaseXmlDataObject<DratalorUserInfo>
    {
        [XmlAttribute]
        public string FirstName { get; set; }
        [XmlAttribute]
        public string LastName { get; set; }
        [XmlAttribute]
        public string Email { get; set; }
        [XmlAttribute]
        public string PhoneNumber { get; set; }
        [XmlAttribute]
        public string UserName { get; set; }
    }
}
