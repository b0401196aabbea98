using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Xml.Linq;
using Newtonsoft.Json.Linq;
using Xunit;

namespace InvoiceData.Tests
{
    public class PurchaseTests
    {
        private static readonly string Store = "jxfpnew/" + Stand.Tax + ".dat";

        [Fact]
        public void UpJxfpSendsThePurchaseInvoicesOnce()
        {
            Stand.Reset();
            List<JObject> received = Stand.Received(BASEINFO.UpJxfp);

            string[] expected = Stand.Data["jx"].Select(fp => (string)fp["FPHM"]).OrderBy(s => s).ToArray();
            XElement[] sent = received.Where(r => (string)r["type"] == "2").Select(r => XElement.Parse((string)r["xml"])).ToArray();
            Assert.Equal(expected, sent.SelectMany(x => x.Elements("Fp")).Select(fp => (string)fp.Element("Fphm")).OrderBy(s => s).ToArray());
            Assert.All(Stand.Query(Store, "select FSBZ from JXFP").Rows.Cast<DataRow>(), dr => Assert.Equal(1L, dr[0]));
            Assert.Equal(DateTime.Now.ToString("yyyyMMdd"), Stand.Ini("CXRQ"));

            Assert.DoesNotContain(Stand.Received(BASEINFO.UpJxfp), r => (string)r["type"] == "2");
        }

        [Fact]
        public void ARefusedPostLeavesThemUnsentForTheNextRun()
        {
            Stand.Reset();
            BASEINFO.strFpcjHttp = "http://127.0.0.1:8088/refused";
            BASEINFO.UpJxfp();
            Assert.Equal(Stand.Data["jx"].Count(), Stand.Query(Store, "select FPHM from JXFP where FSBZ=0").Rows.Count);

            BASEINFO.getBase();
            List<JObject> received = Stand.Received(BASEINFO.UpJxfp);
            Assert.Equal(Stand.Data["jx"].Count(), received.Where(r => (string)r["type"] == "2")
                .Sum(r => XElement.Parse((string)r["xml"]).Elements("Fp").Count()));
            Assert.Equal(0, Stand.Query(Store, "select FPHM from JXFP where FSBZ=0").Rows.Count);
        }
    }
}
