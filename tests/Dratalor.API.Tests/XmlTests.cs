/*
 * Serializes an insurance order info with its name, start date and two item lists to XML and back,
 * checking that the values survive and that the output has no XML declaration.
 */
using System;
using System.Collections.Generic;
using Xunit;

namespace Dratalor.API.Tests
{
    public class XmlTests
    {
        [Fact]
        public void InsuranceOrderInfoRoundTripsWithItsLists()
        {
            var info = new DratalorInsuranceOrderInfo()
            {
                Name = "Ann Lee",
                PolicyStartDate = new DateTime(2026, 1, 2),
                Discounts = new List<InsuranceItem>() { new InsuranceItem() { Name = "No claims", Amount = "-20.00" } },
                PremiumCharges = new List<InsuranceItem>() { new InsuranceItem() { Name = "Tax", Amount = "5.50" }, new InsuranceItem() { Name = "Fee", Amount = "1.00" } }
            };

            string xml = DratalorInsuranceOrderInfo.SerializeAsXML(info, true);
            var copy = DratalorInsuranceOrderInfo.DeSerializeFromXML(xml, true);

            Assert.DoesNotContain("<?xml", xml);
            Assert.Equal("Ann Lee", copy.Name);
            Assert.Equal(new DateTime(2026, 1, 2), copy.PolicyStartDate);
            // Amount is a string, so "-20.00" is compared as text and must keep its sign and
            // trailing zeros.
            Assert.Equal("-20.00", copy.Discounts[0].Amount);
            // Checks that both premium items come back in their original order.
            Assert.Equal(new[] { "Tax", "Fee" }, copy.PremiumCharges.ConvertAll(item => item.Name));
        }
    }
}
