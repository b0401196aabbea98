using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using System.Runtime.InteropServices;

using HtmlAgilityPack;
using HtmlDocument = HtmlAgilityPack.HtmlDocument;
using System.IO;
using Newtonsoft.Json;
using System.Security.Cryptography;
using System.Net;

namespace InvoiceData
{
    class NSRJBXX
    {
     [DllImport("kernel32")]
     private static extern long WritePrivateProfileString(string section, string key, string val, string filePath); 

     [DllImport("kernel32")]
     private static extern int GetPrivateProfileString(string section, string key, string def, StringBuilder retVal, int size, string filePath);
    
     [DllImport("fprz.dll")]
    private static extern bool isInstallOcx();

     [DllImport("fprz.dll")]
     private static extern bool installOcx();

    [DllImport("fprz.dll")]
    private static extern int isPassword(string strPassword,StringBuilder strTax,StringBuilder strMsg);

    [DllImport("fprz.dll")]
    private static extern bool getClientHello(String strPassword, StringBuilder strClientHello, StringBuilder strMsg);


    [DllImport("fprz.dll")]
    private static extern bool getAuthHello(String strPassword, String strClientHello, StringBuilder strAuthHello, StringBuilder strMsg);

    [DllImport("ReadAreaCode.dll", CallingConvention = CallingConvention.Cdecl)]
    private static extern void GetRealTaxCode(StringBuilder szTax, string szJSDiskDll);


     [DllImport("wininet.dll", CharSet = CharSet.Auto, SetLastError = true)]
     public static extern bool InternetSetCookie(string lpszUrlName, string lbszCookieName, string lpszCookieData); 

     [DllImport("wininet.dll",  SetLastError = true)]
    private static extern bool InternetGetCookieEx(
         string url,
          string cookieName,
          StringBuilder cookieData,
          ref int size,
          Int32 flags,
          IntPtr pReserved);

    [DllImport("ReadAreaCode.dll", CallingConvention = CallingConvention.Cdecl)]
     private static extern void GetAreaCode(StringBuilder szSwjgdm, string szJSDiskDll); 

    private static CookieContainer cookies = new CookieContainer();

		
    	public static bool getSwjgdm(ref string strSwjgdm)
        {
            try
            {
                StringBuilder strError = new StringBuilder(100, 100);
                StringBuilder szSwjgdm = new StringBuilder(100, 100);

                GetAreaCode(szSwjgdm, Application.StartupPath + "\\JSDiskDLL.dll");

                strSwjgdm = szSwjgdm.ToString();
                if (strSwjgdm.Trim() == "")
                {
                    return false;
                }
                return true;
            }
            catch
            {
                return false;
            }
        }
     public static string insertCookie()
        {
            string strUrl = "https://etax.shandong.chinatax.gov.cn";
            string strCookie = CHttp.cookies.GetCookieHeader(new Uri(strUrl)).ToString();

            string m_strAllCookie = strCookie;
            string strTmp;
            strTmp="";
            foreach (string k in m_strAllCookie.Split(';'))
            {
                strTmp = k;
                string[] nameAndValue = k.Split('=');

                if (nameAndValue.Length == 2)
                {
                    NSRJBXX.InternetSetCookie(strUrl, nameAndValue[0], nameAndValue[1] + ";expires=Sun,22-Feb-2099 00:00:00 GMT");
                }
            }
            return strTmp;
        }
     public static bool SetHttpHead(HttpWebRequest request, string id)
    {
        try
    	{
        request.ServicePoint.Expect100Continue = false;
        request.ContentType = "application/x-www-form-urlencoded";
        request.Host = "etax.shandong.chinatax.gov.cn";
        request.KeepAlive = true;
        request.Referer = "https://etax.shandong.chinatax.gov.cn/enterprise/dzswjlogin/dzswj_login.jsp?type=main";
        request.Accept = "text/html, application/xhtml+xml, image/jxr, */*";
        request.Headers.Set("Accept-Language", "zh-CN");
        request.Headers.Set("Accept-Encoding", "gzip, deflate");
        request.UserAgent = "Mozilla/5.0 (Windows NT 10.0; WOW64; Trident/7.0; rv:11.0) like Gecko";
        request.Headers.Set("Pragma", "no-cache");
        request.AllowAutoRedirect = false;
        if (id != "")
        {
            request.Headers.Set("Cookie", id);
        }
        return true;
    	}
        catch
        {
        return false;
        }

    }



    public static bool checkPassword(String strPassword, StringBuilder strTax, StringBuilder strMsg)
    {
        if (!NSRJBXX.isInstallOcx())
        {
            if (!NSRJBXX.installOcx())
            {
                return false;
            }
        }

        String strAppPath = Application.StartupPath;
        int val = isPassword(strPassword, strTax, strMsg);
        if (val == 0)
        {
            String strConfigFile = strAppPath + "\\RESOURCE\\ini\\tax.ini";
            WritePrivateProfileString(strTax.ToString(), "PW1", strPassword, strConfigFile);
            WritePrivateProfileString(strTax.ToString(), "ERROR", "0", strConfigFile);
            return true;
        }
        else if (val == 1)
        {
            String strConfigFile = strAppPath + "\\RESOURCE\\ini\\tax.ini";
            GetRealTaxCode(strTax, Application.StartupPath + "\\JSDiskDLL.dll");

            WritePrivateProfileString(strTax.ToString(), "PW1", strPassword, strConfigFile);
            WritePrivateProfileString(strTax.ToString(), "ERROR", "1", strConfigFile);
            return false;
        }
        else if (val == 2)
        {
            return false;
        }
        return false;
    }

    public static string g_strSqrq;
    public static string g_strSwjgdm;

    
    public static  bool getLrbnr(string strUrl, ref string strKm, ref List<LRBKMDATA> lstLrbkmData)
    {
        try
        {
            string strPost = "";
            string strXml = "";
            bool bRet = CHttp.httpPost(strUrl, strPost, ref strXml);
            if (bRet)
            {
                HtmlWeb objWeb = new HtmlWeb();

                HtmlDocument doc = new HtmlDocument();
                doc.LoadHtml(strXml);

                HtmlNode table = doc.DocumentNode.SelectSingleNode("//table");

                HtmlNodeCollection tbodies = null;

                if (table == null)
                {
                }
                else
                {
                    tbodies = table.SelectNodes(".//tr");
                    if (tbodies != null && tbodies.Count > 0)
                    {
                        int iTrIndex = 0;
                        foreach (HtmlNode tbody in tbodies)
                        {
                            HtmlNodeCollection tdCollection = tbody.SelectNodes("td");
                            int iTdIndex = 0;
                            LRBKMDATA objLrbkmData = new LRBKMDATA();
                            foreach (HtmlNode row in tdCollection)
                            {
                                if (iTrIndex <= 2)
                                {
                                    break;
                                }
                                if (iTrIndex == 3)
                                {
                                    if (iTdIndex == 1)
                                    {
                                        objLrbkmData.strKmmc = "营业收入";
                                        strKm += "<KMXM type=\"li\"><KMMC>" + objLrbkmData.strKmmc + "</KMMC>";
                                    }
                                    else if (iTdIndex == 2)
                                    {
                                        objLrbkmData.strBqje = row.InnerText.Trim(new char[] { ' ' }).Replace("\r", "").Replace("\n", "").Replace("\t", "");
                                        strKm += "<BQJE>" + objLrbkmData.strBqje + "</BQJE>";
                                    }
                                    else if (iTdIndex == 3)
                                    {
                                        objLrbkmData.strSqje = row.InnerText.Trim(new char[] { ' ' }).Replace("\r", "").Replace("\n", "").Replace("\t", "");
                                        lstLrbkmData.Add(objLrbkmData);
                                        strKm += "<SQJE>" + objLrbkmData.strSqje + "</SQJE></KMXM>";
                                    }
                                }
                                else if (iTrIndex == 18)
                                {
                                    if (iTdIndex == 1)
                                    {
                                        objLrbkmData.strKmmc = "营业利润";
                                        strKm += "<KMXM type=\"li\"><KMMC>" + objLrbkmData.strKmmc + "</KMMC>";
                                    }
                                    else if (iTdIndex == 2)
                                    {
                                        objLrbkmData.strBqje = row.InnerText.Trim(new char[] { ' ' }).Replace("\r", "").Replace("\n", "").Replace("\t", "");
                                        strKm += "<BQJE>" + objLrbkmData.strBqje + "</BQJE>";
                                    }
                                    else if (iTdIndex == 3)
                                    {
                                        objLrbkmData.strSqje = row.InnerText.Trim(new char[] { ' ' }).Replace("\r", "").Replace("\n", "").Replace("\t", "");
                                        lstLrbkmData.Add(objLrbkmData);
                                        strKm += "<SQJE>" + objLrbkmData.strSqje + "</SQJE></KMXM>";
                                    }
                                }
                                else if (iTrIndex == 21)
                                {
                                    if (iTdIndex == 1)
                                    {
                                        objLrbkmData.strKmmc = "利润总额";
                                        strKm += "<KMXM type=\"li\"><KMMC>" + objLrbkmData.strKmmc + "</KMMC>";
                                    }
                                    else if (iTdIndex == 2)
                                    {
                                        objLrbkmData.strBqje = row.InnerText.Trim(new char[] { ' ' }).Replace("\r", "").Replace("\n", "").Replace("\t", "");
                                        strKm += "<BQJE>" + objLrbkmData.strBqje + "</BQJE>";
                                    }
                                    else if (iTdIndex == 3)
                                    {
                                        objLrbkmData.strSqje = row.InnerText.Trim(new char[] { ' ' }).Replace("\r", "").Replace("\n", "").Replace("\t", "");
                                        lstLrbkmData.Add(objLrbkmData);
                                        strKm += "<SQJE>" + objLrbkmData.strSqje + "</SQJE></KMXM>";
                                    }
                                }
                                else if (iTrIndex == 23)
                                {
                                    if (iTdIndex == 1)
                                    {
                                        objLrbkmData.strKmmc = "净利润";
                                        strKm += "<KMXM type=\"li\"><KMMC>" + objLrbkmData.strKmmc + "</KMMC>";
                                    }
                                    else if (iTdIndex == 2)
                                    {
                                        objLrbkmData.strBqje = row.InnerText.Trim(new char[] { ' ' }).Replace("\r", "").Replace("\n", "").Replace("\t", "");
                                        strKm += "<BQJE>" + objLrbkmData.strBqje + "</BQJE>";
                                    }
                                    else if (iTdIndex == 3)
                                    {
                                        objLrbkmData.strSqje = row.InnerText.Trim(new char[] { ' ' }).Replace("\r", "").Replace("\n", "").Replace("\t", "");
                                        lstLrbkmData.Add(objLrbkmData);
                                        strKm += "<SQJE>" + objLrbkmData.strSqje + "</SQJE></KMXM>";
                                    }
                                }
                                else if (iTrIndex == 26)
                                {
                                    if (iTdIndex == 1)
                                    {
                                        objLrbkmData.strKmmc = "其他综合收益的税后净额";
                                        strKm += "<KMXM type=\"li\"><KMMC>" + objLrbkmData.strKmmc + "</KMMC>";
                                    }
                                    else if (iTdIndex == 2)
                                    {
                                        objLrbkmData.strBqje = row.InnerText.Trim(new char[] { ' ' }).Replace("\r", "").Replace("\n", "").Replace("\t", "");
                                        strKm += "<BQJE>" + objLrbkmData.strBqje + "</BQJE>";
                                    }
                                    else if (iTdIndex == 3)
                                    {
                                        objLrbkmData.strSqje = row.InnerText.Trim(new char[] { ' ' }).Replace("\r", "").Replace("\n", "").Replace("\t", "");
                                        lstLrbkmData.Add(objLrbkmData);
                                        strKm += "<SQJE>" + objLrbkmData.strSqje + "</SQJE></KMXM>"; ;
                                    }
                                }
                                else if (iTrIndex == 36)
                                {
                                    if (iTdIndex == 1)
                                    {
                                        objLrbkmData.strKmmc = "综合收益总额";
                                        strKm += "<KMXM type=\"li\"><KMMC>" + objLrbkmData.strKmmc + "</KMMC>";
                                    }
                                    else if (iTdIndex == 2)
                                    {
                                        objLrbkmData.strBqje = row.InnerText.Trim(new char[] { ' ' }).Replace("\r", "").Replace("\n", "").Replace("\t", "");
                                        strKm += "<BQJE>" + objLrbkmData.strBqje + "</BQJE>";
                                    }
                                    else if (iTdIndex == 3)
                                    {
                                        objLrbkmData.strSqje = row.InnerText.Trim(new char[] { ' ' }).Replace("\r", "").Replace("\n", "").Replace("\t", "");
                                        lstLrbkmData.Add(objLrbkmData);
                                        strKm += "<SQJE>" + objLrbkmData.strSqje + "</SQJE></KMXM>"; ;
                                    }
                                }
                                iTdIndex++;
                            }
                            iTrIndex++;
                        }
                    }
                }
            }
        }
        catch
        {
            strKm = "";
            lstLrbkmData.Clear ();
           
        }

        return true;
    }
    public static  bool getLrb(string strTax, ref string strLrbXml, ref List<LRBDATA> lstLrbData)
    {

        string strHead = "<?xml version=\"1.0\" encoding=\"UTF-8\" ?><NSRXX><Version>v1.0</Version><Qysh>" + strTax + "</Qysh><Type>35</Type>";

        try
        {
            for (int i = -25; i <= 0; i++)
            {
                string strKm = "";
                int iStartMonth = i;

                DateTime dteTime = DateTime.Parse(DateTime.Now.ToString("yyyy-MM-01"));
                dteTime = dteTime.AddMonths(iStartMonth);

                string strSwsj = dteTime.ToString("yyyyMM");

                string strUrl = "";
                strUrl = "https://etax.shandong.chinatax.gov.cn/queryHistoryAction.do";
                string strPost = "type=query&sbyf=" + strSwsj;
                string strXml = "";
                bool bRet = CHttp.httpPost(strUrl, strPost, ref strXml);
                if (bRet)
                {
                    HtmlWeb objWeb = new HtmlWeb();

                    HtmlDocument doc = new HtmlDocument();
                    doc.LoadHtml(strXml);
                    HtmlNode table = doc.DocumentNode.SelectSingleNode("//table");

                    HtmlNodeCollection tbodies = null;
                    if (table == null)
                    {
                    }
                    else
                    {
                        tbodies = table.SelectNodes("tr");
                        if (tbodies != null && tbodies.Count > 0)
                        {
                            int iTrIndex = 0;
                            foreach (HtmlNode tbody in tbodies)
                            {
                                HtmlNodeCollection tdCollection = tbody.SelectNodes("td");
                                int iTdIndex = 0;
                                LRBDATA objLrbData = new LRBDATA();
                                foreach (HtmlNode row in tdCollection)
                                {
                                    if (iTrIndex <= 2)
                                    {
                                        break;
                                    }
                                    if (iTdIndex == 0)
                                    {
                                    }
                                    else
                                    {
                                        if (iTdIndex == 1)
                                        {
                                            string str01 = "利润表";
                                            string strText = row.InnerText.Trim(new char[] { ' ' }).Replace("\r", "").Replace("\n", "").Replace("\t", "");
                                            if (strText.IndexOf(str01) < 0)
                                            {
                                                break;
                                            }
                                            strKm += "<LRB type=\"li\"><NSRDJXH></NSRDJXH><SSYF>" + strSwsj + "</SSYF>";
                                            objLrbData.strSsyf = strSwsj;
                                        }
                                        else if (iTdIndex == 2)
                                        {
                                            string strRq = row.InnerText.Trim(new char[] { ' ' }).Replace("\r", "").Replace("\n", "").Replace("\t", "").Replace("年", "-").Replace("月", "-").Replace("日", "").Replace("至", "");

                                            objLrbData.strSsrqq = strRq.Substring(0, 10);
                                            strKm += "<SSRQQ>" + objLrbData.strSsrqq + "</SSRQQ>";
                                            objLrbData.strSsrqz = strRq.Substring(10);
                                            strKm += "<SSRQZ>" + objLrbData.strSsrqz + "</SSRQZ>";
                                        }
                                        else if (iTdIndex == 5)
                                        {
                                            objLrbData.strSbrq = row.InnerText.Trim(new char[] { ' ' }).Replace("\r", "").Replace("\n", "").Replace("\t", "");

                                            objLrbData.strSbrq = objLrbData.strSbrq.Substring(0, 10);
                                            strKm += "<SBRQ>" + objLrbData.strSbrq + "</SBRQ>";

                                            string strStart = objLrbData.strSsrqq.Replace("-", "");
                                            string strEnd = objLrbData.strSsrqz.Replace("-", "");
                                            string strKmUrl = "https://etax.shandong.chinatax.gov.cn/Sb_Cwbb_2016_Action.do?activity=selData&reportname=SB_CWBB_LRB_2013&sssq_q=" + strStart + "&sssq_z=" + strEnd;

                                            objLrbData.lstLrbkmData = new List<LRBKMDATA>();
                                            string strLrbKm = "";
                                            getLrbnr(strKmUrl, ref strLrbKm, ref objLrbData.lstLrbkmData);
                                            strKm += strLrbKm + "</LRB>";

                                            strLrbXml += strKm;
                                            lstLrbData.Add(objLrbData);

                                        }
                                    }
                                    iTdIndex++;
                                }
                                iTrIndex++;
                            }
                        }
                    }
                }
            }
            strLrbXml = strHead + strLrbXml + "</NSRXX>";

        }
        catch
        {

        }        
        return true;
    }

    public static bool getZcfzbnr(string strUrl, ref string strKm, ref List<ZCFZBKMDATA> lstZcfzbkmData)
    {
        try
        {
            string strPost = "";
            string strXml = "";
            bool bRet = CHttp.httpPost(strUrl, strPost, ref strXml);
            if (bRet)
            {
                HtmlWeb objWeb = new HtmlWeb();

                HtmlDocument doc = new HtmlDocument();
                doc.LoadHtml(strXml);

                HtmlNode table = doc.DocumentNode.SelectSingleNode("//table");

                HtmlNodeCollection tbodies = null;



                if (table == null)
                {
                }
                else
                {
                    tbodies = table.SelectNodes(".//tr");
                    if (tbodies != null && tbodies.Count > 0)
                    {
                        int iTrIndex = 0;
                        foreach (HtmlNode tbody in tbodies)
                        {
                            HtmlNodeCollection tdCollection = tbody.SelectNodes("td");
                            int iTdIndex = 0;
                            ZCFZBKMDATA objZcfzbkmData = new ZCFZBKMDATA();
                            foreach (HtmlNode row in tdCollection)
                            {
                                if (iTrIndex <= 2)
                                {
                                    break;
                                }
                               if (iTrIndex == 17)
                                    {
                                        if (iTdIndex == 1)
                                        {
                                            objZcfzbkmData.strKmmc = "流动资产";
                                            strKm += "<KMXM type=\"li\"><KMMC>" + objZcfzbkmData.strKmmc + "</KMMC>";
                                        }
                                        else if (iTdIndex == 2)
                                        {
                                            objZcfzbkmData.strQmye = row.InnerText.Trim(new char[] { ' ' }).Replace("\r", "").Replace("\n", "").Replace("\t", "");
                                            strKm += "<QMYE>" + objZcfzbkmData.strQmye + "</QMYE>";
                                        }
                                        else if (iTdIndex == 3)
                                        {
                                            objZcfzbkmData.strNcye = row.InnerText.Trim(new char[] { ' ' }).Replace("\r", "").Replace("\n", "").Replace("\t", "");
                                            lstZcfzbkmData.Add(objZcfzbkmData);
                                            strKm += "<NCYE>" + objZcfzbkmData.strNcye + "</NCYE></KMXM>";
                                        }
                                    }
                               else if (iTrIndex == 36 )
                                    {
                                        if (iTdIndex == 1)
                                        {
                                            objZcfzbkmData.strKmmc = "非流动资产";
                                            strKm += "<KMXM type=\"li\"><KMMC>" + objZcfzbkmData.strKmmc + "</KMMC>";
                                        }
                                        else if (iTdIndex == 2)
                                        {
                                            objZcfzbkmData.strQmye = row.InnerText.Trim(new char[] { ' ' }).Replace("\r", "").Replace("\n", "").Replace("\t", "");
                                            strKm += "<QMYE>" + objZcfzbkmData.strQmye + "</QMYE>";
                                        }
                                        else if (iTdIndex == 3)
                                        {
                                            objZcfzbkmData.strNcye = row.InnerText.Trim(new char[] { ' ' }).Replace("\r", "").Replace("\n", "").Replace("\t", "");
                                            lstZcfzbkmData.Add(objZcfzbkmData);
                                            strKm += "<NCYE>" + objZcfzbkmData.strNcye + "</NCYE></KMXM>";
                                        }
                                    }
                                iTdIndex++;
                            }
                            iTrIndex++;
                        }
                    }
                }
            }
        }
        catch
        {
            strKm = "";
            lstZcfzbkmData.Clear();

        }

        return true;
    }



public static  bool getZcfzb(string strTax, ref string strZcfzbXml, ref List<ZCFZBDATA> lstZcfzbData)
    {
        string strHead = "<?xml version=\"1.0\" encoding=\"UTF-8\" ?><NSRXX><Version>v1.0</Version><Qysh>" + strTax + "</Qysh><Type>36</Type>";
        try
        {
            for (int i = -25; i <= 0; i++)
            {
                string strKm = "";
                int iStartMonth = i;

                DateTime dteTime = DateTime.Parse(DateTime.Now.ToString("yyyy-MM-01"));
                dteTime = dteTime.AddMonths(iStartMonth);

                string strSwsj = dteTime.ToString("yyyyMM");

                string strUrl = "";
                strUrl = "https://etax.shandong.chinatax.gov.cn/queryHistoryAction.do";
                string strPost = "type=query&sbyf=" + strSwsj;
                string strXml = "";
                bool bRet = CHttp.httpPost(strUrl, strPost, ref strXml);
                if (bRet)
                {
                    HtmlWeb objWeb = new HtmlWeb();

                    HtmlDocument doc = new HtmlDocument();
                    doc.LoadHtml(strXml);
                    HtmlNode table = doc.DocumentNode.SelectSingleNode("//table");

                    HtmlNodeCollection tbodies = null;
                    if (table == null)
                    {
                    }
                    else
                    {
                        tbodies = table.SelectNodes("tr");
                        if (tbodies != null && tbodies.Count > 0)
                        {
                            int iTrIndex = 0;
                            foreach (HtmlNode tbody in tbodies)
                            {
                                HtmlNodeCollection tdCollection = tbody.SelectNodes("td");
                                int iTdIndex = 0;
                                ZCFZBDATA objZcfzbData = new ZCFZBDATA();
                                foreach (HtmlNode row in tdCollection)
                                {
                                    if (iTrIndex <= 2)
                                    {
                                        break;
                                    }
                                    if (iTdIndex == 0)
                                    {
                                    }
                                    else
                                    {
                                        if (iTdIndex == 1)
                                        {
                                            string str01 = "资产负债表";
                                            string strText = row.InnerText.Trim(new char[] { ' ' }).Replace("\r", "").Replace("\n", "").Replace("\t", "");
                                            if (strText.IndexOf(str01) < 0)
                                            {
                                                break;
                                            }
                                            objZcfzbData.strSsyf = strSwsj ;
                                            strKm += "<ZCFZB type=\"li\"><NSRDJXH></NSRDJXH><SSYF>" + objZcfzbData.strSsyf + "</SSYF>";
                                        }
                                        else if (iTdIndex == 2)
                                        {
                                            string strRq = row.InnerText.Trim(new char[] { ' ' }).Replace("\r", "").Replace("\n", "").Replace("\t", "").Replace("年", "-").Replace("月", "-").Replace("日", "").Replace("至", "");

                                            objZcfzbData.strSsrqq = strRq.Substring(0, 10);
                                            strKm += "<SSRQQ>" + objZcfzbData.strSsrqq + "</SSRQQ>";
                                            objZcfzbData.strSsrqz = strRq.Substring(10);
                                            strKm += "<SSRQZ>" + objZcfzbData.strSsrqz + "</SSRQZ>";
                                        }
                                        else if (iTdIndex == 5)
                                        {
                                            objZcfzbData.strSbrq = row.InnerText.Trim(new char[] { ' ' }).Replace("\r", "").Replace("\n", "").Replace("\t", "");                                               
                                            objZcfzbData.strSbrq = objZcfzbData.strSbrq.Substring(0, 10);
                                            strKm += "<SBRQ>" + objZcfzbData.strSbrq + "</SBRQ>";
                    

                                            string strStart = objZcfzbData.strSsrqq.Replace("-", "");
                                            string strEnd = objZcfzbData.strSsrqz.Replace("-", "");
                                            string strKmUrl = "https://etax.shandong.chinatax.gov.cn/Sb_Cwbb_2016_Action.do?activity=selData&reportname=SB_CWBB_ZCFZB_2013&ssq=YD&sssq_q=" + strStart + "&sssq_z=" + strEnd;

                                            objZcfzbData.lstZcfzbkmData = new List<ZCFZBKMDATA>();
                                            string strZcfzbKm = "";
                                            getZcfzbnr(strKmUrl, ref strZcfzbKm, ref objZcfzbData.lstZcfzbkmData);
                                            strKm += strZcfzbKm + "</ZCFZB>";
                                            strZcfzbXml += strKm;
                                            lstZcfzbData.Add(objZcfzbData);

                                        }
                                    }
                                    iTdIndex++;
                                }
                                iTrIndex++;
                            }
                        }
                    }
                }
            }
            strZcfzbXml = strHead + strZcfzbXml + "</NSRXX>";

        }
        catch
        {
            strZcfzbXml = "";
        }        
        return true;
    }



    public static bool loginGssb(String strPassword, String strTax, ref String strNsrXml, ref String strLxrXml,
                                            ref String strZsxmXml, ref  String strWzxxXml,
                                            ref List<ZSXMDATA> lstZsxmData, ref List<WZXXDATA> lstWzxmData)
    {
        NSRDATA objNsrData = new NSRDATA();
        LXRDATA objLxrdata_Fzr = new LXRDATA();
        LXRDATA objLxrdata_Cwr = new LXRDATA();
        LXRDATA objLxrdata_Bsr = new LXRDATA();
        string strInput = "";

        StringBuilder strClientHello = new StringBuilder(10 * 1024);

        StringBuilder strError = new StringBuilder(10 * 1024);

        bool bRet = NSRJBXX.getClientHello(strPassword, strClientHello, strError);
        if (bRet)
        {
            String strXml = "";

            String strUrl = "https://etax.shandong.chinatax.gov.cn";



            String surl = strUrl + "/EnterpriseDzswjLoginAction.do?activity=zsLogin&clientHello=" + strClientHello.ToString() + "&nsrsbh_Cert=" + strTax + "&wsdlOper=preQxrzLogin";
            bRet = CHttp.httpPost(surl, "", ref strXml);
            if (bRet && !string.IsNullOrEmpty(strXml) && strXml != "[]" && strXml != null)
            {
                AUTHHELLO au = JsonConvert.DeserializeObject<AUTHHELLO>(strXml);
                if (au.key1 == "01")
                {
                    String strClientAuthCode = au.key2;
                    String strServerRandom = au.key3;

                    StringBuilder strAuthHello = new StringBuilder(10 * 1024);
                    bRet = getAuthHello(strPassword, strClientAuthCode, strAuthHello, strError);

                    strClientAuthCode = strAuthHello.ToString();
                   

                    String strPost = "activity=zsLogin"
                        + "&mmqd="
                        + "&loginType=main"
                        + "&nsrsbh_Cert=" + strTax
                        + "&clientHello="
                        + "&wsdlOper=proQxrzLogin"
                        + "&clientAuthCode=" + strClientAuthCode
                        + "&serverRandom=" + strServerRandom
                        + "&nsrsbh_SerNum="
                        + "&userId="
                        + "&czydm="
                        + "&password="
                        + "&verifyCode="
                        + "&zrruserId="
                        + "&zrrpassword="
                        + "&verifyZrrCode="
                        + "&certPassword=" + strPassword;

                    bRet = CHttp.httpPost(strUrl + "/EnterpriseDzswjLoginAction.do", strPost, ref strXml);
                    if (bRet)
                    {
                        try
                        {
                            HtmlWeb objWeb = new HtmlWeb();

                            HtmlDocument doc = new HtmlDocument();
                            doc.LoadHtml(strXml);

                            HtmlNode table = doc.DocumentNode.SelectSingleNode("//tbody");

                            HtmlNodeCollection tbodies = null;
                            if (table == null)
                            {
                            }
                            else
                            {
                                tbodies = table.SelectNodes("tr");
                                if (tbodies != null && tbodies.Count > 0)
                                {
                                    foreach (HtmlNode tbody in tbodies)
                                    {
                                        HtmlNodeCollection tdCollection = tbody.SelectNodes("td");
                                        int iTdIndex = 0;
                                        foreach (HtmlNode row in tdCollection)
                                        {
                                            if (iTdIndex == 0)
                                            {
                                                strInput = strInput + "<xm><xmmc>" + row.InnerText + "</xmmc>";

                                            }
                                            else if (iTdIndex == 1)
                                            {
                                                strInput += "<ssq> </ssq>";
                                                strInput += "<ssqqz></ssqqz>";
                                                strInput = strInput + "<sbqx>" + row.InnerText + "</sbqx>";
                                                strInput += "<sbqxxx> </sbqxxx>";
                                            }
                                            else if (iTdIndex == 2)
                                            {
                                                var strSpanTag = row.SelectNodes("span");
                                                foreach (HtmlNode row_span in strSpanTag)
                                                {
                                                    var strSaTag = row_span.SelectNodes("a");

                                                    foreach (HtmlNode row_sa in strSaTag)
                                                    {
                                                        strInput = strInput + "<sbzt>" + row_sa.InnerText + "</sbzt>";
                                                        strInput += "<sbztxx></sbztxx>";
                                                    }
                                                }
                                            }

                                            iTdIndex++;
                                        }

                                        strInput += "</xm>";
                                    }
                                }
                            }
                        }
                        catch
                        {

                        }
                    }
                    strPost = "";

                    bRet = CHttp.httpPost(strUrl + "/EnterpriseWsswjIndexAction.do?method=gd_nsrxx", strPost, ref strXml);
                    if (bRet)
                    {
                        try
                        {
                            HtmlWeb objWeb = new HtmlWeb();

                            HtmlDocument doc = new HtmlDocument();
                            doc.LoadHtml(strXml);

                            HtmlNode table = doc.DocumentNode.SelectSingleNode("//table");

                            HtmlNodeCollection tbodies = null;
                            if (table == null)
                            {
                            }
                            else
                            {
                                tbodies = table.SelectNodes("tr");
                                if (tbodies != null && tbodies.Count > 0)
                                {
                                    int iTrIndex = 0;
                                    foreach (HtmlNode tbody in tbodies)
                                    {
                                        var tdCollection = tbody.SelectNodes("td");
                                        int iTdIndex = 0;
                                        foreach (var row in tdCollection)
                                        {
                                            if (iTrIndex == 0)
                                            {
                                                if (iTdIndex == 1)
                                                {
                                                    objNsrData.strNsrsbh = row.InnerText.Trim(new char[] { ' ' }).Replace("\r", "").Replace("\n", "").Replace("\t", "").Replace("*", "_");
                                                }
                                                else if (iTdIndex == 3)
                                                {
                                                    objNsrData.strNsrmc = row.InnerText.Trim(new char[] { ' ' }).Replace("\r", "").Replace("\n", "").Replace("\t", "").Replace("*", "_");

                                                }
                                                else if (iTdIndex == 5)
                                                {
                                                    objNsrData.strNsrztmc = row.InnerText.Trim(new char[] { ' ' }).Replace("\r", "").Replace("\n", "").Replace("\t", "").Replace("*", "_");

                                                }

                                            }
                                            else if (iTrIndex == 1)
                                            {

                                                if (iTdIndex == 0)
                                                {
                                                    objLxrdata_Fzr.strRole_type = "法定代表人";
                                                }
                                                else if (iTdIndex == 1)
                                                {
                                                    objLxrdata_Fzr.strName = row.InnerText.Trim(new char[] { ' ' }).Replace("\r", "").Replace("\n", "").Replace("\t", "");

                                                }
                                                else if (iTdIndex == 3)
                                                {
                                                    objLxrdata_Fzr.strID = row.InnerText.Trim(new char[] { ' ' }).Replace("\r", "").Replace("\n", "").Replace("\t", "").Replace("*", "_");

                                                }
                                                else if (iTdIndex == 5)
                                                {
                                                    objLxrdata_Fzr.strMobile = row.InnerText.Trim(new char[] { ' ' }).Replace("\r", "").Replace("\n", "").Replace("\t", "").Replace("*", "_");
                                                }
                                            }
                                            else if (iTrIndex == 2)
                                            {

                                                if (iTdIndex == 0)
                                                {
                                                    objLxrdata_Cwr.strRole_type = "财务负责人";
                                                }
                                                else if (iTdIndex == 1)
                                                {
                                                    objLxrdata_Cwr.strName = row.InnerText.Trim(new char[] { ' ' }).Replace("\r", "").Replace("\n", "").Replace("\t", "");

                                                }
                                                else if (iTdIndex == 3)
                                                {
                                                    objLxrdata_Cwr.strID = row.InnerText.Trim(new char[] { ' ' }).Replace("\r", "").Replace("\n", "").Replace("\t", "").Replace("*", "_");

                                                }
                                                else if (iTdIndex == 5)
                                                {
                                                    objLxrdata_Cwr.strMobile = row.InnerText.Trim(new char[] { ' ' }).Replace("\r", "").Replace("\n", "").Replace("\t", "").Replace("*", "_");
                                                }
                                            }
                                            else if (iTrIndex == 3)
                                            {

                                                if (iTdIndex == 0)
                                                {
                                                    objLxrdata_Bsr.strRole_type = "办税人员";
                                                }
                                                else if (iTdIndex == 1)
                                                {
                                                    objLxrdata_Bsr.strName = row.InnerText.Trim(new char[] { ' ' }).Replace("\r", "").Replace("\n", "").Replace("\t", "");
                                                }
                                                else if (iTdIndex == 3)
                                                {
                                                    objLxrdata_Bsr.strID = row.InnerText.Trim(new char[] { ' ' }).Replace("\r", "").Replace("\n", "").Replace("\t", "").Replace("*", "_");
                                                }
                                                else if (iTdIndex == 5)
                                                {
                                                    objLxrdata_Bsr.strMobile = row.InnerText.Trim(new char[] { ' ' }).Replace("\r", "").Replace("\n", "").Replace("\t", "").Replace("*", "_")
;
                                                }
                                            }
                                            else if (iTrIndex == 4)
                                            {

                                                if (iTdIndex == 1)
                                                {
                                                    objNsrData.strScjydz = row.InnerText.Trim(new char[] { ' ' }).Replace("\r", "").Replace("\n", "").Replace("\t", "");
                                                }
                                                else if (iTdIndex == 3)
                                                {
                                                    if (row.InnerText.Trim() == string.Empty)
                                                    {
                                                        objNsrData.strScjydz = row.InnerText.Trim(new char[] { ' ' }).Replace("\r", "").Replace("\n", "").Replace("\t", "");
                                                    }

                                                }
                                                else if (iTdIndex == 5)
                                                {
                                                    objLxrdata_Fzr.strMobile = row.InnerText.Trim(new char[] { ' ' }).Replace("\r", "").Replace("\n", "").Replace("\t", "");
                                                }
                                            }

                                            else if (iTrIndex == 5)
                                            {

                                                if (iTdIndex == 1)
                                                {
                                                    objNsrData.strDlhymc = row.InnerText.Trim(new char[] { ' ' }).Replace("\r", "").Replace("\n", "").Replace("\t", "");
                                                }
                                                else if (iTdIndex == 3)
                                                {
                                                    objNsrData.strNsrxydj_id = row.InnerText.Trim(new char[] { ' ' }).Replace("\r", "").Replace("\n", "").Replace("\t", "");
                                                }
                                            }
                                            else if (iTrIndex == 7)
                                            {

                                                if (iTdIndex == 1)
                                                {
                                                    objNsrData.strKprq_min = row.InnerText.Trim(new char[] { ' ' }).Replace("\r", "").Replace("\n", "").Replace("\t", "");
                                                }
                                                else if (iTdIndex == 3)
                                                {
                                                    objNsrData.strDsswjgmc = row.InnerText.Trim(new char[] { ' ' }).Replace("\r", "").Replace("\n", "").Replace("\t", "");
                                                }
                                            }
                                            iTdIndex++;
                                        }
                                        iTrIndex++;
                                    }
                                }
                            }
                        }
                        catch
                        {

                        }
                    }
                    bRet = CHttp.httpPost(strUrl + "/NsxypjCxAction.do?method=GetPjData", strPost, ref strXml);

                    if (bRet)
                    {
                        try
                        {
                            HtmlWeb objWeb = new HtmlWeb();
                            HtmlDocument doc = new HtmlDocument();
                            doc.LoadHtml(strXml);
                            HtmlNode table = doc.DocumentNode.SelectSingleNode("//table");
                            HtmlNodeCollection tbodies = null;
                            if (table == null)
                            {
                            }
                            else
                            {
                                tbodies = table.SelectNodes("tr");
                                if (tbodies != null && tbodies.Count > 0)
                                {
                                    int iTrIndex = 0;
                                    int iTrCount = tbodies.Count();
                                    foreach (HtmlNode tbody in tbodies)
                                    {
                                        var tdCollection = tbody.SelectNodes("td");
                                        int iTdIndex = 0;
                                        if (iTrIndex == iTrCount - 1)
                                        {
                                            foreach (var row in tdCollection)
                                            {
                                                if (iTdIndex == 1)
                                                {
                                                    objNsrData.strNsrsbh = row.InnerText.Trim(new char[] { ' ' }).Replace("\r", "").Replace("\n", "").Replace("\t", "");
                                                }
                                                else if (iTdIndex == 2)
                                                {
                                                    objNsrData.strNsrmc = row.InnerText.Trim(new char[] { ' ' }).Replace("\r", "").Replace("\n", "").Replace("\t", "");
                                                }
                                                else if (iTdIndex == 3)
                                                {
                                                    objNsrData.strLhpj_jb = row.InnerText.Trim(new char[] { ' ' }).Replace("\r", "").Replace("\n", "").Replace("\t", "");
                                                }
                                                else if (iTdIndex == 4)
                                                {
                                                    objNsrData.strPd_nd = row.InnerText.Trim(new char[] { ' ' }).Replace("\r", "").Replace("\n", "").Replace("\t", "");;
                                                }
                                                else if (iTdIndex == 5)
                                                {
                                                    var strATag = row.SelectNodes("a");

                                                    foreach (HtmlNode row_sa in strATag)
                                                    {
                                                        objNsrData.strLhpj_df = row.InnerText.Trim(new char[] { ' ' }).Replace("\r", "").Replace("\n", "").Replace("\t", "");
                                                        break;
                                                    }
                                                }
                                                iTdIndex++;
                                            }
                                        }
                                        iTrIndex++;
                                    }
                                }
                            }
                        }
                        catch
                        {

                        }
                    }
                    strPost = "";
                    strXml = "";
                    bRet = CHttp.httpPost(strUrl + "/Nsrzgrdxx?method=query", strPost, ref strXml);

                    if (bRet)
                    {
                        try
                        {
                            HtmlWeb objWeb = new HtmlWeb();
                            HtmlDocument doc = new HtmlDocument();
                            doc.LoadHtml(strXml);
                            HtmlNode table = doc.DocumentNode.SelectSingleNode("//table");
                            HtmlNodeCollection tbodies = null;
                            if (table == null)
                            {
                            }
                            else
                            {
                                tbodies = table.SelectNodes("tr");
                                if (tbodies != null && tbodies.Count > 0)
                                {
                                    int iTrIndex = 0;
                                    int iTrCount = tbodies.Count();
                                    foreach (HtmlNode tbody in tbodies)
                                    {
                                        var tdCollection = tbody.SelectNodes("td");
                                        int iTdIndex = 0;
                                        if (iTrIndex == iTrCount - 1)
                                        {
                                            foreach (var row in tdCollection)
                                            {
                                                if (iTdIndex == 1)
                                                {
                                                    objNsrData.strNsrlx = row.InnerText.Trim(new char[] { ' ' }).Replace("\r", "").Replace("\n", "").Replace("\t", "");
                                                    break;
                                                }
                                                iTdIndex++;
                                            }
                                        }
                                        iTrIndex++;
                                    }
                                }
                            }
                        }
                        catch
                        {

                        }
                    }

                    strNsrXml = "<?xml version=\"1.0\" encoding=\"UTF-8\" ?><NSRXX><Version>v1.0</Version><Qysh>" + strTax + "</Qysh><Type>31</Type>";

                    strNsrXml += "<NSRJBXX>";

                    strNsrXml += "<NSRSBH>" + objNsrData.strNsrsbh + "</NSRSBH>";
                    strNsrXml += "<NSRDJXH>" + objNsrData.strNsrdjxh + "</NSRDJXH>";
                    strNsrXml += "<NSRMC>" + objNsrData.strNsrmc + "</NSRMC>";
                    strNsrXml += "<DLHY_DM>" + objNsrData.strDlhy_dm + "</DLHY_DM>";
                    strNsrXml += "<DLHYMC>" + objNsrData.strDlhymc + "</DLHYMC>";
                    strNsrXml += "<CY_DM>" + objNsrData.strCy_dm + "</CY_DM>";
                    strNsrXml += "<CYMC>" + objNsrData.strCymc + "</CYMC>";
                    strNsrXml += "<SCJYDZ>" + objNsrData.strScjydz + "</SCJYDZ>";
                    strNsrXml += "<DSSWJG_DM>" + g_strSwjgdm + "</DSSWJG_DM>";
                    strNsrXml += "<DSSWJGMC>" + objNsrData.strDsswjgmc + "</DSSWJGMC>";
                    strNsrXml += "<KPRQ_MIN>" + objNsrData.strKprq_min + "</KPRQ_MIN>";
                    strNsrXml += "<KPRQ_MIN_MONTH>" + objNsrData.strKprq_min_month + "</KPRQ_MIN_MONTH>";
                    strNsrXml += "<NSRZTMC>" + objNsrData.strNsrztmc + "</NSRZTMC>";
                    strNsrXml += "<ZZSNSRLX_ID>" + objNsrData.strZzsnsrlx_id + "</ZZSNSRLX_ID>";
                    strNsrXml += "<NSRXYDJ_ID>" + objNsrData.strNsrxydj_id + "</NSRXYDJ_ID>";
                    strNsrXml += "<LHPJ_JB>" + objNsrData.strLhpj_jb + "</LHPJ_JB>";
                    strNsrXml += "<LHPJ_DF>" + objNsrData.strLhpj_df + "</LHPJ_DF>";
                    strNsrXml += "<PD_ND>" + objNsrData.strPd_nd + "</PD_ND>";
                    strNsrXml += "<KHYHHH>" + objNsrData.strKhyhhh + "</KHYHHH>";
                    strNsrXml += "<JKZH>" + objNsrData.strJkzh + "</JKZH>";
                    strNsrXml += "<JKZHMC>" + objNsrData.strJkzhmc + "</JKZHMC>";
                    strNsrXml += "<SFXYZT_ID>" + objNsrData.strSfxyzt_id + "</SFXYZT_ID>";
                    strNsrXml += "<NSRLX>" + objNsrData.strNsrlx + "</NSRLX>";
                    strNsrXml += "<SQRQ>" + g_strSqrq + "</SQRQ>";

                    strNsrXml += "</NSRJBXX></NSRXX>";


                    String strGsr;
                    strGsr = "<NSRDJXH>" + objLxrdata_Fzr.strNsrdjxh + "</NSRDJXH>";
                    strGsr += "<NSRMC>" + objLxrdata_Fzr.strNsrmc + "</NSRMC>";
                    strGsr += "<ROLE_TYPE>" + objLxrdata_Fzr.strRole_type + "</ROLE_TYPE>";
                    strGsr += "<NAME>" + objLxrdata_Fzr.strName + "</NAME>";
                    strGsr += "<ID>" + objLxrdata_Fzr.strID + "</ID>";
                    strGsr += "<MOBILE>" + objLxrdata_Fzr.strMobile + "</MOBILE>";
                    strGsr += "<TELPHONE>" + objLxrdata_Fzr.strTelphone + "</TELPHONE>";
                    strGsr += "<EMAIL>" + objLxrdata_Fzr.strEmail + "</EMAIL>";
                    strGsr += "<GENDER>" + objLxrdata_Fzr.strGender + "</GENDER>";
                    strGsr += "<AGE>" + objLxrdata_Fzr.strAge + "</AGE>";

                    string strDataCw = "";
                    strDataCw = "<NSRDJXH>" + objLxrdata_Cwr.strNsrdjxh + "</NSRDJXH>";
                    strDataCw += "<NSRMC>" + objLxrdata_Cwr.strNsrmc + "</NSRMC>";
                    strDataCw += "<ROLE_TYPE>" + objLxrdata_Cwr.strRole_type + "</ROLE_TYPE>";
                    strDataCw += "<NAME>" + objLxrdata_Cwr.strName + "</NAME>";
                    strDataCw += "<ID>" + objLxrdata_Cwr.strID + "</ID>";
                    strDataCw += "<MOBILE>" + objLxrdata_Cwr.strMobile + "</MOBILE>";
                    strDataCw += "<TELPHONE>" + objLxrdata_Cwr.strTelphone + "</TELPHONE>";
                    strDataCw += "<EMAIL>" + objLxrdata_Cwr.strEmail + "</EMAIL>";
                    strDataCw += "<GENDER>" + objLxrdata_Cwr.strGender + "</GENDER>";
                    strDataCw += "<AGE>" + objLxrdata_Cwr.strAge + "</AGE>";

                    String strData = "";
                    strData = "<NSRDJXH>" + objLxrdata_Bsr.strNsrdjxh + "</NSRDJXH>";
                    strData += "<NSRMC>" + objLxrdata_Bsr.strNsrmc + "</NSRMC>";
                    strData += "<ROLE_TYPE>" + objLxrdata_Bsr.strRole_type + "</ROLE_TYPE>";
                    strData += "<NAME>" + objLxrdata_Bsr.strName + "</NAME>";
                    strData += "<ID>" + objLxrdata_Bsr.strID + "</ID>";
                    strData += "<MOBILE>" + objLxrdata_Bsr.strMobile + "</MOBILE>";
                    strData += "<TELPHONE>" + objLxrdata_Bsr.strTelphone + "</TELPHONE>";
                    strData += "<EMAIL>" + objLxrdata_Bsr.strEmail + "</EMAIL>";
                    strData += "<GENDER>" + objLxrdata_Bsr.strGender + "</GENDER>";
                    strData += "<AGE>" + objLxrdata_Bsr.strAge + "</AGE>";


                    strLxrXml = "<?xml version=\"1.0\" encoding=\"UTF-8\" ?><NSRXX><Version>v1.0</Version><Qysh>" + strTax + "</Qysh><Type>32</Type>";
                    strLxrXml += "<NSR type=\"li\">" + strGsr + "</NSR>";
                    strLxrXml += "<NSR type=\"li\">" + strDataCw + "</NSR>";
                    strLxrXml += "<NSR type=\"li\">" + strData + "</NSR></NSRXX>";


                    strZsxmXml = "<?xml version=\"1.0\" encoding=\"UTF-8\" ?><NSRXX><Version>v1.0</Version><Qysh>" + strTax + "</Qysh><Type>33</Type>";

                    for (int i0 = 0; i0 < 2; i0++)
                    {
                        String strWzxxUrl = "";


                        for (int k = -24; k < 0; k++)
                        {
                            int iStartMonth = k;


                            DateTime dteStartMonth = DateTime.Parse(DateTime.Now.ToString("yyyy-MM-01"));
                            dteStartMonth = dteStartMonth.AddMonths(iStartMonth);

                            DateTime dteZsqq = DateTime.Parse(DateTime.Now.ToString("yyyy-MM-01"));
                            string strZsrqq;
                            dteZsqq = dteZsqq.AddMonths(iStartMonth);
                            strZsrqq = dteZsqq.ToString("yyyy-MM-dd");

                            string strTime;
                            DateTime dteTime = DateTime.Parse(DateTime.Now.ToString("yyyy-MM-01"));
                            dteTime = dteTime.AddMonths(iStartMonth);
                            strTime = dteTime.ToString("yyyy-MM");

                            int iDayCount = DateTime.DaysInMonth(dteStartMonth.Year, dteStartMonth.Month);
                            string strZsrqz = strTime + "-" + iDayCount.ToString().PadLeft(2, '0');


                            if (i0 == 0)
                            {
                                strWzxxUrl = strUrl + "/wdyjskAction.do?method=query&skssqq=" + strZsrqq + "&skssqz=" + strZsrqz + "&zsxm=";
                            }
                            else if (i0 == 1)
                            {
                                strWzxxUrl = strUrl + "/wdwjskAction.do?method=query&skssqq=" + strZsrqq + "&skssqz=" + strZsrqz + "&zsxm=";
                            }
                                strPost = "zsxm_dm=&zsxmmc=&skzlmc=&skssqq=" + strZsrqq + "&skssqz=" + strZsrqz + "&zsxm=";
                                bRet = CHttp.httpPost(strWzxxUrl, strPost, ref strXml);

                            if (bRet && strXml.IndexOf("未查询到有效的数据") < 0)
                            {
                                try
                                {
                                    HtmlWeb objWeb = new HtmlWeb();
                                    HtmlDocument doc = new HtmlDocument();
                                    doc.LoadHtml(strXml);
                                    HtmlNode table = doc.DocumentNode.SelectSingleNode("//table");
                                    HtmlNodeCollection tbodies = null;
                                    if (table == null)
                                    {
                                    }
                                    else
                                    {
                                        tbodies = table.SelectNodes("tr");
                                        if (tbodies != null && tbodies.Count > 0)
                                        {
                                            int iTrIndex = 0;
                                            foreach (HtmlNode tbody in tbodies)
                                            {
                                                var tdCollection = tbody.SelectNodes("td");
                                                int iTdIndex = 0;
                                                ZSXMDATA objZsxmData = new ZSXMDATA();
                                                if (tdCollection.Count() > 0)
                                                {
                                                    if (iTrIndex >= 1)
                                                    {
                                                        if (i0 == 0)
                                                        {
                                                            objZsxmData.strKszt = "入库";
                                                            strZsxmXml += "<ZSXM type=\"li\"><NSRDJXH></NSRDJXH><KSZT>入库</KSZT> <JKJZRQ></JKJZRQ><SL></SL>";
                                                        }
                                                        else if (i0 == 1)
                                                        {
                                                            objZsxmData.strKszt = "欠缴";
                                                            strZsxmXml += "<ZSXM type=\"li\"><NSRDJXH></NSRDJXH><KSZT>欠缴</KSZT> <JKJZRQ></JKJZRQ><SL></SL>";
                                                        }
                                                    }

                                                    if (i0 == 1)
                                                    {
                                                        foreach (var row in tdCollection)
                                                        {
                                                            if (iTrIndex >= 1)
                                                            {
                                                                if (strZsxmXml == null)
                                                                    strZsxmXml = "";
                                                                if (iTdIndex == 1)
                                                                {
                                                                    objZsxmData.strZsxm = "";
                                                                    strZsxmXml += "<ZSXM>" + objZsxmData.strZsxm + "</ZSXM>";
                                                                    objZsxmData.strJsje = row.InnerText.Trim(new char[] { ' ' }).Replace("\r", "").Replace("\n", "").Replace("\t", "").Replace("&nbsp;", "");
                                                                    strZsxmXml += "<JSJE>" + objZsxmData.strJsje + "</JSJE>";
                                                                }
                                                                else if (iTdIndex == 3)
                                                                {
                                                                    objZsxmData.strSjje = row.InnerText.Trim(new char[] { ' ' }).Replace("\r", "").Replace("\n", "").Replace("\t", "").Replace("&nbsp;", "");
                                                                    strZsxmXml += "<SJJE>" + objZsxmData.strSjje + "</SJJE>";
                                                                }
                                                                else if (iTdIndex == 4)
                                                                {
                                                                    objZsxmData.strSsrqq = row.InnerText.Trim(new char[] { ' ' }).Replace("\r", "").Replace("\n", "").Replace("\t", "").Replace("&nbsp;", "");
                                                                    strZsxmXml += "<SSRQQ>" + objZsxmData.strSsrqq + "</SSRQQ>";
                                                                }
                                                                else if (iTdIndex == 5)
                                                                {
                                                                    objZsxmData.strSsrqz = row.InnerText.Trim(new char[] { ' ' }).Replace("\r", "").Replace("\n", "").Replace("\t", "").Replace("&nbsp;", "");
                                                                    strZsxmXml += "<SSRQZ>" + objZsxmData.strSsrqz + "</SSRQZ>";
                                                                    objZsxmData.strJkfsrq = "";
                                                                    strZsxmXml += "<JKFSRQ>" + objZsxmData.strJkfsrq + "</JKFSRQ>";
                                                                }
                                                                else if (iTdIndex == 7)
                                                                {
                                                                    objZsxmData.strKszl = row.InnerText.Trim(new char[] { ' ' }).Replace("\r", "").Replace("\n", "").Replace("\t", "").Replace("&nbsp;", "");
                                                                    strZsxmXml += "<KSZL>" + objZsxmData.strKszl + "</KSZL>";

                                                                    strZsxmXml += "</ZSXM>";
                                                                    lstZsxmData.Add(objZsxmData);
                                                                }

                                                                iTdIndex++;
                                                            }
                                                        }
                                                    }
                                                    else if (i0 == 0)
                                                    {
                                                        foreach (var row in tdCollection)
                                                        {
                                                            if (iTrIndex >= 1)
                                                            {
                                                                if (strZsxmXml == null)
                                                                    strZsxmXml = "";
                                                                if (iTdIndex == 1)
                                                                {
                                                                    objZsxmData.strZsxm = row.InnerText.Trim(new char[] { ' ' }).Replace("\r", "").Replace("\n", "").Replace("\t", "").Replace("&nbsp;", "");
                                                                    strZsxmXml += "<ZSXM>" + objZsxmData.strZsxm + "</ZSXM>";
                                                                }
                                                                else if (iTdIndex == 3)
                                                                {
                                                                    objZsxmData.strJsje = row.InnerText.Trim(new char[] { ' ' }).Replace("\r", "").Replace("\n", "").Replace("\t", "").Replace("&nbsp;", "");
                                                                    strZsxmXml += "<JSJE>" + objZsxmData.strJsje + "</JSJE>";
                                                                }
                                                                else if (iTdIndex == 5)
                                                                {
                                                                    objZsxmData.strSjje = row.InnerText.Trim(new char[] { ' ' }).Replace("\r", "").Replace("\n", "").Replace("\t", "").Replace("&nbsp;", "");
                                                                    strZsxmXml += "<SJJE>" + objZsxmData.strSjje + "</SJJE>";
                                                                }
                                                                else if (iTdIndex == 7)
                                                                {
                                                                    objZsxmData.strSsrqq = row.InnerText.Trim(new char[] { ' ' }).Replace("\r", "").Replace("\n", "").Replace("\t", "").Replace("&nbsp;", "");
                                                                    strZsxmXml += "<SSRQQ>" + objZsxmData.strSsrqq + "</SSRQQ>";
                                                                }
                                                                else if (iTdIndex == 8)
                                                                {
                                                                    objZsxmData.strSsrqz = row.InnerText.Trim(new char[] { ' ' }).Replace("\r", "").Replace("\n", "").Replace("\t", "").Replace("&nbsp;", "");
                                                                    strZsxmXml += "<SSRQZ>" + objZsxmData.strSsrqz + "</SSRQZ>";
                                                                }
                                                                else if (iTdIndex == 9)
                                                                {
                                                                    objZsxmData.strJkfsrq = row.InnerText.Trim(new char[] { ' ' }).Replace("\r", "").Replace("\n", "").Replace("\t", "").Replace("&nbsp;", "");
                                                                    strZsxmXml += "<JKFSRQ>" + objZsxmData.strJkfsrq + "</JKFSRQ>";
                                                                }
                                                                else if (iTdIndex == 10)
                                                                {
                                                                    objZsxmData.strKszl = row.InnerText.Trim(new char[] { ' ' }).Replace("\r", "").Replace("\n", "").Replace("\t", "").Replace("&nbsp;", "");
                                                                    strZsxmXml += "<KSZL>" + objZsxmData.strKszl + "</KSZL>";

                                                                    strZsxmXml += "</ZSXM>";
                                                                    lstZsxmData.Add(objZsxmData);
                                                                }

                                                                iTdIndex++;
                                                            }
                                                        }
                                                    }
                                                    iTrIndex++;
                                                }
                                            }
                                        }
                                    }
                                }
                                catch
                                {

                                }
                            }
                        }
                    }
                    strZsxmXml += "</NSRXX>";
                    strWzxxXml = "<?xml version=\"1.0\" encoding=\"UTF-8\" ?><NSRXX><Version>v1.0</Version><Qysh>" + strTax + "</Qysh><Type>34</Type>";
                    for (int j = -12; j < 0; j++)
                    {
                        string strWzxxUrl = "";

                        DateTime dteStartMonth = DateTime.Parse(DateTime.Now.ToString("yyyy-MM-01"));
                        dteStartMonth = dteStartMonth.AddYears(j);


                        strWzxxUrl = strUrl + "/SswfxwdjcxAction.do?activity=query&wfxwbh=&wfxwclzt=&ndsj=" + dteStartMonth.Year.ToString();

                        strPost = "wfxwbh=&wfxwclzt=&ndsj=" + dteStartMonth.Year.ToString();
                        bRet = CHttp.httpPost(strWzxxUrl, strPost, ref strXml);

                        if (bRet && strXml.IndexOf("未查询到有效的数据") < 0)
                        {
                            try
                            {
                                HtmlWeb objWeb = new HtmlWeb();
                                HtmlDocument doc = new HtmlDocument();
                                doc.LoadHtml(strXml);
                                HtmlNode table = doc.DocumentNode.SelectSingleNode("//table");
                                HtmlNodeCollection tbodies = null;
                                if (table == null)
                                {
                                }
                                else
                                {
                                    tbodies = table.SelectNodes("tr");
                                    if (tbodies != null && tbodies.Count > 0)
                                    {
                                        int iTrIndex = 0;
                                        foreach (HtmlNode tbody in tbodies)
                                        {
                                            var tdCollection = tbody.SelectNodes("td");
                                            int iTdIndex = 0;
                                            WZXXDATA objWzxxData = new WZXXDATA();
                                            if (tdCollection.Count() > 0)
                                            {
                                                if (iTrIndex >= 3)
                                                {
                                                    strWzxxXml += "<WFXM type=\"li\">";
                                                }

                                                foreach (var row in tdCollection)
                                                {
                                                    if (iTrIndex >= 3)
                                                    {
                                                        if (strWzxxXml == null)
                                                            strWzxxXml = "";
                                                        if (iTdIndex == 3)
                                                        {
                                                            objWzxxData.strZywfwzsddm = row.InnerText.Trim(new char[] { ' ' }).Replace("\r", "").Replace("\n", "").Replace("\t", "").Replace("&nbsp;", "");
                                                            strWzxxXml += "<ZYWFWZSDDM>" + objWzxxData.strZywfwzsddm + "</ZYWFWZSDDM>";
                                                        }
                                                        else if (iTdIndex == 4)
                                                        {
                                                            objWzxxData.strWfwzlxmc = row.InnerText.Trim(new char[] { ' ' }).Replace("\r", "").Replace("\n", "").Replace("\t", "").Replace("&nbsp;", "");
                                                            strWzxxXml += "<WFWZLXMC>" + objWzxxData.strWfwzlxmc + "</WFWZLXMC>";
                                                        }
                                                        else if (iTdIndex == 5)
                                                        {
                                                            objWzxxData.strZywfwzsdmc = row.InnerText.Trim(new char[] { ' ' }).Replace("\r", "").Replace("\n", "").Replace("\t", "").Replace("&nbsp;", "");
                                                            strWzxxXml += "<ZYWFWZSDMC>" + objWzxxData.strZywfwzsdmc + "</ZYWFWZSDMC>";
                                                        }
                                                        else if (iTdIndex == 6)
                                                        {
                                                            objWzxxData.strZywfwzss = row.InnerText.Trim(new char[] { ' ' }).Replace("\r", "").Replace("\n", "").Replace("\t", "").Replace("&nbsp;", "");
                                                            strWzxxXml += "<ZYWFWZSS>" + objWzxxData.strZywfwzss + "</ZYWFWZSS>";
                                                        }
                                                        else if (iTdIndex == 9)
                                                        {
                                                            objWzxxData.strWfwzztmc = row.InnerText.Trim(new char[] { ' ' }).Replace("\r", "").Replace("\n", "").Replace("\t", "").Replace("&nbsp;", "");
                                                            strWzxxXml += "<WFWZZTMC>" + objWzxxData.strWfwzztmc + "</WFWZZTMC>";
                                                        }
                                                        else if (iTdIndex == 10)
                                                        {
                                                            objWzxxData.strDjrq = row.InnerText.Trim(new char[] { ' ' }).Replace("\r", "").Replace("\n", "").Replace("\t", "").Replace("&nbsp;", "");
                                                            strWzxxXml += "<DJRQ>" + objWzxxData.strDjrq + "</DJRQ>";

                                                            strWzxxXml += "</WFXM>";
                                                            lstWzxmData.Add(objWzxxData);
                                                        }

                                                        iTdIndex++;
                                                    }
                                                }
                                                iTrIndex++;
                                            }
                                        }
                                    }
                                }
                            }
                            catch
                            {

                            }
                        }
                    }
                    strWzxxXml += "</NSRXX>";
                }
            }
        }
        return bRet;
    }
                    public static String GetMD5WithString(String input)
                    {
                        MD5 md5 = System.Security.Cryptography.MD5.Create();
                        byte[] inputBytes = System.Text.Encoding.UTF8.GetBytes(input);
                        byte[] hash = md5.ComputeHash(inputBytes);
                        StringBuilder sb = new StringBuilder();
                        for (int i = 0; i < hash.Length; i++)
                        {
                            sb.Append(hash[i].ToString("x2"));
                        }
                        return sb.ToString();
                    }

                      private static string SqlText(string strValue)
                      {
                          return "'" + (strValue ?? "").Replace("'", "''") + "'";
                      }


                      public static  bool WriteBackNsr(string strXml, string strTax,int  nType,int iUpState)
                      {
			              try
                          {

                              string strPath = Application.StartupPath + "\\nsrnew\\" + strTax + ".dat";
                              SqliteNsr.Open(strTax, strPath);
                              SqliteNsr.BeginTransaction();
                              string strInsert = "";
                              strInsert = "update NSRJBXX SET XMLDATA=" + SqlText(strXml) + ",MD5=" + SqlText(NSRJBXX.GetMD5WithString(strXml)) + ",FSBZ=" + iUpState.ToString() + " WHERE TYPE=" + nType.ToString();
                              SqliteNsr.ExecuteNonQuery(strInsert);
                              SqliteNsr.Commit();
                              SqliteNsr.Close();
                              return true;
                        }
                        catch
                        {
                              SqliteNsr.Rollback();
                              SqliteNsr.Close();
                             return false;
                        }
                      }

              public static  bool WriteBackZsxm(List<ZSXMDATA> lstZsxmData, string strTax,int iUpState)

                      {
			              try
                          {
  
                          string strPath = Application.StartupPath + "\\nsrnew\\" + strTax + ".dat";
                               if(!SqliteNsr.Open(strTax, strPath))
                               {
                                   return false;
                               }
                               string strDelete = BASEINFO.LanChange("delete from ZSXX ");
                               SqliteNsr.ExecuteNonQuery(strDelete);

                              SqliteNsr.BeginTransaction();
                              
                              
                              string strInsert = "";
                              foreach (ZSXMDATA objZsxmData in lstZsxmData)
                              {

                                  strInsert = "";

                                   strInsert = "insert into ZSXX(SSQ,ZSXM,NSRDJXH,SSRQQ,SSRQZ,JKJZRQ,JKFSRQ,KSZT,KSZL,JSJE,SL,SJJE,FSBZ) VALUES("
                                               + SqlText(objZsxmData.strSsrqq) + "," 
                                               + SqlText(objZsxmData.strZsxm) + "," 
                                               + SqlText(objZsxmData.strNsrdjxh) + ","
                                               + SqlText(objZsxmData.strSsrqq) + "," 
                                               + SqlText(objZsxmData.strSsrqz) + "," 
                                               + SqlText(objZsxmData.strJkjzrq) + ","
                                               + SqlText(objZsxmData.strJkfsrq) + ","
                                               + SqlText(objZsxmData.strKszt) + ","
                                               + SqlText(objZsxmData.strKszl) + ","
                                               + SqlText(objZsxmData.strJsje) + ","
                                               + SqlText(objZsxmData.strSl) + ","
                                               + SqlText(objZsxmData.strSjje) + ","
                                               + iUpState.ToString() + ")";

                                  strInsert = BASEINFO.LanChange(strInsert);
                                  SqliteNsr.ExecuteNonQuery(strInsert);
                              }
                              SqliteNsr.Commit();
                              SqliteNsr.Close();
                              return true;

                       }
                       catch
                       {
                              SqliteNsr.Rollback();
                              SqliteNsr.Close();
                              return false;

                       }
		
	}
  public static bool WriteBackWzxx(List<WZXXDATA> lstWzxxData, string strTax,int iUpState)
    	{
			try
		        {
                   string strPath = Application.StartupPath + "\\nsrnew\\" + strTax + ".dat";
                   if(!SqliteNsr.Open(strTax, strPath))
                   {
                     return false;
                   }
                   string strDelete = BASEINFO.LanChange("delete from WZXX ");
                   SqliteNsr.ExecuteNonQuery(strDelete);

		    SqliteNsr.BeginTransaction();
		    
		    
                    string strInsert = "";
                    foreach (WZXXDATA objWzxxData in lstWzxxData)
                    {
		                  
		                  strInsert = "";
				
		                  strInsert = "insert into WZXX(SSQ,DJRQ,ZYWFWZSS,ZYWFWZSDMC,WFWZLXDM,WFWZLXMC,WFWZZTMC,CLCFJDRQ,CLBF,LARQ,XGZT,FSBZ) VALUES("
                                      + SqlText("") + ","
                                      + SqlText(objWzxxData.strDjrq) + ","
                                      + SqlText(objWzxxData.strZywfwzss) + ","
                                      + SqlText(objWzxxData.strZywfwzsdmc) + ","
                                      + SqlText(objWzxxData.strWfwzlxdm) + ","
                                      + SqlText(objWzxxData.strWfwzlxmc) + ","
                                      + SqlText(objWzxxData.strWfwzztmc) + ","
                                      + SqlText(objWzxxData.strClcfjdrq) + ","
                                      + SqlText(objWzxxData.strClbf) + ","
                                      + SqlText(objWzxxData.strLarq) + ","
                                      + SqlText(objWzxxData.strXgzt) + "," + iUpState.ToString() + ")";
                                    strInsert = BASEINFO.LanChange(strInsert);
		                  SqliteNsr.ExecuteNonQuery(strInsert);


                    }
                    SqliteNsr.Commit();
		              SqliteNsr.Close();
                    return true;
	    }
		catch
		{
		    SqliteNsr.Rollback();
		      SqliteNsr.Close();
	    return false;
		}
		
 	}
}
}
