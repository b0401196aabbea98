using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Xunit;

namespace InvoiceData.Tests
{
    public class StartTests
    {
        private static string Click(FormInvoiceData form, string strPassword)
        {
            form.Controls["txtPassword"].Text = strPassword;
            ((Button)form.Controls["btnOk"]).PerformClick();
            return form.Controls["lblMsg"].Text;
        }

        [Fact]
        public void TheWindowAuthorizesOnlyTheRightCertificatePasswordThenUploads()
        {
            Stand.Reset();
            File.WriteAllText(Stand.TaxIni, "");
            BASEINFO.g_bCcsy = true;
            using (FormInvoiceData form = new FormInvoiceData())
            {
                form.Show();
                Assert.Equal("请输入证书密码", Click(form, ""));
                Assert.Equal("", File.ReadAllText(Stand.TaxIni));
                Assert.Contains("证书密码错误", Click(form, "wrong"));
                Assert.Equal("", Stand.Ini("SQZT"));

                Click(form, Stand.Disk("password"));
                Assert.Equal("1", Stand.Ini("SQZT"));
                Assert.Equal(DateTime.Now.ToString("yyyy-MM-dd"), Stand.Ini("SQRQ"));
                DateTime end = DateTime.Now.AddMinutes(3);
                while (form.Controls["lblMsg"].Text != "上传完成" && DateTime.Now < end)
                {
                    Application.DoEvents();
                    Thread.Sleep(50);
                }
                Assert.Equal("上传完成", form.Controls["lblMsg"].Text);
            }
        }

        [Fact]
        public void AnAuthorizedStartRunsHiddenUploadsAndExits()
        {
            Stand.Reset();
            ProcessStartInfo start = new ProcessStartInfo("mono", "InvoiceData.exe") { WorkingDirectory = Stand.Bin, UseShellExecute = false };
            start.EnvironmentVariables["MONO_IOMAP"] = "all";
            var received = Stand.Received(() =>
            {
                using (Process process = Process.Start(start))
                {
                    Assert.True(process.WaitForExit(180000));
                }
            });

            Assert.Contains("已经授权", Stand.Log());
            Assert.Contains("上传完成", Stand.Log());
            Assert.Contains(received, r => (string)r["type"] == "1");
            Assert.Contains(received, r => (string)r["type"] == "2");
            Assert.Contains(received, r => (string)r["type"] == "31");
        }
    }
}
