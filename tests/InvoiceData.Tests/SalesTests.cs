using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Newtonsoft.Json.Linq;
using Xunit;

namespace InvoiceData.Tests
{
    public class SalesTests
    {
        private static readonly string Store = "xxfpnew/" + Stand.Tax + Stand.Disk("machine") + ".dat";

        [Fact]
        public void UpDataSendsTheServiceInvoicesOnceAndMarksThemSent()
        {
            Stand.Reset();
            List<JObject> received = Stand.Received(() => BASEINFO.UpData(null));

            string[] expected = Stand.Data["web"].Select(fp => (string)fp["FPHM"]).OrderBy(s => s).ToArray();
            XElement[] sent = received.Where(r => (string)r["type"] == "1").Select(r => XElement.Parse((string)r["xml"])).ToArray();
            Assert.Equal(expected, sent.SelectMany(x => x.Elements("Fp")).Select(fp => (string)fp.Element("Fphm")).OrderBy(s => s).ToArray());
            XElement listed = sent.SelectMany(x => x.Elements("Fp")).First(fp => (string)fp.Element("Qdbz") == "1");
            Assert.NotEmpty(listed.Elements("Sph"));
            Assert.Contains(received, r => (string)r["type"] == "4");
            Assert.All(Stand.Query(Store, "select FSBZ from XXFP").Rows.Cast<System.Data.DataRow>(), dr => Assert.Equal(1L, dr[0]));
            Assert.ThrowsAny<System.Exception>(() => Stand.Query(Store, "select count(*) from XXFP", ""));

            received = Stand.Received(() => BASEINFO.UpData(null));
            Assert.DoesNotContain(received, r => (string)r["type"] == "1");
            Assert.Contains("没有发票", Stand.Log());
        }

        [Fact]
        public void OverAHundredUnsentInvoicesGoInChunksThatEachKeepTheirXml()
        {
            Stand.Reset();
            string strMachine = Stand.Disk("machine");
            BASEINFO.CreateLocalDB(new List<REGINFO> { new REGINFO { strCode = Stand.Tax, strMachine = strMachine } }, 2);
            JArray fps = new JArray(Enumerable.Range(1, 150).Select(i => new JObject
            {
                ["FPZL"] = "04", ["FPDM"] = "3700194130", ["FPHM"] = (10000000 + i).ToString(), ["KPRQ"] = "2026-11-02 10:00:00",
                ["ZFBZ"] = 0, ["QDBZ"] = 0, ["MX"] = new JArray(new JObject { ["SPMC"] = "货物" + i })
            }));
            Assert.True(XXInvoice.WriteXxfp(new List<string> { fps.ToString() }, Stand.Tax, strMachine));

            List<XXINVOICE> chunks = new List<XXINVOICE>();
            Assert.True(BASEINFO.getXxfp(Stand.Tax, strMachine, ref chunks));

            Assert.Equal(2, chunks.Count);
            string[][] fphm = chunks.Select(c => XElement.Parse(c.strXmlData).Elements("Fp").Select(fp => (string)fp.Element("Fphm")).ToArray()).ToArray();
            Assert.Equal(150, fphm[0].Concat(fphm[1]).Distinct().Count());
            Assert.Equal("货物150", (string)XElement.Parse(chunks[1].strXmlData).Elements("Fp").Last().Element("Sph").Element("Spmc"));
        }
    }
}
