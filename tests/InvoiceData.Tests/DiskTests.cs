using System;
using System.IO;
using System.Text;
using Xunit;

namespace InvoiceData.Tests
{
    public class DiskTests
    {
        [Fact]
        public void CheckPasswordRecordsTheDisksTaxNumberAndTheResult()
        {
            Stand.Reset();
            File.WriteAllText(Stand.TaxIni, "");
            string strTax = "", strMachine = "";
            Assert.True(BASEINFO.checkDisk(ref strTax, ref strMachine));
            Assert.Equal(Stand.Tax, strTax);
            Assert.Equal(Stand.Disk("machine"), strMachine);

            StringBuilder sbTax = new StringBuilder(100), sbMsg = new StringBuilder(1024);
            Assert.False(NSRJBXX.checkPassword("wrong", sbTax, sbMsg));
            Assert.Equal("1", Stand.Ini("ERROR"));
            Assert.True(NSRJBXX.checkPassword(Stand.Disk("password"), sbTax, sbMsg));
            Assert.Equal(Stand.Tax, sbTax.ToString());
            Assert.Equal("0", Stand.Ini("ERROR"));
            Assert.Equal(Stand.Disk("password"), Stand.Ini("PW1"));
        }

        [Fact]
        public void WithoutADiskNothingIsCheckedAndTheTaxNumberComesFromTheRegistry()
        {
            Stand.Reset();
            File.WriteAllText(Stand.TaxIni, "");
            string strDisk = Path.Combine(Stand.Bin, "taxdisk.ini");
            string strState = File.ReadAllText(strDisk);
            try
            {
                File.WriteAllText(strDisk, strState.Replace("present=1", "present=0"));
                string strTax = "", strMachine = "";
                Assert.False(BASEINFO.checkDisk(ref strTax, ref strMachine));
                Assert.Equal(Stand.Tax, strTax);
                Assert.False(NSRJBXX.checkPassword(Stand.Disk("password"), new StringBuilder(100), new StringBuilder(1024)));
                Assert.Equal("", File.ReadAllText(Stand.TaxIni));
            }
            finally
            {
                File.WriteAllText(strDisk, strState);
            }
        }
    }
}
