using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Newtonsoft.Json.Linq;
using Xunit;

namespace InvoiceData.Tests
{
    public class NsrTests
    {
        private static readonly string Store = "nsrnew/" + Stand.Tax + ".dat";

        [Fact]
        public void UpNsrStoresAndSendsTheTaxpayerRecords()
        {
            Stand.Reset();
            List<JObject> received = Stand.Received(BASEINFO.UpNsr);

            Dictionary<string, XElement> sent = received.ToDictionary(r => (string)r["type"], r => XElement.Parse((string)r["xml"]));
            Assert.Equal(new[] { "31", "32", "33", "34", "35", "36" }, sent.Keys.OrderBy(k => k).ToArray());
            Assert.Equal(Stand.Tax, (string)sent["31"].Element("NSRJBXX").Element("NSRSBH"));
            Assert.False(string.IsNullOrEmpty((string)sent["31"].Element("NSRJBXX").Element("NSRMC")));
            Assert.Equal(3, sent["32"].Elements("NSR").Count(n => (string)n.Element("NAME") != ""));
            Assert.True(sent["35"].Elements("LRB").Count() >= 2);
            Assert.True(sent["36"].Elements("ZCFZB").Count() >= 2);
            Assert.Equal(sent["33"].Elements("ZSXM").Count(), Stand.Query(Store, "select * from ZSXX where FSBZ=1").Rows.Count);
            Assert.Equal(sent["34"].Elements("WFXM").Count(), Stand.Query(Store, "select * from WZXX where FSBZ=1").Rows.Count);
            Assert.Equal(4, Stand.Query(Store, "select * from NSRJBXX where FSBZ=1 and XMLDATA<>''").Rows.Count);
        }

        [Fact]
        public void AWrongCertificatePasswordFailsTheLoginAndStoresNothing()
        {
            Stand.Reset("00000000");
            List<JObject> received = Stand.Received(BASEINFO.UpNsr);

            Assert.Empty(received);
            Assert.Equal(0, Stand.Query(Store, "select * from NSRJBXX where XMLDATA<>''").Rows.Count);
            Assert.Equal(0, Stand.Query(Store, "select * from ZSXX").Rows.Count);
            Assert.Contains("证书密码错误", Stand.Log());
        }
    }
}
