using System;
using System.Drawing;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using LogLib;

namespace InvoiceData
{
    /// <summary>
    /// 主窗口：首次使用时输入证书密码授权，之后在后台上传销项、进项发票和纳税人信息
    /// </summary>
    public class FormInvoiceData : Form
    {
        private Label lblTax = new Label();
        private TextBox txtPassword = new TextBox();
        private Button btnOk = new Button();
        private Label lblMsg = new Label();

        public FormInvoiceData()
        {
            string strTax = "";
            string strMachine = "";
            BASEINFO.checkDisk(ref strTax, ref strMachine);
            Text = "发票数据采集";
            ClientSize = new Size(380, 140);
            lblTax.SetBounds(12, 15, 360, 20);
            lblTax.Text = "税号：" + strTax;
            Label lblPassword = new Label();
            lblPassword.SetBounds(12, 48, 70, 20);
            lblPassword.Text = "证书密码：";
            txtPassword.SetBounds(85, 45, 170, 22);
            txtPassword.Name = "txtPassword";
            txtPassword.PasswordChar = '*';
            btnOk.SetBounds(265, 44, 100, 24);
            btnOk.Name = "btnOk";
            btnOk.Text = "授权";
            btnOk.Click += btnOk_Click;
            lblMsg.SetBounds(12, 85, 360, 40);
            lblMsg.Name = "lblMsg";
            Controls.AddRange(new Control[] { lblTax, lblPassword, txtPassword, btnOk, lblMsg });
            AcceptButton = btnOk;
        }

        protected override void SetVisibleCore(bool value)
        {
            base.SetVisibleCore(value && BASEINFO.g_bCcsy);
        }

        private void btnOk_Click(object sender, EventArgs e)
        {
            if (txtPassword.Text == "")
            {
                lblMsg.Text = "请输入证书密码";
                return;
            }
            StringBuilder strTax = new StringBuilder(100);
            StringBuilder strMsg = new StringBuilder(1024);
            if (!NSRJBXX.checkPassword(txtPassword.Text, strTax, strMsg))
            {
                lblMsg.Text = "未授权：" + strMsg;
                return;
            }
            string strIniFile = Application.StartupPath + "\\RESOURCE\\ini\\tax.ini";
            Program.ProfileWriteValue(strTax.ToString(), "SQZT", "1", strIniFile);
            Program.ProfileWriteValue(strTax.ToString(), "SQRQ", DateTime.Now.ToString("yyyy-MM-dd"), strIniFile);
            log.WriteLog("1", "内容", "", "授权成功");
            btnOk.Enabled = false;
            lblMsg.Text = "授权成功，正在上传数据";
            UpDataYsq();
        }

        /// <summary>
        /// 读取设置，后台上传销项发票、进项发票和纳税人信息；隐藏运行时上传完即退出
        /// </summary>
        public void UpDataYsq()
        {
            BASEINFO.setBase();
            BASEINFO.getBase();
            if (!IsHandleCreated)
            {
                CreateHandle();
            }
            Thread thread = new Thread(delegate ()
            {
                BASEINFO.UpData(null);
                BASEINFO.UpJxfp();
                BASEINFO.UpNsr();
                log.WriteLog("1", "内容", "", "上传完成");
                BeginInvoke(new MethodInvoker(delegate ()
                {
                    if (BASEINFO.g_bCcsy)
                    {
                        lblMsg.Text = "上传完成";
                    }
                    else
                    {
                        Close();
                    }
                }));
            });
            thread.IsBackground = true;
            thread.Start();
        }
    }
}
