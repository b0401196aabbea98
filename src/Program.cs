using CSkin;
using HtmlAgilityPack;
using LogLib;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SQLite;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Web;
using System.Windows.Forms;

namespace InvoiceData
{
    internal static class Program
    {
        [DllImport("fprz.dll", CallingConvention = CallingConvention.StdCall)]
        private static extern bool isInstallOcx();

        [DllImport("fprz.dll", CallingConvention = CallingConvention.StdCall)]
        private static extern bool installOcx();

        [DllImport("kernel32")]
        private static extern long WritePrivateProfileString(string section, string key, string val, string filePath);

        [DllImport("kernel32")]
        private static extern int GetPrivateProfileString(string section, string key, string def, StringBuilder retVal, int size, string filePath);

        [DllImport("AlritecRenderUpdateApp.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern int DetectVersion(StringBuilder strMsg);

        public static void ProfileWriteValue(string section, string key, string value, string path)
        {
            WritePrivateProfileString(section, key, value, path);
        }

        public static string ProfileReadValue(string section, string key, string path)
        {
            StringBuilder stringBuilder = new StringBuilder(255);
            GetPrivateProfileString(section, key, "", stringBuilder, 255, path);
            return stringBuilder.ToString().Trim();
        }

        [STAThread]
        private static void Main(string[] args)
        {
            try
            {
                Application.EnableVisualStyles();
                Application.SetCompatibleTextRenderingDefault(false);
                var process = RunningInstance();
                if (process != null)
                {
                    log.WriteLog("1", "内容", "", "已经运行");
                    return;
                }
                if (!isInstallOcx())
                {
                    log.WriteLog("1", "内容", "", "未安装OCX");
                    if (installOcx())
                    {
                        log.WriteLog("1", "内容", "", "安装OCX成功");
                    }
                    else
                    {
                        log.WriteLog("1", "内容", "", "安装OCX失败");
                    }
                }
                string text = AppDomain.CurrentDomain.BaseDirectory;
                Directory.SetCurrentDirectory(text);
                int num = text.LastIndexOf(Path.DirectorySeparatorChar);
                text = text.Substring(0, num);
                if (process == null)
                {
                    string text2 = text + "\\RESOURCE\\ini\\sysparam.ini";
                    string text3 = DateTime.Now.ToString("yyyy-MM-dd HH");
                    string a = ProfileReadValue("AutoUpgrade", "AutoDate", text2);
                    if (text3 != a)
                    {
                        ProfileWriteValue("AutoUpgrade", "AutoDate", text3, text2);
                        string text4 = "AlritecRenderUpdateApp.xml";
                        int num2 = DetectVersion(new StringBuilder(text4));
                        if (num2 != 0)
                        {
                            string text5 = text + "\\" + text4;
                            File.Delete(text5);
                        }
                        else
                        {
                            Process.Start(new ProcessStartInfo
                            {
                                FileName = "AlritecRenderUpdate.exe  ",
                                Arguments = "",
                                WindowStyle = ProcessWindowStyle.Normal
                            }).WaitForExit();
                            string text5 = text + "\\" + text4;
                            File.Delete(text5);
                        }
                    }
                }
                string str3 = text;
                string text8 = str3 + "\\RESOURCE\\ini\\tax.ini";
                string rqq = DateTime.Now.ToString("yyyy-MM-dd");
                string tax = "";
                string dis = "";
                BASEINFO.checkDisk(ref tax, ref dis);
                if (args.Length > 0)
                {
                    string txt = "";
                    if (BASEINFO.getKpPath(tax, dis, ref txt))
                    {
                        txt += "\\Bin\\Alritec.Framework.Startup.exe";
                        if (!File.Exists(txt))
                        {
                            MessageBox.Show("请安装开票软件之后再试", "提示", MessageBoxButtons.OK, MessageBoxIcon.Exclamation, MessageBoxDefaultButton.Button1, MessageBoxOptions.DefaultDesktopOnly);
                            return;
                        }
                    }
                    else
                    {
                        MessageBox.Show("请安装开票软件之后再试", "提示", MessageBoxButtons.OK, MessageBoxIcon.Exclamation, MessageBoxDefaultButton.Button1, MessageBoxOptions.DefaultDesktopOnly);
                        return;
                    }
                }
                if (UTool.IsXp())
                {
                    string path = "C:\\WINDOWS\\WinSxS\\x86_Microsoft.VC90.CRT_1fc8b3b9a1e18e3b_9.0.21022.8_x-ww_d08d0375\\msvcr90.dll";
                    if (!File.Exists(path))
                    {
                        Process.Start(new ProcessStartInfo
                        {
                            FileName = str3 + "\\vcredist_x86.exe",
                            Arguments = "/q:a /c:\"msiexec /i vcredist.msi /qn /l*v %temp%\\vcredist_x86.log\"",
                            WindowStyle = ProcessWindowStyle.Hidden
                        });
                    }
                }
                StringBuilder stringBuilder = new StringBuilder();
                StringBuilder stringBuilder2 = new StringBuilder();
                GetPrivateProfileString(tax.ToString(), "SQRQ", "", stringBuilder2, 20, text8);
                GetPrivateProfileString(tax.ToString(), "SQZT", "0", stringBuilder, 20, text8);
                if (stringBuilder.ToString() == "0")
                {
                    log.WriteLog("1", "内容", "", "未授权");
                    BASEINFO.g_bCcsy = true;
                    FormInvoiceData form = new FormInvoiceData();
                    Application.Run(form);
                }
                else
                {
                    log.WriteLog("1", "内容", "", "已经授权");
                    BASEINFO.g_bCcsy = false;
                    if (args.Length > 0)
                    {
                        MessageBox.Show("认证成功！", "提示", MessageBoxButtons.OK, MessageBoxIcon.Exclamation, MessageBoxDefaultButton.Button1, MessageBoxOptions.DefaultDesktopOnly);
                    }
                    FormInvoiceData formInvoiceData = new FormInvoiceData();
                    formInvoiceData.Visible = false;
                    formInvoiceData.ShowInTaskbar = false;
                    formInvoiceData.UpDataYsq();
                    Application.Run(formInvoiceData);
                }
            }
            catch (Exception ex)
            {
                string exceptionMsg = GetExceptionMsg(ex, string.Empty);
                log.WriteLog("3", "异常错误", "", exceptionMsg);
                log.WriteError(ex);
                return;
            }
        }

        public static Process RunningInstance()
        {
            var currentProcess = Process.GetCurrentProcess();
            Process[] processesByName = Process.GetProcessesByName(currentProcess.ProcessName);
            Process[] array = processesByName;
            foreach (var process in array)
            {
                if (process.Id != currentProcess.Id && Assembly.GetExecutingAssembly().Location.Replace("/", "\\") == currentProcess.MainModule.FileName)
                {
                    return process;
                }
            }
            return null;
        }

        public static void KillProcess(string processName)
        {
            Process[] processes = Process.GetProcesses();
            Process[] array = processes;
            foreach (Process process in array)
            {
                if (process.ProcessName == processName)
                {
                    process.Kill();
                }
            }
        }

        private static void Application_ThreadException(object sender, ThreadExceptionEventArgs e)
        {
            string exceptionMsg = GetExceptionMsg(e.Exception, e.ToString());
            log.WriteLog("3", "异常错误", "", exceptionMsg);
            MessageBox.Show("系统发生未知错误必须关闭程序！", "系统错误", MessageBoxButtons.OK, MessageBoxIcon.Hand);
            Environment.Exit(0);
        }

        private static void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            string exceptionMsg = GetExceptionMsg(e.ExceptionObject as Exception, e.ToString());
            log.WriteLog("3", "异常错误", "", exceptionMsg);
            MessageBox.Show("系统发生未知错误必须关闭程序！", "系统错误", MessageBoxButtons.OK, MessageBoxIcon.Hand);
            Environment.Exit(0);
        }

        private static string GetExceptionMsg(Exception ex, string backStr)
        {
            StringBuilder stringBuilder = new StringBuilder();
            stringBuilder.AppendLine("****************************异常文本****************************");
            stringBuilder.AppendLine("【出现时间】：" + DateTime.Now.ToString());
            if (ex != null)
            {
                stringBuilder.AppendLine("【异常类型】：" + ex.GetType().Name);
                stringBuilder.AppendLine("【异常信息】：" + ex.Message);
                stringBuilder.AppendLine("【堆栈调用】：" + ex.StackTrace);
            }
            else
            {
                stringBuilder.AppendLine("【未处理异常】：" + backStr);
            }
            stringBuilder.AppendLine("***************************************************************");
            return stringBuilder.ToString();
        }
    }
    public class SqliteSet
    {
        //声明SQLite对象
        private static System.Data.SQLite.SQLiteCommand sqlite;
        private static System.Data.Common.DbTransaction trans;
        public static bool SetPassword(string strTax, string strDbPath)
        {
            string strPassword = UTool.HmacSHA256(strTax, "HMAC_KEY_PLACEHOLDER");
            strPassword = "";
            System.Data.SQLite.SQLiteCommand myCommand = new SQLiteCommand();

            try
            {
                if (!System.IO.File.Exists(strDbPath))
                {
                    return false;
                }
                myCommand.Connection = new System.Data.SQLite.SQLiteConnection("Data Source=" + strDbPath.Replace("\\", "/") + ";Password=" + strPassword);
                myCommand.Connection.Open();
            }
            catch { }

            strPassword = UTool.HmacSHA256(strTax, "HMAC_KEY_PLACEHOLDER");
            myCommand.Connection.ChangePassword(strPassword);
            myCommand.Connection.Close();
            myCommand.Connection.Dispose();
            myCommand.Dispose();
            return true;
        }
        /// <summary>
        /// 打开标准设置临时数据库
        /// </summary>
        /// <param name="strSetPath"></param>
        public static void Open(string strSetPath)
        {
            try
            {
                string filename = strSetPath;
                if (!System.IO.File.Exists(filename))
                {
                    return;
                }
                sqlite = new System.Data.SQLite.SQLiteCommand();
                sqlite.Connection = new System.Data.SQLite.SQLiteConnection("Data Source=" + filename.Replace("\\", "/") + ";Password=");
                sqlite.Connection.Open();
            }
            catch (Exception ex)
            {
                string errstr = ex.Message;
            }
        }
        //关闭数据库
        public static void Close()
        {
            try
            {
                if (trans != null)
                {
                    trans.Dispose();
                }
                sqlite.Connection.Close();
                sqlite.Connection.Dispose();
                sqlite.Dispose();
            }
            catch (System.Exception ex)
            {
            }
        }
        public static void Commit()
        {
            try
            {
                trans.Commit();
            }
            catch (Exception ex)
            {
            }
        }
        public static void BeginTransaction()
        {
            try
            {
                trans = sqlite.Connection.BeginTransaction();
            }
            catch (Exception ex)
            {
            }
        }
        public static void Rollback()
        {
            try
            {
                trans.Rollback();
            }
            catch (Exception ex)
            {
            }
        }
        //返回一个数据表
        public static DataTable ExecuteDataTable(string queryStr)
        {
            sqlite.CommandText = queryStr;
            SQLiteDataReader reader = sqlite.ExecuteReader();
            DataTable dt = new DataTable();
            dt.Load(reader);
            return dt;
        }
        public static string ExecuteScalar(string queryStr)
        {
            try
            {
                sqlite.CommandText = queryStr;
                Object obj = sqlite.ExecuteScalar();
                return (string)obj;
            }
            catch
            {
                return "";
            }

        }
        //执行一个非查询语句
        public static int ExecuteNonQuery(string sqlstr)
        {
            try
            {
                sqlite.CommandText = sqlstr;
                Object obj = sqlite.ExecuteNonQuery();
                return (int)obj;
            }
            catch
            {
                return 0;
            }
        }
    }
    public class SqliteJx
    {
        //声明SQLite对象
        private static System.Data.SQLite.SQLiteCommand sqlite;
        private static System.Data.Common.DbTransaction trans;
        /// <summary>
        /// 打开开票软件数据库
        /// </summary>
        /// <param name="strTax"></param>
        /// <param name="strJxPath"></param>
        /// <returns></returns>
        public static bool Open(string strTax, string strJxPath)
        {
            try
            {
                string filename = strJxPath;
                if (!System.IO.File.Exists(filename))
                {
                    return false;
                }
                sqlite = new System.Data.SQLite.SQLiteCommand();
                string passWord = UTool.HmacSHA256(strTax, "HMAC_KEY_PLACEHOLDER");
                sqlite.Connection = new System.Data.SQLite.SQLiteConnection("Data Source=" + filename.Replace("\\", "/") + ";Password=" + passWord);
                sqlite.Connection.Open();
                return true;
            }
            catch
            {
                return false;
            }
        }
        //关闭数据库
        public static void Close()
        {
            try
            {
                if (trans != null)
                {
                    trans.Dispose();
                }
                sqlite.Connection.Close();
                sqlite.Connection.Dispose();
                sqlite.Dispose();
            }
            catch
            {
            }
        }
        public static void Commit()
        {
            try
            {
                trans.Commit();
            }
            catch
            {

            }
        }
        public static void BeginTransaction()
        {
            try
            {
                trans = sqlite.Connection.BeginTransaction();
            }
            catch
            {

            }
        }
        public static void Rollback()
        {
            try
            {
                trans.Rollback();
            }
            catch
            {
            }
        }
        //返回一个数据表
        public static DataTable ExecuteDataTable(string queryStr)
        {
            sqlite.CommandText = queryStr;
            SQLiteDataReader reader = sqlite.ExecuteReader();
            DataTable dt = new DataTable();
            dt.Load(reader);
            return dt;
        }
        public static string ExecuteScalar(string queryStr)
        {
            try
            {
                sqlite.CommandText = queryStr;
                Object obj = sqlite.ExecuteScalar();
                return (string)obj;
            }
            catch
            {
                return "";
            }

        }
        //执行一个非查询语句
        public static int ExecuteNonQuery(string sqlstr)
        {
            try
            {
                sqlite.CommandText = sqlstr;
                Object obj = sqlite.ExecuteNonQuery();
                return (int)obj;
            }
            catch
            {
                return 0;
            }
        }
    }
    public class AUTHHELLO
    {
        public string key1 { get; set; }
        public string key2 { get; set; }
        public string key3 { get; set; }
    }
    public class LXRDATA
    {
        public string strNsrdjxh;
        public string strNsrmc;
        public string strRole_type;
        public string strName;
        public string strID;
        public string strMobile;
        public string strTelphone;
        public string strEmail;
        public string strGender;
        public string strAge;
    }
    public class ZSXMDATA
    {
        public string strNsrdjxh;
        public string strSsrqq;
        public string strSsrqz;
        public string strJkjzrq;
        public string strJkfsrq;
        public string strKszt;
        public string strZsxm;
        public string strKszl;
        public string strJsje;
        public string strSl;
        public string strSjje;
    }
    public class WZXXDATA
    {
        public string strDjrq;
        public string strZywfwzss;
        public string strZywfwzsddm;
        public string strZywfwzsdmc;
        public string strWfwzlxdm;
        public string strWfwzlxmc;
        public string strWfwzztmc;
        public string strClcfjdrq;
        public string strClbf;
        public string strLarq;
        public string strXgzt;
    }
    public class NSRDATA
    {
        public string strNsrsbh;
        public string strNsrdjxh;
        public string strNsrmc;
        public string strDlhy_dm;
        public string strDlhymc;
        public string strCy_dm;
        public string strCymc;
        public string strScjydz;
        public string strDsswjg_dm;
        public string strDsswjgmc;
        public string strKprq_min;
        public string strKprq_min_month;
        public string strNsrztmc;
        public string strZzsnsrlx_id;
        public string strNsrxydj_id;
        public string strLhpj_jb;
        public string strLhpj_df;
        public string strPd_nd;
        public string strKhyhhh;
        public string strJkzh;
        public string strJkzhmc;
        public string strSfxyzt_id;
        public string strNsrlx;//纳税人类型
        public string strSqrq;
    }
    public class SBXMDATA
    {
        public string strNsrdjxh;
        public string strSsrqq;
        public string strSsrqz;
        public string strSbrq;
        public string strXgrq;
        public string strZsxm;
        public string strQbxssr;
        public string strYsxssr;
        public string strYnse;
        public string strYjse;
        public string strYbtse;
        public string strJmse;
    }
    public class LRBKMDATA
    {
        public string strKmmc;
        public string strBqje;
        public string strSqje;
    }
    public class LRBDATA
    {
        public string strNsrdjxh;
        public string strSsyf;
        public string strSsrqq;
        public string strSsrqz;
        public string strSbrq;
        public string strKmnr;
        public List<LRBKMDATA> lstLrbkmData;
    }
    public class ZCFZBKMDATA
    {
        public string strKmmc;
        public string strQmye;
        public string strNcye;
    }
    public class ZCFZBDATA
    {
        public string strNsrdjxh;
        public string strSsyf;
        public string strSsrqq;
        public string strSsrqz;
        public string strSbrq;
        public string strKmnr;
        public List<ZCFZBKMDATA> lstZcfzbkmData;
    }
}
