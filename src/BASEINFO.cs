/*
 * Collects sales invoices, purchase invoices and taxpayer records for the tax number found in the
 * invoicing software's registry entry, turns them into XML or web payloads, and posts each one
 * DES-encrypted and URL-encoded as a data= form value to the address read from set.ini. UpXxfp,
 * UpJxfp and UpNsr drive the work: each reads the registry entry through GetNewTaxFromReg, makes
 * sure the per-tax SQLite stores exist through CreateLocalDB, gathers rows, uploads them and
 * records the outcome through the XXInvoice, InInvoice or NSRJBXX write-back calls. Sales rows
 * come from the local .dat file, from the invoicing software's own database, from a remote fetch
 * through UTool.getFpxx or from a native export; isNewKpSoft and getSqm choose between these. The
 * static fields strFpcjHttp and strFpcjVersion are read by every upload, so getBase has to run
 * first. Device, registry and tax.ini helpers supply the tax number, the machine number and the
 * PW1 value that the uploads and logins need.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Linq;
using System.Text;
using System.Security.Cryptography;
using System.Data;
using Microsoft.Win32;
using LogLib;
using Security;
using System.Windows.Forms;
using System.Diagnostics;
using System.Web;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace InvoiceData
{
    /// <summary>
    /// Every member is static, so strSwjgdm, strFpcjHttp and strFpcjVersion are process-wide state
    /// shared by all callers.
    /// </summary>
    class BASEINFO
    {
        #region 底层动态库方法
        /// <summary>
        /// Native readers for the tax number, machine number and area code. Each fills the caller's
        /// StringBuilder, and the second argument is the path of JSDiskDLL.dll, as getTax2 and
        /// detectDisk pass it. Cdecl makes the caller clean the stack, so it has to match how the
        /// library exports these functions.
        /// </summary>
        [DllImport("ReadAreaCode.dll", CallingConvention = CallingConvention.Cdecl, EntryPoint = "GetRealTaxCode")]
        private static extern void GetRealTaxCode(StringBuilder szTax, string szJSDiskDll);
        [DllImport("ReadAreaCode.dll", CallingConvention = CallingConvention.Cdecl, EntryPoint = "GetKpNo")]
        private static extern void GetKpNo(StringBuilder szMachine, string szJSDiskDll);
        [DllImport("ReadAreaCode.dll", CallingConvention = CallingConvention.Cdecl, EntryPoint = "GetAreaCode")]
        private static extern void GetAreaCode(StringBuilder szSwjgdm, string szJSDiskDll);

        [DllImport("ReadTax.dll", CallingConvention = CallingConvention.StdCall, EntryPoint = "ReadTaxInfo")]
        private static extern bool ReadTaxInfo(StringBuilder szTax, StringBuilder szName, StringBuilder szMsg);

        /// <summary>
        /// Device probe used by detectDisk with type 3. Only its return value is read; the
        /// 1024-character buffer it may fill is ignored.
        /// </summary>
        [DllImport("AisinoInspect.dll", CallingConvention = CallingConvention.Cdecl, EntryPoint = "detectDevice")]
        private static extern bool detectDevice(Int32 nDetectType, StringBuilder szBuffer);
        /// <summary>
        /// Win32 INI reader. It copies at most size minus one characters of the key's value into
        /// retVal, or def when the key or file is missing. Callers here pass 100 or 20 as size even
        /// though their buffers hold 1024, so longer values are cut at that length.
        /// </summary>
        [DllImport("kernel32")]
        private static extern int GetPrivateProfileString(string section, string key, string def, StringBuilder retVal, int size, string filePath);
        [DllImport("kernel32")]
        private static extern long WritePrivateProfileString(string section, string key, string val, string filePath);

        /// <summary>
        /// Native export of invoices for a tax number and machine number between a start date and
        /// an end date, written into strMsg. getXxfpFromKprjNewWg passes an empty invoice type and
        /// a buffer of 5,120,000 characters.
        /// </summary>
        [DllImport("Aisinioyszt.dll", CallingConvention = CallingConvention.Cdecl, EntryPoint = "readFpxx")]
        private static extern bool getInvoice(string strTax, string strMachine, string strFplx, string strKsrq, string strJzrq, StringBuilder strMsg);

        // 上传金税盘发票信息
        [DllImport("Aisinioyszt.dll", CallingConvention = CallingConvention.StdCall, EntryPoint = "readKP")]
        private static extern bool getKP(string strType, string strTax, string strMachine, StringBuilder strMsg);


        // 统计去重数据 
        [DllImport("Aisinioyszt.dll", CallingConvention = CallingConvention.StdCall, EntryPoint = "readStatFp")]
        private static extern bool getStatFp(string strTax, string strMachine, string strKsrq, string strJzrq, StringBuilder strMsg);
        #endregion


        public static bool g_bCcsy = true;
        /// <summary>
        /// Tax office code. getTaxReg overwrites it from the registry orgcode value, and getTax2
        /// overwrites it from the native area code.
        /// </summary>
        public static string strSwjgdm= "";
        public static string m_strSbUrl = "";
        // 采集发票 开始
        public static string strFpcjHttp = "";//发票采集URL
        /// <summary>
        /// Sent as the Version element of every XML payload and of the completion notice. It stays
        /// empty until getBase reads it from set.ini, where a missing key yields "0".
        /// </summary>
        public static string strFpcjVersion = "";//发票采集版本号

        /// <summary>
        /// Escapes a value for a single-quoted SQL literal by doubling each quote, so O'Brien
        /// becomes O''Brien. Null becomes an empty string.
        /// </summary>
        private static string SqlText(string value)
        {
            return value == null ? "" : value.Replace("'", "''");
        }

        #region 编码转换方法
        /// <summary>
        /// GB2312转换成UTF8
        /// </summary>
        /// <param name="text"></param>
        /// <returns></returns>
        public static string gb2312_utf8(string text)
        {
            //声明字符集   
            System.Text.Encoding utf8, gb2312;
            //gb2312   
            gb2312 = System.Text.Encoding.GetEncoding("gb2312");
            //utf8   
            utf8 = System.Text.Encoding.GetEncoding("utf-8");
            // The text is encoded as GB2312, and the bytes are converted to UTF-8 and decoded
            // again. Characters GB2312 can represent come back unchanged, and the rest are lost to
            // the encoder's fallback. UpJxfp applies this to purchase XML before encryption.
            byte[] gb;
            gb = gb2312.GetBytes(text);
            gb = System.Text.Encoding.Convert(gb2312, utf8, gb);
            //返回转换后的字符   
            return utf8.GetString(gb);
        }

        /// <summary>
        /// UTF8字节流转化为GB2312字节流
        /// </summary>
        /// <param name="text"></param>
        /// <returns></returns>
        public static string utf8_gb2312(string text)
        {
            //声明字符集   
            System.Text.Encoding utf8, gb2312;
            //utf8   
            utf8 = System.Text.Encoding.GetEncoding("utf-8");
            //gb2312   
            gb2312 = System.Text.Encoding.GetEncoding("gb2312");
            // Mirror of gb2312_utf8: the round trip through UTF-8 bytes into GB2312 keeps
            // characters GB2312 can hold and loses the rest to the encoder's fallback. The upload
            // loops apply it to server replies before searching for the "result":"1" marker, which
            // survives because it is plain ASCII.
            byte[] utf;
            utf = utf8.GetBytes(text);
            utf = System.Text.Encoding.Convert(utf8, gb2312, utf);
            //返回转换后的字符   
            return gb2312.GetString(utf);
        }

        #endregion



        /// <summary>
        /// Ignores its argument and runs only the sales invoice upload. UpJxfp and UpNsr are not
        /// called from here.
        /// </summary>
        public static void UpData(object OBJ)
        {
            UpXxfp();         
        }

        /// <summary>
        /// Loads the upload address and the payload version from the FPCJ section of set.ini into
        /// the shared static fields. It has to run before any Up* method, otherwise those fields
        /// are still empty when the uploads read them.
        /// </summary>
        public static void getBase()
        {
            // set.ini is found through Application.StartupPath, so it is read from the
            // executable's folder whatever the current directory is.
            string INI_PATH = Application.StartupPath + "\\set.ini";

            StringBuilder temp = new StringBuilder(1024);
            StringBuilder temp2 = new StringBuilder(1024);
            // A missing key or file yields "0" for both values. Only up to 100 characters are
            // read, although the buffers hold 1024.
            GetPrivateProfileString("FPCJ", "http", "0", temp, 100, INI_PATH);
            GetPrivateProfileString("FPCJ", "Version", "0", temp2, 100, INI_PATH);
            strFpcjVersion = temp2.ToString();
            strFpcjHttp = temp.ToString();

        }

        /// <summary>
        /// Changes the Version key of set.ini from 1.0 to 1.1 and leaves any other value alone.
        /// strFpcjVersion in memory is not updated, so getBase has to run again to pick up the new
        /// value.
        /// </summary>
        public static void setBase()
        {
            string INI_PATH = Application.StartupPath + "\\set.ini";

            StringBuilder temp2 = new StringBuilder(1024);
            GetPrivateProfileString("FPCJ", "Version", "0", temp2, 100, INI_PATH);

            // Exact text match, so values such as "1.00" or " 1.0" are left as they are.
            if (temp2.ToString() == "1.0")
            {
                WritePrivateProfileString("FPCJ", "Version", "1.1", INI_PATH);
            }

        }
        #region 通过开票软件方式获取销项数据

        /// <summary>
        /// Reads sales invoices issued after the last recorded date directly from the invoicing
        /// software's SQLite database in its bin folder. It copies the header and detail rows into
        /// the keyed per-tax .dat file and builds Type 1 XML batches into lstXmlData. It returns
        /// false when the database cannot be opened, when no rows are newer than the last date, or
        /// on any exception, which is only logged.
        /// </summary>
        public static bool getXxfpFromKprj(string strTax, string strMachine, ref List<XXINVOICE> lstXmlData)
        {
            try
            {
                XXINVOICE item = new XXINVOICE();
                item.lstFphm = new List<string>();
                item.strTax = strTax;
                item.strMachine = strMachine;
                DataTable dt = new DataTable();
                //系统目录下
                string strPath = "";
                // The result of getKpPath is not checked. If the registry entry is missing,
                // strPath stays empty and only "\bin" is passed to the open below.
                getKpPath(strTax, strMachine, ref strPath);
                strPath += "\\bin";

                if (!SQLiteKprj.Open(strPath))                
                {
                    LogLib.log.WriteLog("1", "开票软件获取销项发票", "", "无法找到路径：" + strPath);
                    return false;
                }               
                string strSql = "";
                // The latest issue date already stored for this tax and machine number. Only rows
                // with a later KPRQ are read, so each run collects just the increment.
                string strLastKprq = XXInvoice.GetLastDateXxfp(strTax, strMachine);

                strSql = "select KPJH,FPZL,FPDM,FPHM,KPRQ,HJJE,HJSE,ZFBZ,GFMC,GFSH,XFMC,XFSH,XFYHZH,XFDZDH,BZ,QDBZ,LZDMHM from XXFP where kprq >'" + SqlText(strLastKprq) + "'";
                dt = SQLiteKprj.ExecuteDataTable(strSql);

                //保存发票头数据
                String strFilePath = System.Windows.Forms.Application.StartupPath + "\\xxfpnew\\" + strTax + strMachine + ".dat";
                DataTableToSQLte d = new DataTableToSQLte(dt);
                // The store key is computed by UTool.HmacSHA256 from the tax number and a fixed
                // key string, so it differs per tax number. The same key is reused for every
                // detail import below.
                string strAdmKey = UTool.HmacSHA256(strTax, "HMAC_KEY_PLACEHOLDER");
                // The header rows are copied into the .dat file before any XML is built, so an
                // exception later in the loop still leaves them stored there.
                d.ImportToSqliteBatch(dt, strAdmKey, strFilePath);
                LogLib.log.WriteLog("1", "开票软件获取销项发票", "", "发票头采集成功");

                DataTable dtmx = new DataTable();
                int ncount = 0;
                string strVersion = strFpcjVersion;
                // Each batch is one Fpxx document. It holds the XML declaration, the Version, the
                // tax number as Qysh and Type 1, then the Fp elements, and it is closed by
                // </Fpxx>. These three strings are rebuilt after every flush.
                string strXml = "<?xml version=\"1.0\" encoding=\"utf-8\" ?><Fpxx>";
                string strTaxInfo = "<Version>" + strVersion + "</Version><Qysh>" + strTax + "</Qysh><Type>1</Type> ";
                strXml = strXml + strTaxInfo;
                string strT = "</Fpxx>";
                string strXxfp = "";
                if (dt.Rows.Count == 0)
                {
                    LogLib.log.WriteLog("1", "内容", "", "没有发票");
                    return false;
                }
                foreach (DataRow dr in dt.Rows)
                {
                    // ncount is tested before it is incremented. The first flush therefore happens
                    // at the 102nd row and carries 101 invoices. The triggering row is then
                    // counted as 0 and goes into the next batch, so later full batches carry 102
                    // invoices.
                    if (ncount++ > 100)
                    {
                        item.strXmlData = strXml + strXxfp + strT;
                        item.strTax = strTax;
                        item.strMachine = strMachine;
                        lstXmlData.Add(item);
                        item.strXmlData = "";
                        ncount = 0;
                        //清空
                        strXml = "<?xml version=\"1.0\" encoding=\"utf-8\" ?><Fpxx>";
                        strTaxInfo = "<Version>" + strVersion + "</Version><Qysh>" + strTax + "</Qysh><Type>1</Type> ";
                        strXml = strXml + strTaxInfo;
                        strT = "</Fpxx>";
                        strXxfp = "";
                    }
                    // The invoice number is kept with the batch so that UpXxfp can write back
                    // these numbers once the server accepts the upload.
                    item.lstFphm.Add(dr["FPHM"].ToString());
                    //拼出发票头
                    strXxfp += "<Fp type=\"li\">";
                    strXxfp = strXxfp + "<Fpzl>" + dr["FPZL"].ToString() + "</Fpzl>";
                    strXxfp = strXxfp + "<Kpjh>" + dr["KPJH"].ToString() + "</Kpjh>";
                    strXxfp = strXxfp + "<Fpdm>" + dr["FPDM"].ToString() + "</Fpdm>";
                    strXxfp = strXxfp + "<Fphm>" + dr["FPHM"].ToString() + "</Fphm>";
                    string strKprq = dr["KPRQ"].ToString();
                    // Only the part of KPRQ before the first space is kept, so a value of the form
                    // "yyyy-MM-dd HH:mm:ss" becomes its date part. A value with no space gives
                    // IndexOf -1, Substring throws, and the catch returns false.
                    int nIndex = strKprq.IndexOf(" ");
                    strXxfp = strXxfp + "<Kprq>" + dr["KPRQ"].ToString().Substring(0, nIndex) + "</Kprq>";
                    strXxfp = strXxfp + "<Kpje>" + dr["HJJE"].ToString() + "</Kpje>";
                    strXxfp = strXxfp + "<Kpse>" + dr["HJSE"].ToString() + "</Kpse>";
                    // ZFBZ and QDBZ arrive as boolean text. The exact string "False" maps to 0,
                    // and anything else, including an empty value, maps to 1.
                    strXxfp = strXxfp + "<Fpzt>" + (dr["ZFBZ"].ToString() == "False" ? "0" : "1") + "</Fpzt>";
                    // Free-text fields such as names, bank account and address are wrapped in
                    // CDATA, so their characters need no XML escaping. Codes and amounts are
                    // inserted as they are.
                    strXxfp = strXxfp + "<Gfmc><![CDATA[" + dr["GFMC"].ToString() + "]]></Gfmc>";
                    strXxfp = strXxfp + "<Gfsh>" + dr["GFSH"].ToString() + "</Gfsh>";
                    strXxfp = strXxfp + "<Xfmc>"+"<![CDATA["+dr["XFMC"].ToString()+"]]>"+"</Xfmc>";
                    strXxfp = strXxfp + "<Xfsh>" + dr["XFSH"].ToString() + "</Xfsh>";
                    strXxfp = strXxfp + "<Xfyhzh>"+"<![CDATA["+ dr["XFYHZH"].ToString()+"]]>"+"</Xfyhzh>";
                    strXxfp = strXxfp + "<Xfdzdh><![CDATA[" + dr["XFDZDH"].ToString() + "]]></Xfdzdh>";
                    strXxfp = strXxfp + "<Bz>" + dr["BZ"].ToString() + "</Bz>";
                    strXxfp = strXxfp + "<Qdbz>" + (dr["QDBZ"].ToString() == "False" ? "0" : "1") + "</Qdbz>";
                    strXxfp = strXxfp + "<Lzdmhm>" + dr["LZDMHM"].ToString() + "</Lzdmhm>";
                    // QDBZ selects the detail table. "False" reads the item lines from XXFP_MX,
                    // and any other value reads the list lines from XXFP_XHQD. Both paths build
                    // the same Sph elements.
                    if (dr["QDBZ"].ToString() == "False")
                    {
                        // Detail lines are matched on both invoice code and invoice number. An
                        // invoice with no detail rows still gets its closing </Fp>.
                        strSql = "select FPZL,FPHM,SPMC,GGXH,JLDW,DJ,SL,JE,SLV,SE,FLBM from XXFP_MX where FPDM ='" + SqlText(dr["FPDM"].ToString()) + "' and FPHM=" + dr["FPHM"].ToString(); ;
                        dtmx = new DataTable();
                        dtmx = SQLiteKprj.ExecuteDataTable(strSql);
                        if (dtmx.Rows.Count > 0)
                        {
                           string strXxfpmx = "";
                            foreach (DataRow drmx in dtmx.Rows)
                            {
                                strXxfpmx += "<Sph type=\"li\">";
                                strXxfpmx = strXxfpmx + "<Spmc><![CDATA[" + drmx["SPMC"].ToString() + "]]></Spmc>";
                                strXxfpmx = strXxfpmx + "<Ggxh><![CDATA[" + drmx["GGXH"].ToString() + "]]></Ggxh>";
                                strXxfpmx = strXxfpmx + "<Jldw><![CDATA[" + drmx["JLDW"].ToString() + "]]></Jldw>";
                                strXxfpmx = strXxfpmx + "<Dj>" + drmx["DJ"].ToString() + "</Dj>";
                                strXxfpmx = strXxfpmx + "<Sl>" + drmx["SL"].ToString() + "</Sl>";
                                strXxfpmx = strXxfpmx + "<Je>" + drmx["JE"].ToString() + "</Je>";
                                strXxfpmx = strXxfpmx + "<Slv>" + drmx["SLV"].ToString() + "</Slv>";
                                strXxfpmx = strXxfpmx + "<Se>" + drmx["SE"].ToString() + "</Se>";
                                strXxfpmx = strXxfpmx + "<Ssflbm>" + drmx["FLBM"].ToString() + "</Ssflbm>";
                                // Ssflmc is always sent empty; only the classification code FLBM
                                // is filled.
                                strXxfpmx = strXxfpmx + "<Ssflmc></Ssflmc>";
                                strXxfpmx += "</Sph>";
                            }
                            strXxfp += strXxfpmx;
                            strXxfp += "</Fp>";

                            // The detail rows go into the same .dat file with the same key, one
                            // import for each invoice that has lines.
                            d = new DataTableToSQLte(dtmx);
                            d.ImportToSqliteBatch(dtmx, strAdmKey, strFilePath);
                            LogLib.log.WriteLog("1", "开票软件获取销项发票", "", "发票明细采集成功");                    
                                
                        
                        }
                        else
                        {
                            strXxfp += "</Fp>";

                        }
                        
                    }

                    else
                    {
                        strSql = "select FPZL,FPHM,SPMC,GGXH,JLDW,DJ,SL,JE,SLV,SE,FLBM from XXFP_XHQD where FPDM ='" + SqlText(dr["FPDM"].ToString()) + "' and FPHM=" + dr["FPHM"].ToString(); ;
                        dtmx = new DataTable();
                        dtmx = SQLiteKprj.ExecuteDataTable(strSql);
                        if (dtmx.Rows.Count > 0)
                        {
                            string strXxfpmx = "";
                            foreach (DataRow drmx in dtmx.Rows)
                            {
                                strXxfpmx += "<Sph type=\"li\">";
                                strXxfpmx = strXxfpmx + "<Spmc><![CDATA[" + drmx["SPMC"].ToString() + "]]></Spmc>";
                                strXxfpmx = strXxfpmx + "<Ggxh><![CDATA[" + drmx["GGXH"].ToString() + "]]></Ggxh>";
                                strXxfpmx = strXxfpmx + "<Jldw><![CDATA[" + drmx["JLDW"].ToString() + "]]></Jldw>";
                                strXxfpmx = strXxfpmx + "<Dj>" + drmx["DJ"].ToString() + "</Dj>";
                                strXxfpmx = strXxfpmx + "<Sl>" + drmx["SL"].ToString() + "</Sl>";
                                strXxfpmx = strXxfpmx + "<Je>" + drmx["JE"].ToString() + "</Je>";
                                strXxfpmx = strXxfpmx + "<Slv>" + drmx["SLV"].ToString() + "</Slv>";
                                strXxfpmx = strXxfpmx + "<Se>" + drmx["SE"].ToString() + "</Se>";
                                strXxfpmx = strXxfpmx + "<Ssflbm>" + drmx["FLBM"].ToString() + "</Ssflbm>";
                                strXxfpmx += "<Ssflmc></Ssflmc>";
                                strXxfpmx += "</Sph>";
                            }
                            strXxfp += strXxfpmx;
                            strXxfp += "</Fp>";
                            d = new DataTableToSQLte(dtmx);
                            d.ImportToSqliteBatch(dtmx, strAdmKey, strFilePath);
                            LogLib.log.WriteLog("1", "开票软件获取销项发票", "", "发票明细采集成功");
                        }
                        else
                        {
                            strXxfp += "</Fp>";
                        }
                    }
               
                }

                // After the loop, the remaining invoices form the last batch, however short it is.
                // There is always at least one row by this point, because the empty case returned
                // earlier.
                strXml = strXml + strXxfp + strT;
                item.strXmlData = strXml;
                lstXmlData.Add(item);
                return true;
            }
            catch (Exception ex)
            {
                LogLib.log.WriteLog("1", "内容", "", ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Fetches sales invoices from the last recorded date up to tomorrow through UTool.getFpxx,
        /// using the token and the PW1 value. It stores the two returned lists locally through
        /// XXInvoice.WriteXxfp, then reads the local .dat file back and builds Type 1 XML batches
        /// in the same shape as getXxfpFromKprj. A failed fetch returns false at once, which makes
        /// UpXxfp fall back to getXxfpFromKprjNewWg.
        /// </summary>
        public static bool getXxfpFromKprjNew(string strTax, string strMachine, string strToken, string strZsmm, ref List<XXINVOICE> lstXmlData)
        {
            try
            {
                XXINVOICE item = new XXINVOICE();
                item.lstFphm = new List<string>();
                item.strTax = strTax;
                item.strMachine = strMachine;
               
                
                string strLastKprq = XXInvoice.GetLastDateXxfp(strTax, strMachine);

                List<string> lstFp01 = new List<string>();
                List<string> lstFp04 = new List<string>();
                List<INVOICE> lstInvoice = new List<INVOICE>();
                string strInfo = "";
                // With no stored date, the window starts at the fixed default date, so the first
                // run fetches everything from then on.
                if (strLastKprq == "")
                {
                    strLastKprq = "2018-01-01";
                }
                DateTime localTime = DateTime.Now;
                // The end date is the day after today, at day precision, so a run on day D sends
                // D+1 as strJzrq and invoices issued today fall inside the window.
                DateTime time = DateTime.Parse(localTime.ToString("yyyy-MM-dd"));
                DateTime time2 = time.AddDays(1);
                string strJzrq = time2.ToString("yyyy-MM-dd");

                if (UTool.getFpxx(strTax, strMachine, strLastKprq, strJzrq, strZsmm, "PASSWORD_PLACEHOLDER", strToken, ref lstFp01, ref lstFp04, ref lstInvoice,ref strInfo))
                {
                    // On success, both returned lists are written into the local store before the
                    // .dat file is opened, so the query below sees the fetched rows.
                    XXInvoice.WriteXxfp(lstFp01, strTax, strMachine);
                    XXInvoice.WriteXxfp(lstFp04, strTax, strMachine);
                }

                else
                {
                    return false;
                }               
                DataTable dt = new DataTable();
                //系统目录下

                string strFilePath = Application.StartupPath + "\\xxfpnew\\" + strTax + strMachine + ".dat";
               
                string strSql = "";
                // Opens the per-tax sales store that CreateLocalDB created, passing the tax
                // number. On failure the path is logged and the method returns false.
                if (!SqliteXx.Open(strTax, strFilePath))
                {
                    LogLib.log.WriteLog("1", "内容", "", strFilePath);
                    return false;
                }
                // Uses the same last date as the fetch window, so only rows newer than what was
                // stored before this run become XML.
                strSql = "select KPJH,FPZL,FPDM,FPHM,KPRQ,HJJE,HJSE,ZFBZ,GFMC,GFSH,XFMC,XFSH,XFYHZH,XFDZDH,BZ,QDBZ,LZDMHM from XXFP where kprq >'" + SqlText(strLastKprq) + "'";
                dt = SqliteXx.ExecuteDataTable(strSql);
                LogLib.log.WriteLog("1", "开票软件获取销项发票", "", "发票头采集成功");

                DataTable dtmx = new DataTable();
                int ncount = 0;
                string strVersion = strFpcjVersion;
                string strXml = "<?xml version=\"1.0\" encoding=\"utf-8\" ?><Fpxx>";
                string strTaxInfo = "<Version>" + strVersion + "</Version><Qysh>" + strTax + "</Qysh><Type>1</Type> ";
                strXml = strXml + strTaxInfo;
                string strT = "</Fpxx>";
                string strXxfp = "";
                if (dt.Rows.Count == 0)
                {
                    LogLib.log.WriteLog("1", "内容", "", "没有发票");
                    return false;
                }
                foreach (DataRow dr in dt.Rows)
                {
                    if (ncount++ > 100)
                    {
                        item.strXmlData = strXml + strXxfp + strT;
                        item.strTax = strTax;
                        item.strMachine = strMachine;
                        lstXmlData.Add(item);
                        item.strXmlData = "";
                        ncount = 0;
                        //清空
                        strXml = "<?xml version=\"1.0\" encoding=\"utf-8\" ?><Fpxx>";
                        strTaxInfo = "<Version>" + strVersion + "</Version><Qysh>" + strTax + "</Qysh><Type>1</Type> ";
                        strXml = strXml + strTaxInfo;
                        strT = "</Fpxx>";
                        strXxfp = "";
                    }
                    item.lstFphm.Add(dr["FPHM"].ToString());
                    //拼出发票头
                    strXxfp += "<Fp type=\"li\">";
                    strXxfp = strXxfp + "<Fpzl>" + dr["FPZL"].ToString() + "</Fpzl>";
                    strXxfp = strXxfp + "<Kpjh>" + dr["KPJH"].ToString() + "</Kpjh>";
                    strXxfp = strXxfp + "<Fpdm>" + dr["FPDM"].ToString() + "</Fpdm>";
                    strXxfp = strXxfp + "<Fphm>" + dr["FPHM"].ToString() + "</Fphm>";
                    // The first 10 characters of KPRQ are taken as the date, which expects a
                    // yyyy-MM-dd prefix. A shorter value makes Substring throw, and the catch
                    // returns false.
                    strXxfp = strXxfp + "<Kprq>" + dr["KPRQ"].ToString().Substring(0, 10) + "</Kprq>";
                    strXxfp = strXxfp + "<Kpje>" + dr["HJJE"].ToString() + "</Kpje>";
                    strXxfp = strXxfp + "<Kpse>" + dr["HJSE"].ToString() + "</Kpse>";
                    strXxfp = strXxfp + "<Fpzt>" + (dr["ZFBZ"].ToString() == "False" ? "0" : "1") + "</Fpzt>";
                    strXxfp = strXxfp + "<Gfmc><![CDATA[" + dr["GFMC"].ToString() + "]]></Gfmc>";
                    strXxfp = strXxfp + "<Gfsh>" + dr["GFSH"].ToString() + "</Gfsh>";
                    strXxfp = strXxfp + "<Xfmc><![CDATA[" + dr["XFMC"].ToString() + "]]></Xfmc>";
                    strXxfp = strXxfp + "<Xfsh>" + dr["XFSH"].ToString() + "</Xfsh>";
                    strXxfp = strXxfp + "<Xfyhzh><![CDATA[" + dr["XFYHZH"].ToString() + "]]></Xfyhzh>";
                    strXxfp = strXxfp + "<Xfdzdh><![CDATA[" + dr["XFDZDH"].ToString() + "]]></Xfdzdh>";
                    strXxfp = strXxfp + "<Bz>" + dr["BZ"].ToString() + "</Bz>";
                    strXxfp = strXxfp + "<Qdbz>" + (dr["QDBZ"].ToString() == "False" ? "0" : "1") + "</Qdbz>";
                    strXxfp = strXxfp + "<Lzdmhm>" + dr["LZDMHM"].ToString() + "</Lzdmhm>";
                   
                   
                        // Unlike getXxfpFromKprj, every invoice reads its lines from XXFP_MX
                        // whatever its QDBZ value. Nothing is imported into the .dat file here,
                        // because the rows were read from it.
                        strSql = "select FPZL,FPHM,SPMC,GGXH,JLDW,DJ,SL,JE,SLV,SE,FLBM from XXFP_MX where FPDM ='" + SqlText(dr["FPDM"].ToString()) + "' and FPHM=" + dr["FPHM"].ToString(); ;
                        dtmx = new DataTable();
                        dtmx = SqliteXx.ExecuteDataTable(strSql);
                        if (dtmx.Rows.Count > 0)
                        {
                            string strXxfpmx = "";
                            foreach (DataRow drmx in dtmx.Rows)
                            {
                                strXxfpmx += "<Sph type=\"li\">";
                                strXxfpmx = strXxfpmx + "<Spmc>"+"<![CDATA["+ drmx["SPMC"].ToString()+"]]>"+"</Spmc>";
                                strXxfpmx = strXxfpmx + "<Ggxh>"+"<![CDATA["+ drmx["GGXH"].ToString()+"]]>"+"</Ggxh>";
                                strXxfpmx = strXxfpmx + "<Jldw>"+"<![CDATA["+ drmx["JLDW"].ToString()+"]]>"+"</Jldw>";
                                strXxfpmx = strXxfpmx + "<Dj>" + drmx["DJ"].ToString() + "</Dj>";
                                strXxfpmx = strXxfpmx + "<Sl>" + drmx["SL"].ToString() + "</Sl>";
                                strXxfpmx = strXxfpmx + "<Je>" + drmx["JE"].ToString() + "</Je>";
                                strXxfpmx = strXxfpmx + "<Slv>" + drmx["SLV"].ToString() + "</Slv>";
                                strXxfpmx = strXxfpmx + "<Se>" + drmx["SE"].ToString() + "</Se>";
                                strXxfpmx = strXxfpmx + "<Ssflbm>" + drmx["FLBM"].ToString() + "</Ssflbm>";
                                strXxfpmx += "<Ssflmc></Ssflmc>";
                                strXxfpmx += "</Sph>";
                            }
                            strXxfp += strXxfpmx;
                            strXxfp += "</Fp>";
                            LogLib.log.WriteLog("1", "开票软件获取销项发票", "", "发票明细采集成功");
                        }
                        else
                        {
                            strXxfp += "</Fp>";

                        }                                           
                        
                    
                }

                strXml = strXml + strXxfp + strT;
                item.strXmlData = strXml;
                lstXmlData.Add(item);
                return true;
            }
            catch (Exception ex)
            {
                LogLib.log.WriteLog("1", "内容", "", ex.Message);
                return false;
            }
        }
        #endregion

        #region 通过金税盘方式获取销项数据

       
        /// <summary>
        /// Same shape as getXxfpFromKprjNew, but the invoices come from the native readFpxx export
        /// instead of the remote fetch, and a later fixed default date is used when nothing is
        /// stored. A failed export is not fatal: the method still reads whatever the local .dat
        /// file already holds that is newer than the last date.
        /// </summary>
        public static bool getXxfpFromKprjNewWg(string strTax, string strMachine,  ref List<XXINVOICE> lstXmlData)
        {
            try
            {
                XXINVOICE item = new XXINVOICE();
                item.lstFphm = new List<string>();
                item.strTax = strTax;
                item.strMachine = strMachine;


                string strLastKprq = XXInvoice.GetLastDateXxfp(strTax, strMachine);

                List<string> lstFp01 = new List<string>();
                List<string> lstFp04 = new List<string>();
                List<INVOICE> lstInvoice = new List<INVOICE>();
                if (strLastKprq == "")
                {
                    strLastKprq = "2019-01-01";
                }
                DateTime localTime = DateTime.Now;
                DateTime time = DateTime.Parse(localTime.ToString("yyyy-MM-dd"));
                DateTime time2 = time.AddDays(1);
                string strJzrq = time2.ToString("yyyy-MM-dd");
                // The buffer holds 1024 × 5000 = 5,120,000 characters for the whole export. The
                // resulting text is stored as one entry through XXInvoice.WriteXxfp.
                StringBuilder sb = new StringBuilder(1024 * 5000);
                if (getInvoice(strTax, strMachine, "", strLastKprq, strJzrq, sb))
                {               
                    lstFp01.Add(sb.ToString() );
                    XXInvoice.WriteXxfp(lstFp01, strTax, strMachine);                 
                }

                //系统目录下
                string strFilePath = Application.StartupPath + "\\xxfpnew\\" + strTax + strMachine + ".dat";
               DataTable dt = new DataTable();
                // From here on the method matches getXxfpFromKprjNew: it queries rows newer than
                // the last date, takes all lines from XXFP_MX, and uses the same batching and
                // field mapping.
                if (!SqliteXx.Open(strTax, strFilePath))
                {
                    LogLib.log.WriteLog("1", "内容", "", strFilePath);
                    return false;
                }
                string strSql = "";

                strSql = "select KPJH,FPZL,FPDM,FPHM,KPRQ,HJJE,HJSE,ZFBZ,GFMC,GFSH,XFMC,XFSH,XFYHZH,XFDZDH,BZ,QDBZ,LZDMHM from XXFP where kprq >'" + SqlText(strLastKprq) + "'";
                dt = SqliteXx.ExecuteDataTable(strSql);
                LogLib.log.WriteLog("1", "开票软件获取销项发票", "", "发票头采集成功");

                DataTable dtmx = new DataTable();
                int ncount = 0;
                string strVersion = strFpcjVersion;
                string strXml = "<?xml version=\"1.0\" encoding=\"utf-8\" ?><Fpxx>";
                string strTaxInfo = "<Version>" + strVersion + "</Version><Qysh>" + strTax + "</Qysh><Type>1</Type> ";
                strXml = strXml + strTaxInfo;
                string strT = "</Fpxx>";
                string strXxfp = "";
                if (dt.Rows.Count == 0)
                {
                    LogLib.log.WriteLog("1", "内容", "", "没有发票");
                    return false;
                }
                foreach (DataRow dr in dt.Rows)
                {
                    if (ncount++ > 100)
                    {
                        item.strXmlData = strXml + strXxfp + strT;
                        item.strTax = strTax;
                        item.strMachine = strMachine;
                        lstXmlData.Add(item);
                        item.strXmlData = "";
                        ncount = 0;
                        //清空
                        strXml = "<?xml version=\"1.0\" encoding=\"utf-8\" ?><Fpxx>";
                        strTaxInfo = "<Version>" + strVersion + "</Version><Qysh>" + strTax + "</Qysh><Type>1</Type> ";
                        strXml = strXml + strTaxInfo;
                        strT = "</Fpxx>";
                        strXxfp = "";
                    }
                    item.lstFphm.Add(dr["FPHM"].ToString());
                    //拼出发票头
                    strXxfp += "<Fp type=\"li\">";
                    strXxfp = strXxfp + "<Fpzl>" + dr["FPZL"].ToString() + "</Fpzl>";
                    strXxfp = strXxfp + "<Kpjh>" + dr["KPJH"].ToString() + "</Kpjh>";
                    strXxfp = strXxfp + "<Fpdm>" + dr["FPDM"].ToString() + "</Fpdm>";
                    strXxfp = strXxfp + "<Fphm>" + dr["FPHM"].ToString() + "</Fphm>";
                    strXxfp = strXxfp + "<Kprq>" + dr["KPRQ"].ToString().Substring(0, 10) + "</Kprq>";
                    strXxfp = strXxfp + "<Kpje>" + dr["HJJE"].ToString() + "</Kpje>";
                    strXxfp = strXxfp + "<Kpse>" + dr["HJSE"].ToString() + "</Kpse>";
                    strXxfp = strXxfp + "<Fpzt>" + (dr["ZFBZ"].ToString() == "False" ? "0" : "1") + "</Fpzt>";
                    strXxfp = strXxfp + "<Gfmc><![CDATA[" + dr["GFMC"].ToString() + "]]></Gfmc>";
                    strXxfp = strXxfp + "<Gfsh>" + dr["GFSH"].ToString() + "</Gfsh>";
                    strXxfp = strXxfp + "<Xfmc><![CDATA[" + dr["XFMC"].ToString() + "]]></Xfmc>";
                    strXxfp = strXxfp + "<Xfsh>" + dr["XFSH"].ToString() + "</Xfsh>";
                    strXxfp = strXxfp + "<Xfyhzh><![CDATA[" + dr["XFYHZH"].ToString() + "]]></Xfyhzh>";
                    strXxfp = strXxfp + "<Xfdzdh><![CDATA[" + dr["XFDZDH"].ToString() + "]]></Xfdzdh>";
                    strXxfp = strXxfp + "<Bz>" + dr["BZ"].ToString() + "</Bz>";
                    strXxfp = strXxfp + "<Qdbz>" + (dr["QDBZ"].ToString() == "False" ? "0" : "1") + "</Qdbz>";
                    strXxfp = strXxfp + "<Lzdmhm>" + dr["LZDMHM"].ToString() + "</Lzdmhm>";
                   

                    strSql = "select FPZL,FPHM,SPMC,GGXH,JLDW,DJ,SL,JE,SLV,SE,FLBM from XXFP_MX where FPDM ='" + SqlText(dr["FPDM"].ToString()) + "' and FPHM=" + dr["FPHM"].ToString(); ;
                    dtmx = new DataTable();
                    dtmx = SqliteXx.ExecuteDataTable(strSql);
                    if (dtmx.Rows.Count > 0)
                    {
                        string strXxfpmx = "";
                        foreach (DataRow drmx in dtmx.Rows)
                        {
                            strXxfpmx += "<Sph type=\"li\">";
                            strXxfpmx = strXxfpmx + "<Spmc><![CDATA[" + drmx["SPMC"].ToString() + "]]></Spmc>";
                            strXxfpmx = strXxfpmx + "<Ggxh><![CDATA[" + drmx["GGXH"].ToString() + "]]></Ggxh>";
                            strXxfpmx = strXxfpmx + "<Jldw><![CDATA[" + drmx["JLDW"].ToString() + "]]></Jldw>";
                            strXxfpmx = strXxfpmx + "<Dj>" + drmx["DJ"].ToString() + "</Dj>";
                            strXxfpmx = strXxfpmx + "<Sl>" + drmx["SL"].ToString() + "</Sl>";
                            strXxfpmx = strXxfpmx + "<Je>" + drmx["JE"].ToString() + "</Je>";
                            strXxfpmx = strXxfpmx + "<Slv>" + drmx["SLV"].ToString() + "</Slv>";
                            strXxfpmx = strXxfpmx + "<Se>" + drmx["SE"].ToString() + "</Se>";
                            strXxfpmx = strXxfpmx + "<Ssflbm>" + drmx["FLBM"].ToString() + "</Ssflbm>";
                            strXxfpmx += "<Ssflmc></Ssflmc>";
                            strXxfpmx += "</Sph>";
                        }
                        strXxfp += strXxfpmx;
                        strXxfp += "</Fp>";
                        LogLib.log.WriteLog("1", "开票软件获取销项发票", "", "发票明细采集成功");
                    }
                    else
                    {
                        strXxfp += "</Fp>";

                    }                                        
                    
                }

                strXml = strXml + strXxfp + strT;
                item.strXmlData = strXml;
                lstXmlData.Add(item);
                return true;
            }
            catch (Exception ex)
            {
                LogLib.log.WriteLog("1", "内容", "", ex.Message);
                return false;
            }
        }
       #endregion



        // 获取销项数据
        public static bool getXxfp(string strTax, string strMachine, ref List<XXINVOICE> lstXmlData)
        {
            // Builds Type 1 XML batches from every sales invoice in the local .dat file whose FSBZ
            // is 0. UpXxfp runs it before collecting new rows, so rows stored by earlier runs are
            // sent again from here. It returns false if the file cannot be opened, holds no such
            // rows, or an exception occurs.
            try
            {
               

                XXINVOICE item = new XXINVOICE();
                item.lstFphm = new List<string>();
                item.strTax = strTax;
                item.strMachine = strMachine;
                DataTable dt = new DataTable();
                //系统目录下
                string strPath = Application.StartupPath + "\\xxfpnew\\" + strTax + strMachine + ".dat";

                if (!SqliteXx.Open(strTax, strPath))
                {
                    LogLib.log.WriteLog("1", "内容", "", strPath);
                    return false;
                }
                string strSql = "";
              
                strSql = "select KPJH,FPZL,FPDM,FPHM,KPRQ,HJJE,HJSE,ZFBZ,GFMC,GFSH,XFMC,XFSH,XFYHZH,XFDZDH,BZ,QDBZ,LZDMHM from XXFP where FSBZ=0 ";
                dt = SqliteXx.ExecuteDataTable(strSql);
                if (dt.Rows.Count == 0)
                {
                    LogLib.log.WriteLog("1", "内容", "", "没有数据 ");
                    return false;
                }

                DataTable dtmx = new DataTable();
                int ncount = 0;
                string strVersion = strFpcjVersion;
                string strXml = "<?xml version=\"1.0\" encoding=\"utf-8\" ?><Fpxx>";
                string strT = "<Version>" + strVersion + "</Version><Qysh>" + strTax + "</Qysh><Type>1</Type> ";
                strXml = strXml + strT;
                string strTail = "</Fpxx>";
                string strXxfp = "";
                foreach (DataRow dr in dt.Rows)
                {
                    if (ncount++ > 100)
                    {
                        item.strXmlData = strXml + strXxfp+strTail;
                        item.strTax = strTax;
                        item.strMachine = strMachine;
                        lstXmlData.Add(item);
                        item.strXmlData = "";
                        ncount = 0;
                        //清空
                        strVersion = "v1.0";
                        strXml = "<?xml version=\"1.0\" encoding=\"utf-8\" ?><Fpxx>";
                        strT = "<Version>" + strVersion + "</Version><Qysh>" + strTax + "</Qysh><Type>1</Type> ";
                        strXml = strXml + strT;
                        strTail = "</Fpxx>";
                        strXxfp = "";
                    }
                    item.lstFphm.Add(dr["FPHM"].ToString());
                    //拼出发票头
                    strXxfp += "<Fp type=\"li\">";
                    strXxfp = strXxfp + "<Fpzl>" + dr["FPZL"].ToString() + "</Fpzl>";
                    strXxfp = strXxfp + "<Kpjh>" + dr["KPJH"].ToString() + "</Kpjh>";
                    strXxfp = strXxfp + "<Fpdm>" + dr["FPDM"].ToString() + "</Fpdm>";
                    strXxfp = strXxfp + "<Fphm>" + dr["FPHM"].ToString() + "</Fphm>";
                    strXxfp = strXxfp + "<Kprq>" + dr["KPRQ"].ToString().Substring(0, 10) + "</Kprq>";
                    strXxfp = strXxfp + "<Kpje>" + dr["HJJE"].ToString() + "</Kpje>";
                    strXxfp = strXxfp + "<Kpse>" + dr["HJSE"].ToString() + "</Kpse>";
                    strXxfp = strXxfp + "<Fpzt>" + (dr["ZFBZ"].ToString() == "False" ? "0" : "1") + "</Fpzt>";
                    strXxfp = strXxfp + "<Gfmc><![CDATA[" + dr["GFMC"].ToString() + "]]></Gfmc>";
                    strXxfp = strXxfp + "<Gfsh>" + dr["GFSH"].ToString() + "</Gfsh>";
                    strXxfp = strXxfp + "<Xfmc><![CDATA[" + dr["XFMC"].ToString() + "]]></Xfmc>";
                    strXxfp = strXxfp + "<Xfsh>" + dr["XFSH"].ToString() + "</Xfsh>";
                    strXxfp = strXxfp + "<Xfyhzh><![CDATA[" + dr["XFYHZH"].ToString() + "]]></Xfyhzh>";
                    strXxfp = strXxfp + "<Xfdzdh><![CDATA[" + dr["XFDZDH"].ToString() + "]]></Xfdzdh>";
                    // In this builder Bz is wrapped in CDATA; the other builders insert it as it
                    // is.
                    strXxfp = strXxfp + "<Bz><![CDATA[" + dr["BZ"].ToString() + "]]></Bz>";
                    strXxfp = strXxfp + "<Qdbz>" + (dr["QDBZ"].ToString() == "False" ? "0" : "1") + "</Qdbz>";
                    strXxfp = strXxfp + "<Lzdmhm>" + dr["LZDMHM"].ToString() + "</Lzdmhm>";
                    if (dr["QDBZ"].ToString() == "False")
                    {
                        // Detail lines are matched on FPHM alone. Unlike the collectors above,
                        // FPDM is not part of the filter here.
                        strSql = "select FPZL,FPHM,SPMC,GGXH,JLDW,DJ,SL,JE,SLV,SE,FLBM from XXFP_MX where   FPHM=" + dr["FPHM"].ToString();
                        dtmx = new DataTable();
                        dtmx = SqliteXx.ExecuteDataTable(strSql);
                        if (dtmx.Rows.Count > 0)
                        {
                            string strXxfpmx = "";
                            foreach (DataRow drmx in dtmx.Rows)
                            {
                                strXxfpmx += "<Sph type=\"li\">";
                                strXxfpmx = strXxfpmx + "<Spmc><![CDATA[" + drmx["SPMC"].ToString() + "]]></Spmc>";
                                strXxfpmx = strXxfpmx + "<Ggxh><![CDATA[" + drmx["GGXH"].ToString() + "]]></Ggxh>";
                                strXxfpmx = strXxfpmx + "<Jldw><![CDATA[" + drmx["JLDW"].ToString() + "]]></Jldw>";
                                strXxfpmx = strXxfpmx + "<Dj>" + drmx["DJ"].ToString() + "</Dj>";
                                strXxfpmx = strXxfpmx + "<Sl>" + drmx["SL"].ToString() + "</Sl>";
                                strXxfpmx = strXxfpmx + "<Je>" + drmx["JE"].ToString() + "</Je>";
                                strXxfpmx = strXxfpmx + "<Slv>" + drmx["SLV"].ToString() + "</Slv>";
                                strXxfpmx = strXxfpmx + "<Se>" + drmx["SE"].ToString() + "</Se>";
                                strXxfpmx = strXxfpmx + "<Ssflbm>" + drmx["FLBM"].ToString() + "</Ssflbm>";
                                strXxfpmx += "<Ssflmc></Ssflmc>";
                                strXxfpmx += "</Sph>";
                            }
                            strXxfp += strXxfpmx;
                            strXxfp += "</Fp>";
                        }
                        else
                        {
                            strXxfp += "</Fp>";
                        }

                    }

                    else
                    {
                        strSql = "select FPZL,FPHM,SPMC,GGXH,JLDW,DJ,SL,JE,SLV,SE,FLBM from XXFP_XHQD where   FPHM=" + dr["FPHM"].ToString();
                        dtmx = new DataTable();
                        dtmx = SqliteXx.ExecuteDataTable(strSql);
                        if (dtmx.Rows.Count > 0)
                        {
                            string strXxfpmx = "";
                            foreach (DataRow drmx in dtmx.Rows)
                            {
                                strXxfpmx += "<Sph type=\"li\">";
                                strXxfpmx = strXxfpmx + "<Spmc><![CDATA[" + drmx["SPMC"].ToString() + "]]></Spmc>";
                                strXxfpmx = strXxfpmx + "<Ggxh><![CDATA[" + drmx["GGXH"].ToString() + "]]></Ggxh>";
                                strXxfpmx = strXxfpmx + "<Jldw><![CDATA[" + drmx["JLDW"].ToString() + "]]></Jldw>";
                                strXxfpmx = strXxfpmx + "<Dj>" + drmx["DJ"].ToString() + "</Dj>";
                                strXxfpmx = strXxfpmx + "<Sl>" + drmx["SL"].ToString() + "</Sl>";
                                strXxfpmx = strXxfpmx + "<Je>" + drmx["JE"].ToString() + "</Je>";
                                strXxfpmx = strXxfpmx + "<Slv>" + drmx["SLV"].ToString() + "</Slv>";
                                strXxfpmx = strXxfpmx + "<Se>" + drmx["SE"].ToString() + "</Se>";
                                strXxfpmx = strXxfpmx + "<Ssflbm>" + drmx["FLBM"].ToString() + "</Ssflbm>";
                                strXxfpmx += "<Ssflmc></Ssflmc>";
                                strXxfpmx += "</Sph>";
                            }
                            strXxfp += strXxfpmx;
                            strXxfp += "</Fp>";


                        }
                        else
                        {
                            strXxfp += "</Fp>";

                        }

                    }

                }

                strXml = strXml + strXxfp + strTail;
                item.strXmlData = strXml;
                lstXmlData.Add(item);
                return true;
            }
            catch (Exception ex)
            {
                LogLib.log.WriteLog("1", "内容", "", ex.Message);
                return false;
            }
        }

        // 上传销项数据
        public static void UpXxfp()
        {
            // Each registry entry is handled in two passes. The first pass sends the local rows
            // still marked FSBZ 0 through getXxfp. The second collects new rows with one of three
            // collectors, sends them, and ends with a Type 4 notice for the tax number. A batch
            // counts as accepted only when the reply contains "result":"1"; its invoice numbers
            // are then written back with status 1, and any other outcome writes nothing. An
            // exception is logged and ends the whole run.
            try
            {
                List<REGINFO> lstTax = new List<REGINFO>();

                // GetNewTaxFromReg adds at most one entry, so lstTax holds zero or one tax number
                // and each loop below runs at most once.
                GetNewTaxFromReg(ref lstTax);
                // Type 2 prepares the sales store. It upserts the TABLE_YH row and creates
                // xxfpnew\{tax}{machine}.dat if it is missing; getXxfp and the collectors open
                // that file.
                CreateLocalDB(lstTax, 2);
                //需将工作区修改为运行目录
                string startupPath = System.AppDomain.CurrentDomain.BaseDirectory;
                // From here on, anything resolved against the current directory resolves against
                // the executable's base folder.
                System.IO.Directory.SetCurrentDirectory(startupPath);

                List<XXINVOICE> lstXmlData;
                foreach (REGINFO taxInfo in lstTax)
                {

                    lstXmlData = new List<XXINVOICE>();
                    LogLib.log.WriteLog("1", "内容", "", "税号：" + taxInfo.strCode + "开票机号：" + taxInfo.strMachine);
                    if (getXxfp(taxInfo.strCode, taxInfo.strMachine, ref lstXmlData))
                    {
                        foreach (XXINVOICE item in lstXmlData)
                        {
                            string url = BASEINFO.strFpcjHttp;
                            string strData = item.strXmlData;
                            // The encoding used for every upload is DES encryption through
                            // Security.DESEncrypt, then URL encoding so the cipher text survives
                            // as a form value, then the data= field name.
                            strData = Security.DESEncrypt.Instance.EncryptString(strData);
                            strData = HttpUtility.UrlEncode(strData);
                            strData = "data=" + strData;
                            string strResult = "0";
                            if (CHttp.httpPostTeltavia(url, strData, ref strResult))
                            {
                                strResult = utf8_gb2312(strResult);
                                // Success is a plain substring test on the reply text. A failed
                                // post or any other reply leaves those invoice numbers without a
                                // write-back.
                                if (strResult.IndexOf("\"result\":\"1\"") >= 0)
                                {
                                    // The numbers collected for this batch are written back with
                                    // status 1 under the batch's tax and machine number.
                                    XXInvoice.WriteBackXxfp(item.lstFphm, item.strTax, item.strMachine, 1);
                                }

                            }
                        }
                    }
                }


               
                LogLib.log.WriteLog("1", "内容", "", "从开票软件获取销项数据");
                //从开票软件获取数据

                List<XXINVOICE> lstXmlData2;
                foreach (REGINFO taxInfo in lstTax)
                {

                    lstXmlData2 = new List<XXINVOICE>();
                    LogLib.log.WriteLog("1", "内容", "", "税号：" + taxInfo.strCode + "开票机号：" + taxInfo.strMachine);
                   
                    string strPath = Application.StartupPath;
                    string strIniFile = strPath + "\\RESOURCE\\ini\\tax.ini";
                    StringBuilder KeyValue = new StringBuilder(1024);
                    StringBuilder KeyValue2 = new StringBuilder(1024);
                    //读取设置
                    GetPrivateProfileString(taxInfo.strCode.ToString(), "PW1", "0", KeyValue, 100,
                        strIniFile);
                    // The ERROR key defaults to an empty string, so a tax.ini without it also
                    // counts as an error. Only the exact value "0" lets collection continue.
                    GetPrivateProfileString(taxInfo.strCode.ToString(), "ERROR", "", KeyValue2, 100,
                        strIniFile);
                    if (KeyValue2.ToString() != "0")
                    {
                        LogLib.log.WriteLog("1", "内容", "", "证书密码不正确");
                        // This returns from UpXxfp itself, so the new-row collection and the
                        // completion notice are skipped.
                        return;
                    }

                    string tokenid = "";
                    string usname = "";
                    string token_id = "";
                    string tokenstr = "";
                    int nType = 1;
                    bool bNew=true;

                    // Choice of collector. With the newer invoicing software, a getSqm type of "1"
                    // selects the remote fetch, with the native export as fallback. Any other
                    // type, or a failed getSqm, selects the native export alone. With older
                    // software the database is read directly through getXxfpFromKprj. For example,
                    // if getSqm returns type "2", nType becomes 2 and only getXxfpFromKprjNewWg
                    // runs.
                    if (isNewKpSoft(taxInfo.strCode, taxInfo.strMachine))
                    {
                        bNew = true;
                        string strYxxs = "1";
                        // tokenstr from getSqm becomes the token argument of getXxfpFromKprjNew.
                        if (getSqm(taxInfo.strCode, ref tokenid, ref usname, ref token_id, ref strYxxs, ref tokenstr))
                        {
                            if (strYxxs == "1")
                            {
                                nType = 1;
                            }
                            else
                            {
                                nType = 2;
                            }
                        }
                        else
                        {
                            nType = 2;
                        }

                    }
                    else
                    {
                        bNew = false;
                    }

                    bool bSuccess = false;
                    if (bNew)
                    {
                        if (nType == 1)
                        {
                            LogLib.log.WriteLog("1", "内容", "", "从开票软件获取销项数据getXxfpFromKprjNew");
                            bSuccess = getXxfpFromKprjNew(taxInfo.strCode, taxInfo.strMachine, tokenstr, KeyValue.ToString(), ref lstXmlData2);
                            if (!bSuccess)
                            {
                                LogLib.log.WriteLog("1", "内容", "", "从开票软件获取销项数据getXxfpFromKprjNewWg");
                                // The fallback runs whenever getXxfpFromKprjNew returns false,
                                // whether the remote fetch, the local open or the row query
                                // failed.
                                bSuccess = getXxfpFromKprjNewWg(taxInfo.strCode, taxInfo.strMachine, ref lstXmlData2);
                            }

                        }

                        else
                        {
                            bSuccess = getXxfpFromKprjNewWg(taxInfo.strCode, taxInfo.strMachine, ref lstXmlData2);

                        }
                    }

                    else
                    {
                        bSuccess = getXxfpFromKprj(taxInfo.strCode, taxInfo.strMachine, ref lstXmlData2);

                    }

                    // Collected batches are sent exactly as in the first pass, and accepted ones
                    // are written back with status 1.
                    if (bSuccess)
                    {
                        foreach (XXINVOICE item in lstXmlData2)
                        {
                            string url = BASEINFO.strFpcjHttp;
                            string strData = item.strXmlData;
                            strData = Security.DESEncrypt.Instance.EncryptString(strData);
                            strData = HttpUtility.UrlEncode(strData);
                            strData = "data=" + strData;
                            string strResult = "0";
                            if (CHttp.httpPostTeltavia(url, strData, ref strResult))
                            {
                                strResult = utf8_gb2312(strResult);
                                if (strResult.IndexOf("\"result\":\"1\"") >= 0)
                                {
                                    XXInvoice.WriteBackXxfp(item.lstFphm, item.strTax, item.strMachine,1);
                                }

                            }
                        }
                    }

                    //通知服务器采集完成
                    string strDataCmd = "<Fpxx>";
                    // The Type 4 notice is sent for the tax number whether or not collection or
                    // upload succeeded. Its reply does not affect anything that follows.
                    strDataCmd += "<Version>" + strFpcjVersion.ToString() + "</Version>";
                    strDataCmd += "<Qysh>" + taxInfo.strCode + "</Qysh>";
                    strDataCmd += "<Type>4</Type>";
                    strDataCmd += "</Fpxx>";
                    strDataCmd = DESEncrypt.Instance.EncryptString(strDataCmd);
                    strDataCmd = HttpUtility.UrlEncode(strDataCmd);
                    strDataCmd = "data=" + strDataCmd;

                    string cmdResult = "0";
                    if (CHttp.httpPostTeltavia(strFpcjHttp, strDataCmd, ref cmdResult))
                    {
                        cmdResult = utf8_gb2312(cmdResult);
                    }

                }

            }
            catch (Exception ex)
            {
                LogLib.log.WriteLog("1", "内容", "", "销项采集失败 ：" + ex.Message);
                return;
            }
        }
        // 获取进项数据
        public static bool getJxfp(string strTax, string strMachine, string strName, ref List<JXINVOICE2> listJxXmlData)
        { 
            // Builds Type 2 XML batches of purchase invoices from the rows in the per-tax jxfpnew
            // .dat file whose FSBZ is 0. The buyer and machine fields come from the arguments
            // rather than from the rows. It returns false when the file cannot be opened, has no
            // such rows, or an exception occurs.
            try
            {
                JXINVOICE2 item = new JXINVOICE2();
                item.lstFphm = new List<string>();

                // The purchase store is named by the tax number only, while the sales store also
                // includes the machine number.
                string strPath = Application.StartupPath + "\\jxfpnew\\" + strTax  + ".dat";

                if (!SqliteJx.Open(strTax,strPath))
                {
                   return false;
                }
                
                string strSql = "select FPZL,FPDM,FPHM,KPRQ,JE,SE,XFMC,GFSH,XFSH,SSYF,FPZT,RZRQ  from JXFP where FSBZ=0 ";
                DataTable dt = SqliteJx.ExecuteDataTable(strSql);

                if (dt.Rows.Count == 0)
                {
                    return false;
                }

                int ncount = 0;
                string strVersion = strFpcjVersion;
                //先组织自定义头
                string strXml = "<?xml version=\"1.0\" encoding=\"utf-8\" ?><Fpxx>";
                string strT = "<Version>" + strVersion + "</Version><Qysh>" + strTax + "</Qysh><Type>2</Type> ";
                strXml = strXml + strT;
                string strTail = "</Fpxx>";
                string strJxfp = "";
                foreach (DataRow dr in dt.Rows)
                {
                    // Same batching as the sales builders: the first batch holds 101 rows and
                    // later full batches hold 102. The version switches to "v1.0" after the first
                    // flush.
                    if (ncount++ > 100)
                    {
                        item.strXmlData = strXml + strJxfp + strTail;
                        item.strTax = strTax;
                        item.strMachine = strMachine;
                        listJxXmlData.Add(item);
                        item.strXmlData = "";
                        ncount = 0;
                        strVersion = "v1.0";
                        //清空
                        strXml = "<?xml version=\"1.0\" encoding=\"utf-8\" ?><Fpxx>";
                        strT = "<Version>" + strVersion + "</Version><Qysh>" + strTax + "</Qysh><Type>2</Type> ";
                        strXml = strXml + strT;
                        strTail = "</Fpxx>";
                        strJxfp = "";

                    }
                    item.lstFphm.Add(dr["FPHM"].ToString());
                    //拼接数据
                    //拼出发票头
                    strJxfp += "<Fp type=\"li\">";
                    strJxfp = strJxfp + "<Fpzl>" + dr["FPZL"].ToString() + "</Fpzl>";
                    // Kpjh carries the caller's machine number instead of a column value.
                    strJxfp = strJxfp + "<Kpjh>" + strMachine + "</Kpjh>";
                    strJxfp = strJxfp + "<Fpdm>" + dr["FPDM"].ToString() + "</Fpdm>";
                    strJxfp = strJxfp + "<Fphm>" + dr["FPHM"].ToString() + "</Fphm>";
                    strJxfp = strJxfp + "<Xfmc>" + dr["XFMC"].ToString() + "</Xfmc>";
                    strJxfp = strJxfp + "<Xfsh>" + dr["XFSH"].ToString() + "</Xfsh>";
                    strJxfp = strJxfp + "<Kpje>" + dr["JE"].ToString() + "</Kpje>";
                    strJxfp = strJxfp + "<Kpse>" + dr["SE"].ToString() + "</Kpse>";

                    // Only a literal " 00:00:00" time part is removed; a date with any other time
                    // keeps it.
                    strJxfp = strJxfp + "<Kprq>" + dr["KPRQ"].ToString().Replace(" 00:00:00", "") + "</Kprq>";
                    // The column is looked up as Fpzt. DataRow lookup by name falls back to a
                    // case-insensitive match, so it finds the FPZT column that was selected.
                    strJxfp = strJxfp + "<Fpzt>" + dr["Fpzt"].ToString() + "</Fpzt>";

                    // Gfsh and Gfmc come from the arguments; UpJxfp passes an empty name.
                    strJxfp = strJxfp + "<Gfsh>" + strTax + "</Gfsh>";
                    strJxfp = strJxfp + "<Gfmc>" + strName + "</Gfmc>";
                    strJxfp += "</Fp>";
                }

                strXml = strXml + strJxfp + strTail;
                item.strXmlData = strXml;
                listJxXmlData.Add(item);
                return true;
            }
            catch (Exception ex)
            {
                LogLib.log.WriteLog("1", "内容", "", "从数据库获取进项发票失败 ：" + ex.Message);
                return false;
               
            }

        }

        // 上传进项数据
        public static void UpJxfp()
        {
            // Works in two stages. First it sends the unsent purchase rows from the local store.
            // Then, only if a tax device is present and the tax.ini error flag is 0, it pulls
            // purchase invoices through InInvoice.upLoadToServerJX, drops numbers already
            // recorded, uploads each remaining batch and writes it back with status 1 or 0. After
            // a write-back succeeds, the CCDK, CXDT and CXRQ keys of tax.ini are set according to
            // blContinue and blMx. Exceptions are logged and end the run.
            try
            {
                List<REGINFO> lstTax = new List<REGINFO>();

                GetNewTaxFromReg(ref lstTax);
               // Type 1 prepares the purchase store for the registry entry. The tax number used
               // afterwards comes from checkDisk, which reads the device first and the registry
               // second.
               CreateLocalDB(lstTax,1);

               // 金税盘是否插入                           
                String strTax = "";
                String strMachine = "";
                // The result of checkDisk is ignored. strTax can end up as "-----" when neither
                // source yields a tax number, and that value is then used for the store path and
                // the ini section below.
                checkDisk(ref strTax, ref strMachine);

                string strMaxBbh = "3700";
                string strDate = "2019-01-01";
                // The last stored purchase date from InInvoice.GetLastDateJxfp replaces the fixed
                // default before upLoadToServerJX receives it.
                strDate = InInvoice.GetLastDateJxfp(strTax);

                String strName = "";
                List<JXINVOICE2> lstXmlDataJXNew = new List<JXINVOICE2>();
                // strName is still empty here, so Gfmc is sent empty. The return value is ignored;
                // an empty list simply sends nothing.
                BASEINFO.getJxfp(strTax, strMachine, strName, ref lstXmlDataJXNew);               

                //推送进项数据
                foreach (JXINVOICE2 jx in lstXmlDataJXNew)
                {
                    string url = BASEINFO.strFpcjHttp;
                    string strData = jx.strXmlData;
                    // Purchase payloads pass through gb2312_utf8 before encryption; sales payloads
                    // do not.
                    strData = gb2312_utf8(strData);
                    strData = Security.DESEncrypt.Instance.EncryptString(strData);
                    strData = HttpUtility.UrlEncode(strData);
                    strData = "data=" + strData;
                    string strResult = "0";
                    // Here the reply is searched without the GB2312 round trip that the sales
                    // replies get. Only accepted batches are written back, with status 1.
                    if (CHttp.httpPostTeltavia(url, strData, ref strResult) && strResult.IndexOf("\"result\":\"1\"") >= 0)
                    {
                        InInvoice.WriteBackJxfp(jx.lstFphm, strTax, 1);
                    }
                }

                // The device check comes after the first stage, so locally stored rows are still
                // sent when no device is present.
                if (!detectDisk()) return;

                List<List<JXINVOICE>> lstArray = new List<List<JXINVOICE>>();
                string startupPath = Application.StartupPath;
                string iniFile = startupPath + "\\RESOURCE\\ini\\tax.ini";
                StringBuilder KeyValue = new StringBuilder(1024);
                StringBuilder KeyValue2 = new StringBuilder(1024);
                //读取设置
                GetPrivateProfileString(strTax.ToString(), "PW1", "0", KeyValue, 100,
                    iniFile);
                GetPrivateProfileString(strTax.ToString(), "ERROR", "", KeyValue2, 100,
                    iniFile);

                // As in UpXxfp, a missing ERROR key counts as an error; here the method returns
                // without logging.
                if (KeyValue2.ToString() != "0")
                {
                    return;
                }

                bool blMx = false;
                bool blContinue = false;
                // strMaxBbh and strDate are passed on as they are. upLoadToServerJX fills lstArray
                // with batches of invoices and sets blMx and blContinue, which later decide which
                // tax.ini keys are written.
                InInvoice.upLoadToServerJX(KeyValue.ToString(), strMaxBbh, strDate, ref lstArray, ref blMx, ref blContinue);


                Dictionary<string, string> dicResult = new Dictionary<string, string>();
                //获取数据版本号,增量采集用
                string strVersion = strFpcjVersion;
                // Each list in lstArray becomes its own Type 2 document, and this stage keeps
                // strFpcjVersion for every batch.
                foreach (List<JXINVOICE> lst in lstArray)
                {
                    string strXml = "<?xml version=\"1.0\" encoding=\"utf-8\" ?><Fpxx>";

                    string strT = "<Version>" + strVersion + "</Version><Qysh>" + strTax + "</Qysh><Type>2</Type> ";
                    strXml = strXml + strT;
                    string strTail = "</Fpxx>";
                    string strJxfp = "";
                    bool bSuccess = false;
                    dicResult.Clear();
                    // The set of already recorded invoice numbers is reloaded for every batch, so
                    // numbers written back by an earlier batch in this run are filtered out of
                    // later ones.
                    InInvoice.queryJxfpResult(strTax, ref dicResult);
                    int nCount = 0;
                    nCount = (int)lst.Count - 1;
                    // The list is walked from the end, so RemoveAt never shifts entries that have
                    // not been visited yet. As a result the Fp elements appear in reverse list
                    // order. For example, invoices A, B and C with B already recorded give XML for
                    // C then A, and lst becomes A, C.
                    for (; nCount >= 0; nCount--)
                    {
                        if (!dicResult.ContainsKey(lst[nCount].strFphm))
                        {
                            bSuccess = true;
                            strJxfp += "<Fp type=\"li\">";
                            strJxfp = strJxfp + "<Fpzl>" + lst[nCount].strFplx + "</Fpzl>";
                            strJxfp = strJxfp + "<Kpjh>" + strMachine + "</Kpjh>";
                            strJxfp = strJxfp + "<Fpdm>" + lst[nCount].strFpdm + "</Fpdm>";
                            strJxfp = strJxfp + "<Fphm>" + lst[nCount].strFphm + "</Fphm>";
                            strJxfp = strJxfp + "<Xfmc>" + lst[nCount].strXfmc + "</Xfmc>";
                            strJxfp = strJxfp + "<Xfsh>" + lst[nCount].strXfsh + "</Xfsh>";
                            strJxfp = strJxfp + "<Kpje>" + lst[nCount].strJe + "</Kpje>";
                            strJxfp = strJxfp + "<Kpse>" + lst[nCount].strSe + "</Kpse>";

                            strJxfp = strJxfp + "<Kprq>" + lst[nCount].strKprq + "</Kprq>";
                            strJxfp = strJxfp + "<Fpzt>" + lst[nCount].strFpzt + "</Fpzt>";

                            strJxfp = strJxfp + "<Gfsh>" + strTax + "</Gfsh>";
                            strJxfp = strJxfp + "<Gfmc>" + strName + "</Gfmc>";
                            strJxfp += "</Fp>";
                        }
                        else
                        {
                            lst.RemoveAt(nCount);
                        }
                    }


                    // strJxfp now holds the whole document, wrapped in the header and tail.
                    strJxfp = strXml + strJxfp + strTail;

                    //发送
                    if (bSuccess)
                    {

                        string url = BASEINFO.strFpcjHttp;
                        // bSuccess is true only when at least one invoice was new. A batch made
                        // entirely of recorded numbers is neither posted nor written back, and its
                        // ini keys are not touched.
                        strJxfp = gb2312_utf8(strJxfp);
                        strJxfp = Security.DESEncrypt.Instance.EncryptString(strJxfp);
                        strJxfp = HttpUtility.UrlEncode(strJxfp);
                        string strData = "data=" + strJxfp;
                        string strResult = "0";

                        if (CHttp.httpPostTeltavia(url, strData, ref strResult))
                        {
                            if (strResult.IndexOf("\"result\":\"1\"") >= 0)
                            {

                                // An accepted batch writes back the remaining invoices, with
                                // duplicates already removed, with status 1.
                                if (InInvoice.WriteBackJxfp(lst, strTax, 1))
                                {
                                    // After a successful write-back, blContinue sets CCDK, CXDT
                                    // and today's date as CXRQ in yyyyMMdd form. Otherwise blMx
                                    // sets only CXDT and CXRQ. With neither flag set, tax.ini is
                                    // not changed.
                                    if (blContinue)
                                    {
                                        WritePrivateProfileString(strTax.ToString(), "CCDK", "1", iniFile);
                                        WritePrivateProfileString(strTax.ToString(), "CXDT", "1", iniFile);
                                        WritePrivateProfileString(strTax.ToString(), "CXRQ", DateTime.Now.ToString("yyyyMMdd"), iniFile);
                                    }
                                    else
                                        if (blMx)
                                        {
                                            WritePrivateProfileString(strTax.ToString(), "CXDT", "1", iniFile);
                                            WritePrivateProfileString(strTax.ToString(), "CXRQ", DateTime.Now.ToString("yyyyMMdd"), iniFile);

                                        }
                                }
                            }
                            else
                            {
                                // A rejected reply writes back status 0 and makes the same ini
                                // updates, so the keys are set whether or not the server accepted
                                // the batch.
                                if (InInvoice.WriteBackJxfp(lst, strTax, 0))
                                {
                                    if (blContinue)
                                    {
                                        WritePrivateProfileString(strTax.ToString(), "CCDK", "1", iniFile);
                                        WritePrivateProfileString(strTax.ToString(), "CXDT", "1", iniFile);
                                        WritePrivateProfileString(strTax.ToString(), "CXRQ", DateTime.Now.ToString("yyyyMMdd"), iniFile);
                                    }
                                    else
                                        if (blMx)
                                        {
                                            WritePrivateProfileString(strTax.ToString(), "CXDT", "1", iniFile);
                                            WritePrivateProfileString(strTax.ToString(), "CXRQ", DateTime.Now.ToString("yyyyMMdd"), iniFile);

                                        }
                                }
                            }
                        }
                        else
                        {
                            // A failed post also writes back status 0, with the same ini updates
                            // as the other two outcomes.
                            if (InInvoice.WriteBackJxfp(lst, strTax, 0))
                            {
                                if (blContinue)
                                {
                                    WritePrivateProfileString(strTax.ToString(), "CCDK", "1", iniFile);
                                    WritePrivateProfileString(strTax.ToString(), "CXDT", "1", iniFile);
                                    WritePrivateProfileString(strTax.ToString(), "CXRQ", DateTime.Now.ToString("yyyyMMdd"), iniFile);
                                }
                                else
                                    if (blMx)
                                    {
                                        WritePrivateProfileString(strTax.ToString(), "CXDT", "1", iniFile);
                                        WritePrivateProfileString(strTax.ToString(), "CXRQ", DateTime.Now.ToString("yyyyMMdd"), iniFile);

                                    }
                            }
                        }
                    }
                }

            }
            catch (Exception ex)
            {
                LogLib.log.WriteLog("1", "内容", "", "上传进项发票失败 ：" + ex.Message);
                return;
            }


        }

        // 上传纳税人
        public static void UpNsr()
        {
            // Needs a tax device. It prepares the nsrnew store, logs in through NSRJBXX.loginGssb
            // with the PW1 value, then posts up to six payloads: the jbxx, cwfzr, zsxm, wzxx, lrb
            // and zcfzb data, each in its own request. Each post ends in an NSRJBXX write-back
            // whose status argument is 1 only when the reply contains "result":"1". A failed
            // login, or a tax.ini error flag other than 0, stops the method before any upload.
            try
            {
                // The device check comes first, so without a device nothing is prepared or
                // uploaded.
                if (!detectDisk()) return;
                List<REGINFO> lstTax = new List<REGINFO>();
                GetNewTaxFromReg(ref lstTax);
                // Type 3 prepares the nsrnew store for the registry entry, while the tax number
                // used below comes from checkDisk.
                CreateLocalDB(lstTax,3);
           
                string strTax =  "";
                string strMachine = "";
                string startupPath, iniFile;
                checkDisk(ref strTax, ref strMachine);
                startupPath = Application.StartupPath;
                iniFile = startupPath + "\\RESOURCE\\ini\\tax.ini";
                StringBuilder KeyValue = new StringBuilder(1024);
                StringBuilder KeyValue2 = new StringBuilder(1024);
                StringBuilder KeyValue_1 = new StringBuilder(1024);
                StringBuilder KeyValue_2 = new StringBuilder(1024);
                //读取设置
                GetPrivateProfileString(strTax.ToString(), "PW1", "0", KeyValue, 100,
                    iniFile);
                GetPrivateProfileString(strTax.ToString(), "ERROR", "", KeyValue2, 100,
                    iniFile);
                // SQRQ and SQZT are read with a limit of 20 characters.
                GetPrivateProfileString(strTax.ToString(), "SQRQ", "", KeyValue_1, 20,
                    iniFile);
                GetPrivateProfileString(strTax.ToString(), "SQZT", "0", KeyValue_2, 20,
                    iniFile);
                // The SQRQ value is stored in NSRJBXX.g_strSqrq before the error check, so it is
                // set even when the method returns just after.
                NSRJBXX.g_strSqrq = KeyValue_1.ToString();
                if (KeyValue2.ToString() != "0")
                {
                    return;
                }

                NSRDATA nsr = new NSRDATA();
                LXRDATA lxrCWFZR = new LXRDATA();
                LXRDATA lxrBSY = new LXRDATA();


                LXRDATA lxrZJY = new LXRDATA();


                List<ZSXMDATA> axZsxm = new List<ZSXMDATA>();
                List<WZXXDATA> axWzxx = new List<WZXXDATA>();
                List<LRBDATA> axLrb = new List<LRBDATA>();
                List<ZCFZBDATA> axZcfzb = new List<ZCFZBDATA>();
                string strWebDatajbxx = "";
                string strWebDatazsxm = "";
                string strWebDatacwfzr = "";
                string strWebDatawzxx = "";
                string strWebDatalrb = "";
                string strWebDatazcfzb = "";
                // The tax office code is refreshed into NSRJBXX.g_strSwjgdm before the login that
                // follows.
                NSRJBXX.getSwjgdm(ref NSRJBXX.g_strSwjgdm);
                // loginGssb fills the jbxx, cwfzr, zsxm and wzxx payload strings and the zsxm and
                // wzxx lists. When it returns false, nothing is uploaded.
                if (!NSRJBXX.loginGssb(KeyValue.ToString(), strTax, ref strWebDatajbxx, ref strWebDatacwfzr, ref strWebDatazsxm, ref strWebDatawzxx, ref axZsxm, ref axWzxx))
                {
                    LogLib.log.WriteLog("1", "内容", "", "登录电子税务局失败");
                    return;
                }
                // The profit and balance sheet payloads are fetched separately. If either call
                // leaves its string empty, the matching upload below is skipped.
                NSRJBXX.getLrb(strTax, ref strWebDatalrb, ref axLrb);
                NSRJBXX.getZcfzb(strTax, ref strWebDatazcfzb, ref axZcfzb);

                //上传纳税人信息
                strWebDatajbxx = DESEncrypt.Instance.EncryptString(strWebDatajbxx);
                // Only the jbxx and cwfzr payloads are posted unconditionally; the other four are
                // posted only when they have content.
                strWebDatajbxx = HttpUtility.UrlEncode(strWebDatajbxx);

                //数据上传服务器...

                string url = BASEINFO.strFpcjHttp;
                string strData = "data=" + strWebDatajbxx;
                string strResult = "0";
                // Every post here follows the same pattern. Status 1 is written only when the
                // reply, after the GB2312 round trip, contains "result":"1"; a rejected reply and
                // a failed post both give status 0.
                if (CHttp.httpPostTeltavia(url, strData, ref strResult))
                {
                    strResult = utf8_gb2312(strResult);
                    if (strResult.IndexOf("\"result\":\"1\"") >= 0)
                    {

                        // Kind 1 in WriteBackNsr marks the jbxx payload.
                        NSRJBXX.WriteBackNsr(strWebDatajbxx, strTax, 1, 1);
                    }
                    else
                    {
                        NSRJBXX.WriteBackNsr(strWebDatajbxx, strTax, 1, 0);
                    }


                }
                else
                {
                    NSRJBXX.WriteBackNsr(strWebDatajbxx, strTax, 1, 0);
                }

                // Kind 2 in WriteBackNsr marks the cwfzr payload.
                strWebDatacwfzr = DESEncrypt.Instance.EncryptString(strWebDatacwfzr);
                strWebDatacwfzr = HttpUtility.UrlEncode(strWebDatacwfzr);
                //数据上传服务器...
                strData = "data=" + strWebDatacwfzr;
                strResult = "0";
                if (CHttp.httpPostTeltavia(url, strData, ref strResult))
                {
                    strResult = utf8_gb2312(strResult);
                    if (strResult.IndexOf("\"result\":\"1\"") >= 0)
                    {

                        NSRJBXX.WriteBackNsr(strData, strTax, 2, 1);
                    }
                    else
                    {
                        NSRJBXX.WriteBackNsr(strData, strTax, 2, 0);
                    }

                }
                else
                {
                    NSRJBXX.WriteBackNsr(strData, strTax, 2, 0);
                }

                // Enumerable.Count over a string counts its characters, so this is a non-empty
                // test. The zsxm results are written back for each list item through
                // WriteBackZsxm.
                if (Enumerable.Count<char>(strWebDatazsxm) != 0)
                {
                    strWebDatazsxm = DESEncrypt.Instance.EncryptString(strWebDatazsxm);
                    strWebDatazsxm = HttpUtility.UrlEncode(strWebDatazsxm);
                    //数据上传服务器...
                    strData = "data=" + strWebDatazsxm;
                    strResult = "0";
                    if (CHttp.httpPostTeltavia(url, strData, ref strResult))
                    {
                        strResult = utf8_gb2312(strResult);
                        if (strResult.IndexOf("\"result\":\"1\"") >= 0)
                        {

                            NSRJBXX.WriteBackZsxm(axZsxm, strTax, 1);
                        }
                        else
                        {
                            NSRJBXX.WriteBackZsxm(axZsxm, strTax, 0);
                        }

                    }
                    else
                    {
                        NSRJBXX.WriteBackZsxm(axZsxm, strTax, 0);
                    }
                }

                // The wzxx payload is tested on the list count rather than on the string, and its
                // write-back goes through WriteBackWzxx.
                if (Enumerable.Count<WZXXDATA>(axWzxx) != 0)
                {
                    strWebDatawzxx = DESEncrypt.Instance.EncryptString(strWebDatawzxx);
                    strWebDatawzxx = HttpUtility.UrlEncode(strWebDatawzxx);
                    //数据上传服务器...
                    strData = "data=" + strWebDatawzxx;
                    strResult = "0";
                    if (CHttp.httpPostTeltavia(url, strData, ref strResult))
                    {
                        strResult = utf8_gb2312(strResult);
                        if (strResult.IndexOf("\"result\":\"1\"") >= 0)
                        {

                            NSRJBXX.WriteBackWzxx(axWzxx, strTax, 1);
                        }
                        else
                        {
                            NSRJBXX.WriteBackWzxx(axWzxx, strTax, 0);
                        }

                    }
                    else
                    {
                        NSRJBXX.WriteBackWzxx(axWzxx, strTax, 0);
                    }
                }

                //上传利润数据
                LogLib.log.WriteLog("1", "日志内容", "", "利润 ：" + strWebDatalrb);
                // Kind 3 marks the lrb payload; the plain text is logged before it is encrypted.
                if (Enumerable.Count<char>(strWebDatalrb) != 0)
                {
                    strWebDatalrb = DESEncrypt.Instance.EncryptString(strWebDatalrb);
                    strWebDatalrb = HttpUtility.UrlEncode(strWebDatalrb);

                    //数据上传服务器...
                    strData = "data=" + strWebDatalrb;
                    strResult = "0";
                    if (CHttp.httpPostTeltavia(url, strData, ref strResult))
                    {
                        strResult = utf8_gb2312(strResult);
                        if (strResult.IndexOf("\"result\":\"1\"") >= 0)
                        {

                            NSRJBXX.WriteBackNsr(strWebDatalrb, strTax, 3, 1);
                        }
                        else
                        {
                            NSRJBXX.WriteBackNsr(strWebDatalrb, strTax, 3, 0);
                        }

                    }
                    else
                    {
                        NSRJBXX.WriteBackNsr(strWebDatalrb, strTax, 3, 0);
                    }
                }

                //上传资产数据
                LogLib.log.WriteLog("1", "日志内容", "", "资产负债 ：" + strWebDatazcfzb);
                // Kind 4 marks the zcfzb payload; like the lrb payload, it is logged in plain text
                // first.
                if (Enumerable.Count<char>(strWebDatazcfzb) != 0)
                {
                    strWebDatazcfzb = DESEncrypt.Instance.EncryptString(strWebDatazcfzb);
                    strWebDatazcfzb = HttpUtility.UrlEncode(strWebDatazcfzb);

                    //数据上传服务器...
                    strData = "data=" + strWebDatazcfzb;
                    strResult = "0";
                    if (CHttp.httpPostTeltavia(url, strData, ref strResult))
                    {
                        strResult = utf8_gb2312(strResult);
                        if (strResult.IndexOf("\"result\":\"1\"") >= 0)
                        {

                            NSRJBXX.WriteBackNsr(strWebDatazcfzb, strTax, 4, 1);
                        }
                        else
                        {
                            NSRJBXX.WriteBackNsr(strWebDatazcfzb, strTax, 4, 0);
                        }

                    }
                    else
                    {
                        NSRJBXX.WriteBackNsr(strWebDatazcfzb, strTax, 4, 0);
                    }
                }
           }
           catch (Exception ex)
            {
                LogLib.log.WriteLog("1", "内容", "", "上传纳税人失败 ：" + ex.Message);
                return;
            }
        }

        /// <summary>
        /// Encodes code in the named encoding and returns Base64, so "abc" in utf-8 gives "YWJj".
        /// GetBytes sits outside the try, so an unknown encoding name throws to the caller; the
        /// catch only covers ToBase64String, where it returns the input unchanged.
        /// </summary>
        public static string EncodeBase64(string code_type, string code)
        {
            string encode = "";
            byte[] bytes = Encoding.GetEncoding(code_type).GetBytes(code);
            try
            {
                encode = Convert.ToBase64String(bytes);
            }
            catch
            {
                encode = code;
            }
            return encode;
        }

        /// <summary>
        /// Reverse of EncodeBase64. Convert.FromBase64String runs before the try, so invalid Base64
        /// throws FormatException to the caller. Only a failure in GetEncoding or GetString falls
        /// back to returning the input.
        /// </summary>
        public static string DecodeBase64(string code_type, string code)
        {
            string decode = "";
            byte[] bytes = Convert.FromBase64String(code);
            try
            {
                decode = Encoding.GetEncoding(code_type).GetString(bytes);
            }
            catch
            {
                decode = code;
            }
            return decode;
        }

        /// <summary>
        /// Same conversion as utf8_gb2312: characters GB2312 cannot hold are lost, and the rest
        /// come back unchanged.
        /// </summary>
        public static string ChangeLan(string text)
        {
            byte[] temp = Encoding.GetEncoding("UTF-8").GetBytes(text);
            temp = Encoding.Convert(Encoding.GetEncoding("UTF-8"), Encoding.GetEncoding("GB2312"), temp);
            return Encoding.GetEncoding("GB2312").GetString(temp);
        }
        /// <summary>
        /// Same conversion as gb2312_utf8. CreateLocalDB applies it to its insert statements, where
        /// ASCII SQL text passes through as it is.
        /// </summary>
        public static string LanChange(string str)
        {
            //声明字符集   
            System.Text.Encoding utf8, gb2312;
            //gb2312   
            gb2312 = System.Text.Encoding.GetEncoding("gb2312");
            //utf8   
            utf8 = System.Text.Encoding.GetEncoding("utf-8");
            byte[] gb;
            gb = gb2312.GetBytes(str);
            gb = System.Text.Encoding.Convert(gb2312, utf8, gb);
            //返回转换后的字符   
            return utf8.GetString(gb);
        }

        /// <summary>
        /// For every registry entry, upserts the user row in the setting.dll database. If the
        /// per-tax store does not exist yet, it runs a hidden batch file, moves the app.dll that
        /// the batch file leaves into place, and sets that file's password from the tax number.
        /// nType selects the store: 1 for purchase (jxfpnew, TABLE_JXFPYH), 2 for sales (xxfpnew,
        /// TABLE_YH, keyed also by machine) and 3 for taxpayer data (nsrnew, TABLE_NSR). Any other
        /// value only opens the settings database. It returns true whenever it returns, and
        /// exceptions from the database, the process or the move reach the caller.
        /// </summary>
        public static bool CreateLocalDB(List<REGINFO> lstTax,int nType)
        {
            string strPath = "";

            foreach (REGINFO tax in lstTax)
            {

                // The settings database is opened again for every entry.
                string strPathSetting = System.Windows.Forms.Application.StartupPath + "\\setting.dll";

                if (nType == 1)
                {
                    strPath = System.Windows.Forms.Application.StartupPath + "\\jxfpnew";
                }
                else if (nType == 2)
                {
                    strPath = System.Windows.Forms.Application.StartupPath + "\\xxfpnew";
                }

                else if (nType == 3)
                {
                    strPath = System.Windows.Forms.Application.StartupPath + "\\nsrnew";
                }
               
              SqliteSet.Open(strPathSetting);
              string strSql = "";
                if (nType == 1)
                {
                    //判断是否存在，存在则更新，否则增加
                     strSql = "select YHSH from TABLE_JXFPYH where YHSH='" + SqlText(tax.strCode) + "' " ;
                
                     // The upsert works by lookup. An existing TABLE_JXFPYH row gets its SQRQ
                     // refreshed from strSqjzrq; otherwise a row is inserted, and only the insert
                     // passes through LanChange.
                     DataTable dtTax = SqliteSet.ExecuteDataTable(strSql);
                    if (dtTax.Rows.Count > 0)
                    {
                        strSql = "update TABLE_JXFPYH set SQRQ='" + SqlText(tax.strSqjzrq) + "' where YHSH='" + SqlText(tax.strCode) + "' ";
                        SqliteSet.ExecuteNonQuery(strSql);
                    }
                    else
                    {
                        strSql = "insert into TABLE_JXFPYH(YHSH,SQRQ) VALUES('" +
                            SqlText(tax.strCode) + "','" + SqlText(tax.strSqjzrq) + "');";
                        strSql = LanChange(strSql);
                        SqliteSet.ExecuteNonQuery(strSql);
                    }
                    // The full path is rebuilt from the folder on each iteration, because the
                    // branch at the top reassigned strPath. For example, tax "123" gives
                    // jxfpnew\123.dat.
                    strPath = strPath + "\\" + tax.strCode + ".dat";
                    if (!File.Exists(strPath))
                    {
                        System.Diagnostics.ProcessStartInfo pInfo = new System.Diagnostics.ProcessStartInfo();
                        pInfo.FileName = System.Windows.Forms.Application.StartupPath + "\\databasejx.bat";
                        pInfo.WindowStyle = System.Diagnostics.ProcessWindowStyle.Hidden;
                        // WaitForExit makes sure the batch file has produced app.dll before the
                        // move. When several entries need new stores, each one goes through the
                        // same app.dll name in turn.
                        System.Diagnostics.Process.Start(pInfo).WaitForExit();
                        System.IO.Directory.Move(System.Windows.Forms.Application.StartupPath + "\\app.dll", strPath);
                        // SetPassword receives the tax number, the same value that the SqliteXx
                        // and SqliteJx opens pass with this path.
                        SqliteSet.SetPassword(tax.strCode,strPath);
                    }
                }

                else if (nType == 2)
                {
                    //判断是否存在，存在则更新，否则增加
                    strSql = "select YHSH,KPJH from TABLE_YH where YHSH='" + SqlText(tax.strCode) + "' and KPJH=" + tax.strMachine;
                    // The sales user row is matched on both tax number and machine number, so one
                    // tax number can hold a row for each machine.
                    DataTable dtTax = SqliteSet.ExecuteDataTable(strSql);
                    if (dtTax.Rows.Count > 0)
                    {
                        strSql = "update TABLE_YH set SQRQ='" + SqlText(tax.strSqjzrq) + "' where YHSH='" + SqlText(tax.strCode) + "' and KPJH=" + tax.strMachine;
                        SqliteSet.ExecuteNonQuery(strSql);
                    }
                    else
                    {
                        //插入
                        strSql = "insert into TABLE_YH(YHSH,KPJH,SQRQ) VALUES('" +
                            SqlText(tax.strCode) + "', '" + SqlText(tax.strMachine) + "', '" + SqlText(tax.strSqjzrq) + "');";
                        strSql = LanChange(strSql);
                        SqliteSet.ExecuteNonQuery(strSql);
                    }

                    // Sales stores are named by the tax number and machine number joined together.
                    // For example, tax "123" and machine "0" give xxfpnew\1230.dat, the same path
                    // that getXxfp and the collectors build.
                    strPath = strPath + "\\" + tax.strCode +tax.strMachine+ ".dat";
                    if (!File.Exists(strPath))
                    {
                        System.Diagnostics.ProcessStartInfo pInfo = new System.Diagnostics.ProcessStartInfo();
                        pInfo.FileName = System.Windows.Forms.Application.StartupPath + "\\database.bat";
                        pInfo.WindowStyle = System.Diagnostics.ProcessWindowStyle.Hidden;
                        System.Diagnostics.Process.Start(pInfo).WaitForExit();
                        System.IO.Directory.Move(System.Windows.Forms.Application.StartupPath + "\\app.dll", strPath);
                        SqliteSet.SetPassword(tax.strCode, strPath);
                    }
                }

                else if (nType == 3)
                {
                    //判断是否存在，存在则更新，否则增加
                    strSql = "select YHSH from TABLE_NSR where YHSH='" + SqlText(tax.strCode) + "' ";
                    DataTable dtTax = SqliteSet.ExecuteDataTable(strSql);
                    if (dtTax.Rows.Count > 0)
                    {
                        strSql = "update TABLE_NSR set SQRQ='" + SqlText(tax.strSqjzrq) + "' where YHSH='" + SqlText(tax.strCode) + "' ";
                        SqliteSet.ExecuteNonQuery(strSql);
                    }
                    else
                    {
                        //插入
                        strSql = "insert into TABLE_NSR(YHSH,SQRQ) VALUES('" +
                            SqlText(tax.strCode) + "',  '" + SqlText(tax.strSqjzrq) + "');";
                        strSql = LanChange(strSql);
                        SqliteSet.ExecuteNonQuery(strSql);
                    }

                    strPath = strPath + "\\" + tax.strCode +  ".dat";
                    if (!File.Exists(strPath))
                    {
                        System.Diagnostics.ProcessStartInfo pInfo = new System.Diagnostics.ProcessStartInfo();
                        pInfo.FileName = System.Windows.Forms.Application.StartupPath + "\\databasensr.bat";
                        pInfo.WindowStyle = System.Diagnostics.ProcessWindowStyle.Hidden;
                        System.Diagnostics.Process.Start(pInfo).WaitForExit();
                        System.IO.Directory.Move(System.Windows.Forms.Application.StartupPath + "\\app.dll", strPath);
                        SqliteSet.SetPassword(tax.strCode, strPath);
                    }
                }

               

               
            }
            return true;
        }

        /// <summary>
        /// 查询授权信息
        /// </summary>
        /// <param name="strTax">税号</param>
        /// <returns>返回成功失败</returns>
        public static bool getSqm(string strTax, ref string strYhm, ref string strSqm, ref string strZcm, ref string strType, ref string strToken)
        {
            // Posts {"qysh": tax, "type": "1"} as JSON, encrypted and encoded like the uploads,
            // and parses the reply as JSON. Success requires code "000"; the user name, sqm, zcm,
            // type and token are then copied out of data. Any failure returns false, and the out
            // values copied before the failing field keep their new values.
            try
            {
                //域名地址
                string url = @"http://render.example:6086/YdWxFw/qqsj/querySqm.action";

                string strDataCmd = "";
                strDataCmd = "{\"qysh\":\"" + strTax + "\",\"type\":\"1\"}";
                strDataCmd = DESEncrypt.Instance.EncryptString(strDataCmd);
                strDataCmd = HttpUtility.UrlEncode(strDataCmd);
                strDataCmd = "data=" + strDataCmd;

                string strResult = "";
                // The post's own return value is not checked. An empty reply makes
                // DeserializeObject return null, the index below then throws, and the catch turns
                // that into false.
                CHttp.httpPostTeltavia(url, strDataCmd, ref strResult);

                JObject jo = (JObject)JsonConvert.DeserializeObject(strResult);
                string strCode = jo["code"].ToString();
                // Any code other than "000" returns false before any out value is touched.
                if (strCode != "000")
                {
                    return false;
                }

                strYhm = jo["data"]["yhm"].ToString();
                strSqm = jo["data"]["sqm"].ToString();
                strZcm = jo["data"]["zcm"].ToString();
                strType = jo["data"]["type"].ToString();
                strToken = jo["data"]["token"].ToString();
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// 判断是否使用了新版盘控软件
        /// </summary>
        /// <param name="strTax">纳税人识别号</param>
        /// <param name="strMachine"></param>
        /// <returns></returns>
        public static bool isNewKpSoft(string strTax, string strMachine)
        {
            // Returns true only when two things hold: the taxpayer folder has Bin\skfpdb.db, and
            // the registry subkey whose code and machine match reports a Version that sorts at or
            // after V2.3.10.191226. Any exception means false.
            try
            {
                string strPath = "";
                if (!getKpPath(strTax, strMachine, ref strPath))
                {
                    return false;
                }

                strPath += "\\Bin\\skfpdb.db";
                if (!File.Exists(strPath))
                {
                    return false;
                }

                string strVersion = "";
                string strKey = @"SOFTWARE\Microsoft\Windows\CurrentVersion\App Paths\fwkp.exe";
                RegistryKey registryRoot = Registry.LocalMachine;

                // The key is opened with write access, so an account without write rights gets an
                // exception here, which the catch turns into false.
                using (RegistryKey myKey = registryRoot.OpenSubKey(strKey, true))
                {
                    if (myKey != null)
                    {
                        foreach (string keyName in myKey.GetSubKeyNames())
                        {
                            RegistryKey subKey = myKey.OpenSubKey(keyName);
                            if (subKey != null)
                            {
                                // A subkey without code, machine or Version makes GetValue return
                                // null and ToString throw, which ends the method with false. A
                                // non-matching subkey clears strVersion, so only a match ends the
                                // loop with a version set.
                                if (subKey.GetValue("code").ToString() == strTax
                                    && subKey.GetValue("machine").ToString() == strMachine)
                                {
                                    strVersion = subKey.GetValue("Version").ToString();
                                    break;
                                }
                                else
                                {
                                    strVersion = "";
                                }
                            }
                        }
                    }

                }

                if (strVersion.CompareTo("V2.3.10.191226") >= 0)
                {
                    return true;
                }

                return false;
            }
            catch
            {
                return false;

            }

        }
        /// <summary>
        /// 读取注册表税号
        /// </summary>
        /// <returns></returns>
        public static void GetNewTaxFromReg(ref List<REGINFO> lstTax)
        {
            // Reads the invoicing software entry under the fwkp.exe App Paths key into one REGINFO
            // and appends it. If the key is absent, nothing is added. If any of the seven values
            // read is missing, the exception is swallowed before the add and lstTax is left
            // unchanged.
            try
            {
                string strKey = @"SOFTWARE\Microsoft\Windows\CurrentVersion\App Paths\fwkp.exe";
                RegistryKey registryRoot = Registry.LocalMachine;

                using (RegistryKey myKey = registryRoot.OpenSubKey(strKey, true))
                {
                    if (myKey != null)
                    {
                        REGINFO r = new REGINFO();
                        r.strDefault = myKey.GetValue("").ToString();
                        r.strCode = myKey.GetValue("code").ToString();
                        r.strDataBaseVersion = myKey.GetValue("DataBaseVersion").ToString();
                        r.strMachine = myKey.GetValue("machine").ToString();
                        r.strOrgcode = myKey.GetValue("orgcode").ToString();
                        r.strPath = myKey.GetValue("Path").ToString();
                        r.strVersion = myKey.GetValue("Version").ToString();
                        lstTax.Add(r);                        
                    }
                }              
              
            }
            catch
            {
                
            }

        }
        /// <summary>
        /// 获取税控信息
        /// </summary>
        /// <param name="strTax">税号</param>
        /// <param name="strMachine">机器号</param>
        /// <returns></returns>
        public static bool getTaxReg(ref string strTax, ref string strMachine)
        {
            // Copies code and machine from the same registry key into the refs, and the orgcode
            // value into the static strSwjgdm. It returns false when the key is absent or a value
            // is missing; in that case the refs read before the missing value have already been
            // overwritten.
            try
            {
                bool bReturn = false;

                string strKey = @"SOFTWARE\Microsoft\Windows\CurrentVersion\App Paths\fwkp.exe";
                RegistryKey registryRoot = Registry.LocalMachine;

                using (RegistryKey myKey = registryRoot.OpenSubKey(strKey, true))
                {
                    if (myKey != null)
                    {

                        strTax = myKey.GetValue("code").ToString();
                        strMachine = myKey.GetValue("machine").ToString();
                        strSwjgdm = myKey.GetValue("orgcode").ToString();
                        bReturn = true;
                    }

                }

                return bReturn;
            }
            catch
            {
                return false;
            }
        }
        /// <summary>
        /// 通过底层.dll获取税控信息
        /// </summary>
        /// <param name="strTax">税号</param>
        /// <param name="strMachine">机器号</param>
        /// <returns></returns>
        public static bool getTax2(ref string strTax, ref string strMachine)
        {
            // Reads the tax number, machine number and area code through the native library, each
            // into a StringBuilder limited to 100 characters, and stores the area code in
            // strSwjgdm. It returns false if any of the three is blank after trimming, or if a
            // native call throws, for example when the library cannot be loaded.
            try
            {
                System.Text.StringBuilder szBuffa = new System.Text.StringBuilder(100, 100);
                System.Text.StringBuilder szBuffm = new System.Text.StringBuilder(100, 100);
                System.Text.StringBuilder szBuffb = new System.Text.StringBuilder(100, 100);
                GetRealTaxCode(szBuffa, Application.StartupPath + "\\JSDiskDLL.dll");
                strTax = szBuffa.ToString();
                GetKpNo(szBuffm, Application.StartupPath + "\\JSDiskDLL.dll");
                strMachine = szBuffm.ToString();
                GetAreaCode(szBuffb, Application.StartupPath + "\\JSDiskDLL.dll");
                strSwjgdm = szBuffb.ToString();

                if (strTax.Trim() == ""||strMachine.Trim()==""
                    ||strSwjgdm.Trim()=="")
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
        /// <summary>
        /// 获取税控信息
        /// </summary>
        /// <param name="strTax"></param>
        /// <param name="strName"></param>
        /// <returns></returns>
        public static bool getTax(ref string strTax, ref string strName)
        {
            // Always returns false and leaves both refs untouched, so checkDisk2 always takes its
            // first branch when a device is detected.
            return false;
        }

        /// <summary>
        /// 检测盘是否插入。                
        /// </summary>
        /// <returns>成功或失败。</returns>
        public static bool detectDisk()
        {
            // On 32-bit Windows 7 (OS version 6.1), presence is decided by reading the tax number
            // through GetRealTaxCode and requiring at least 5 characters. Every other system,
            // including 64-bit Windows 7, calls detectDevice with type 3. Any exception, such as a
            // native library that cannot be loaded, means false.
            Int32 nType = 3;
            try
            {
                bool b;
                StringBuilder szBuffm;     //增加兼容win7的64位系统

                if (6==Environment.OSVersion.Version.Major &&
                    1==Environment.OSVersion.Version.Minor ) //win7系统
                {
                    //判断是否为64位系统

                    b = Environment.Is64BitOperatingSystem;
                    if (!b)
                    {
                        //32位系统
                        szBuffm = new System.Text.StringBuilder(100, 100);
                        GetRealTaxCode(szBuffm, Application.StartupPath + "\\JSDiskDLL.dll");
                        // A result of 5 or more characters counts as a device being present; a
                        // shorter or empty result means false.
                        if (szBuffm.ToString().Length >= 5)
                        {
                            return true;
                        }
                        else
                        {
                            return false;
                        }

                    }

                }

                // Only the return value of detectDevice decides; the buffer's content is not read.
                StringBuilder szBuffer = new StringBuilder(1024, 1024);
                //检测
                if (detectDevice(nType, szBuffer))
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// 获取开票软件路径
        /// </summary>
        /// <param name="strTax">税号</param>
        /// <param name="strMachine">机器号</param>
        /// <returns></returns>
        public static bool getKpPath(string strTax, string strMachine, ref string strPath)
        {
            // Builds the invoicing software's per-taxpayer folder from the path registry value.
            // Registry value names are case-insensitive, so this is the same Path value that
            // GetNewTaxFromReg reads. It returns false when the key is absent or the value cannot
            // be split.
            try
            {
                bool bReturn = false;

                string strKey = @"SOFTWARE\Microsoft\Windows\CurrentVersion\App Paths\fwkp.exe";
                RegistryKey registryRoot = Registry.LocalMachine;

                using (RegistryKey myKey = registryRoot.OpenSubKey(strKey, true))
                {
                    if (myKey != null)
                    {
                       int nPos = myKey.GetValue("path").ToString().LastIndexOf("\\");
                        // Everything before the last backslash is kept, then the tax and machine
                        // numbers are appended, joined by a dot. For example, C:\kp\fwkp.exe with
                        // tax 123 and machine 0 gives C:\kp\123.0. A value without a backslash
                        // makes Substring throw, and the method returns false.
                        strPath = myKey.GetValue("path").ToString().Substring(0,nPos)+"\\"+strTax+"."+strMachine;
                        bReturn = true;
                    }

                }

                return bReturn;
            }
            catch
            {
                return false;
            }
        }

        public static bool checkDisk(ref string strTax, ref string strMachine)
        {
            // 获取金税盘的机器信息

            if (detectDisk())
            {
                // With a device present, the native readers are tried first and the registry
                // second; "-----" means neither gave a tax number. The return value only reports
                // whether a device was detected, not whether a tax number was found.
                strTax = "-----";
                if (!getTax2(ref strTax, ref strMachine))
                {
                    if (!getTaxReg(ref strTax, ref strMachine))
                    {
                        strTax = "-----";
                    }
                }
                return true;
            }
            else
            {
                // Without a device, only the registry is tried.
                if (!getTaxReg(ref strTax, ref strMachine))
                {
                    strTax = "-----";
                }

                return false;
            }
        }

        public static bool checkDisk2(ref string strTax, ref string strMachine, ref string strName)
        {
            if (detectDisk())
            {
                // Because getTax always returns false, this branch always runs when a device is
                // present. "-----" is placed in both refs before the readers try to fill them.
                if (!getTax(ref strTax, ref strName))
                {
                    strTax = "-----";
                    strName = "-----";
                    if (!getTax2(ref strTax, ref strMachine))
                    {
                        if (!getTaxReg(ref strTax, ref strMachine))
                        {
                            strTax = "-----";
                            strName = "-----";
                        }
                    }
                    else
                    {
                        string strBank = "", strAdressPhone = "", strFlbm = "";
                        if (!getTax3(strTax, strMachine, ref strName, ref strBank, ref strAdressPhone, ref strFlbm))
                        {
                            // When getTax3 fails, the tax number stands in as the name. The same
                            // fallback applies when the name read equals the fixed company-name
                            // literal.
                            strName = strTax;
                        }
                        else
                            if (strName == "测试企业")
                            {
                                strName = strTax;
                            }
                    }
                }
                else if (strTax == strName)
                {
                    if (!getTax2(ref strTax, ref strMachine))
                    {                        
                        strTax = "-----";
                        strName = "-----";
                            
                        
                    }

                    else
                    {
                        string strBank = "", strAdressPhone = "", strFlbm = "";
                        if (!getTax3(strTax, strMachine, ref strName, ref strBank, ref strAdressPhone, ref strFlbm))
                        {
                            strName = strTax;
                        }
                        else
                            if (strName == "测试企业")
                            {
                                strName = strTax;
                            }
                       
                    }

                }
                else
                {
                    // Here the name from getTax is kept, and only a failed native read resets both
                    // refs to "-----".
                    if (!getTax2(ref strTax, ref strMachine))
                    {
                        strTax = "-----";
                        strName = "-----";
                    }
                }

                return true;
            }
            else
            {
                // Without a device, the registry supplies the tax and machine numbers, and the
                // name is still looked up through getTax3 with the same fallbacks.
                if (!getTaxReg(ref strTax, ref strMachine))
                {
                    strTax = "-----";
                    strName = "-----";
                }
                else
                {
                    string strBank = "", strAdressPhone = "", strFlbm = "";
                    if (!getTax3(strTax, strMachine, ref strName, ref strBank, ref strAdressPhone, ref strFlbm))
                    {
                        strName = strTax;
                    }
                    else
                        if (strName == "测试企业")
                        {
                            strName = strTax;
                        }
                   
                }

                // Returns false because no device was detected, even when the registry and getTax3
                // filled every ref.
                return false;
            }
        }



        /// <summary>
        /// 获取税控信息
        /// </summary>        
        /// <returns></returns>
        public static bool getTax3(string strTax, string strMachine, ref string strName, ref string strBank, ref string strAdressPhone,
            ref string strFlbm)
        {
            // Opens the invoicing software database in the taxpayer folder's bin directory. It
            // takes the first XTSWXX row for the name, the bank account, and the address plus
            // phone, and the BMB_BBH entry of SYS_CONFIG for the classification code version.
            // Empty tables leave the matching refs unchanged but still return true. Any exception
            // returns false, and the finally closes the database in every case, including after a
            // failed open.
            try
            {
                string strPath = "";
                getKpPath(strTax, strMachine, ref strPath);
                strPath += "\\bin";

                if (!SQLiteKprj.Open(strPath))
                {
                    return false;
                }     


                string strSql = "";
                strSql = "select QYMC,YHZH,YYDZ,DHHM from XTSWXX ";
                DataTable dt = SQLiteKprj.ExecuteDataTable(strSql);
                foreach (DataRow dr in dt.Rows)
                {
                    strName = dr["QYMC"].ToString();
                    // The fixed company-name literal is replaced by the tax number here, before
                    // checkDisk2 applies the same check again.
                    if (strName == "测试企业")
                    {
                        strName = strTax;
                    }
                    strBank = dr["YHZH"].ToString();
                    // Address and phone are joined with no separator, so "Road 1" and "555" give
                    // "Road 1555".
                    strAdressPhone = dr["YYDZ"].ToString() + dr["DHHM"].ToString();
                    break;
                }

                //获取分类编码版本号
                strSql = "select NAME,VALUE from SYS_CONFIG ";
                // Rows are scanned until NAME equals BMB_BBH. If no row matches, strFlbm keeps the
                // value passed in.
                dt = SQLiteKprj.ExecuteDataTable(strSql);
                foreach (DataRow dr in dt.Rows)
                {
                    if (dr["NAME"].ToString() == "BMB_BBH")
                    {
                        strFlbm = dr["VALUE"].ToString();
                        break;
                    }
                }

                return true;
            }
            catch
            {
                return false;
            }
            finally
            {
                SQLiteKprj.Close();
            }
        }
    }
}
