using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SQLite;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using LogLib;
using Newtonsoft.Json.Linq;

namespace InvoiceData
{
    // 一批上传数据：代码把同一个值加入列表后再清空 strXmlData，所以是值类型
    public struct XXINVOICE
    {
        public List<string> lstFphm;
        public string strTax;
        public string strMachine;
        public string strXmlData;
    }

    public struct JXINVOICE2
    {
        public List<string> lstFphm;
        public string strTax;
        public string strMachine;
        public string strXmlData;
    }

    public class JXINVOICE
    {
        public string strFplx;
        public string strFpdm;
        public string strFphm;
        public string strKprq;
        public string strJe;
        public string strSe;
        public string strXfmc;
        public string strXfsh;
        public string strFpzt;
    }

    public class INVOICE
    {
    }

    public class REGINFO
    {
        public string strDefault;
        public string strCode;
        public string strMachine;
        public string strOrgcode;
        public string strPath;
        public string strVersion;
        public string strDataBaseVersion;
        public string strSqjzrq;
    }

    /// <summary>
    /// 销项发票库 xxfpnew\税号机号.dat
    /// </summary>
    public class SqliteXx : SqliteJx
    {
    }

    /// <summary>
    /// 纳税人库 nsrnew\税号.dat
    /// </summary>
    public class SqliteNsr : SqliteJx
    {
    }

    /// <summary>
    /// 开票软件数据库：开票软件目录 Bin 下的 skfpdb.db
    /// </summary>
    public class SQLiteKprj : SqliteSet
    {
        public static new bool Open(string strPath)
        {
            string strFile = strPath + "\\skfpdb.db";
            if (!File.Exists(strFile))
            {
                return false;
            }
            SqliteSet.Open(strFile);
            return true;
        }
    }

    public class DataTableToSQLte
    {
        private DataTable m_dtSource;

        public DataTableToSQLte(DataTable dt)
        {
            m_dtSource = dt;
        }

        public static SQLiteConnection Connect(string strKey, string strPath)
        {
            if (!File.Exists(strPath))
            {
                throw new FileNotFoundException(strPath);
            }
            SQLiteConnection conn = new SQLiteConnection("Data Source=" + strPath.Replace("\\", "/") + ";Password=" + strKey);
            conn.Open();
            return conn;
        }

        public static int Insert(SQLiteConnection conn, string strTable, IDictionary<string, object> values)
        {
            using (SQLiteCommand cmd = conn.CreateCommand())
            {
                cmd.CommandText = "insert or ignore into " + strTable + "(" + string.Join(",", values.Keys) + ") values("
                    + string.Join(",", values.Keys.Select(k => "@" + k)) + ")";
                foreach (KeyValuePair<string, object> kv in values)
                {
                    cmd.Parameters.AddWithValue("@" + kv.Key, kv.Value);
                }
                return cmd.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// 把开票软件查出的发票头（XXFP）或明细导入本地库；明细所属发票为清单发票（QDBZ）时进 XXFP_XHQD，否则进 XXFP_MX
        /// </summary>
        public bool ImportToSqliteBatch(DataTable dt, string strKey, string strPath)
        {
            dt = dt ?? m_dtSource;
            try
            {
                using (SQLiteConnection conn = Connect(strKey, strPath))
                using (SQLiteTransaction trans = conn.BeginTransaction())
                {
                    foreach (DataRow dr in dt.Rows)
                    {
                        Dictionary<string, object> values = new Dictionary<string, object>();
                        foreach (DataColumn dc in dt.Columns)
                        {
                            values[dc.ColumnName] = dr[dc];
                        }
                        string strTable = "XXFP";
                        if (!dt.Columns.Contains("KPRQ"))
                        {
                            using (SQLiteCommand cmd = new SQLiteCommand("select QDBZ from XXFP where cast(FPHM as integer)=cast(@fphm as integer)", conn))
                            {
                                cmd.Parameters.AddWithValue("@fphm", dr["FPHM"]);
                                object qdbz = cmd.ExecuteScalar();
                                strTable = qdbz != null && Convert.ToBoolean(qdbz) ? "XXFP_XHQD" : "XXFP_MX";
                            }
                        }
                        Insert(conn, strTable, values);
                    }
                    trans.Commit();
                }
                return true;
            }
            catch (Exception ex)
            {
                log.WriteLog("1", "内容", "", "导入本地库失败：" + ex.Message);
                return false;
            }
        }

        /// <summary>
        /// 本地库中最近的开票日期，读不到时为空
        /// </summary>
        public static string LastKprq(Func<SQLiteConnection> connect, string strTable)
        {
            try
            {
                using (SQLiteConnection conn = connect())
                using (SQLiteCommand cmd = new SQLiteCommand("select max(KPRQ) from " + strTable, conn))
                {
                    object obj = cmd.ExecuteScalar();
                    return obj == null ? "" : obj.ToString();
                }
            }
            catch (Exception ex)
            {
                log.WriteLog("1", "内容", "", "读取" + strTable + "开票日期失败：" + ex.Message);
                return "";
            }
        }

        /// <summary>
        /// 回写发票的发送标志 FSBZ
        /// </summary>
        public static bool WriteBack(Func<SQLiteConnection> connect, string strTable, List<string> lstFphm, int nState)
        {
            try
            {
                using (SQLiteConnection conn = connect())
                {
                    foreach (string strFphm in lstFphm)
                    {
                        using (SQLiteCommand cmd = new SQLiteCommand("update " + strTable + " set FSBZ=@state where FPHM=@fphm", conn))
                        {
                            cmd.Parameters.AddWithValue("@state", nState);
                            cmd.Parameters.AddWithValue("@fphm", strFphm);
                            cmd.ExecuteNonQuery();
                        }
                    }
                }
                return true;
            }
            catch (Exception ex)
            {
                log.WriteLog("1", "内容", "", "回写" + strTable + "失败：" + ex.Message);
                return false;
            }
        }
    }

    /// <summary>
    /// 本地销项发票库
    /// </summary>
    public class XXInvoice
    {
        private static readonly string[] HeadColumns = { "KPJH", "FPZL", "FPDM", "FPHM", "KPRQ", "HJJE", "HJSE", "ZFBZ", "GFMC", "GFSH",
            "XFMC", "XFSH", "XFYHZH", "XFDZDH", "BZ", "QDBZ", "LZDMHM" };
        private static readonly string[] ItemColumns = { "SPMC", "GGXH", "JLDW", "DJ", "SL", "JE", "SLV", "SE", "FLBM" };

        private static SQLiteConnection Connect(string strTax, string strMachine)
        {
            return DataTableToSQLte.Connect(UTool.HmacSHA256(strTax, "HMAC_KEY_PLACEHOLDER"),
                Application.StartupPath + "\\xxfpnew\\" + strTax + strMachine + ".dat");
        }

        public static string GetLastDateXxfp(string strTax, string strMachine)
        {
            return DataTableToSQLte.LastKprq(() => Connect(strTax, strMachine), "XXFP");
        }

        /// <summary>
        /// 存入发票服务或税盘返回的发票：每段是 JSON 数组，每张发票带表头字段、明细 MX 和清单 QD，新发票 FSBZ=0
        /// </summary>
        public static bool WriteXxfp(List<string> lstFpxx, string strTax, string strMachine)
        {
            try
            {
                using (SQLiteConnection conn = Connect(strTax, strMachine))
                using (SQLiteTransaction trans = conn.BeginTransaction())
                {
                    foreach (string strFpxx in lstFpxx)
                    {
                        foreach (JObject fp in JArray.Parse(strFpxx))
                        {
                            Dictionary<string, object> head = HeadColumns.ToDictionary(c => c, c => (object)(string)fp[c]);
                            if (DataTableToSQLte.Insert(conn, "XXFP", head) == 0)
                            {
                                continue;
                            }
                            foreach (string strList in new[] { "MX", "QD" })
                            {
                                foreach (JObject sp in (fp[strList] as JArray ?? new JArray()))
                                {
                                    Dictionary<string, object> item = ItemColumns.ToDictionary(c => c, c => (object)(string)sp[c]);
                                    item["FPDM"] = head["FPDM"];
                                    item["FPZL"] = head["FPZL"];
                                    item["FPHM"] = head["FPHM"];
                                    DataTableToSQLte.Insert(conn, strList == "MX" ? "XXFP_MX" : "XXFP_XHQD", item);
                                }
                            }
                        }
                    }
                    trans.Commit();
                }
                return true;
            }
            catch (Exception ex)
            {
                log.WriteLog("1", "内容", "", "保存销项发票失败：" + ex.Message);
                return false;
            }
        }

        public static bool WriteBackXxfp(List<string> lstFphm, string strTax, string strMachine, int nState)
        {
            return DataTableToSQLte.WriteBack(() => Connect(strTax, strMachine), "XXFP", lstFphm, nState);
        }
    }

    /// <summary>
    /// 本地进项发票库 jxfpnew\税号.dat
    /// </summary>
    public class InInvoice
    {
        private static SQLiteConnection Connect(string strTax)
        {
            return DataTableToSQLte.Connect(UTool.HmacSHA256(strTax, "HMAC_KEY_PLACEHOLDER"),
                Application.StartupPath + "\\jxfpnew\\" + strTax + ".dat");
        }

        public static string GetLastDateJxfp(string strTax)
        {
            return DataTableToSQLte.LastKprq(() => Connect(strTax), "JXFP");
        }

        /// <summary>
        /// 已上传的进项发票号码
        /// </summary>
        public static bool queryJxfpResult(string strTax, ref Dictionary<string, string> dicResult)
        {
            try
            {
                using (SQLiteConnection conn = Connect(strTax))
                using (SQLiteCommand cmd = new SQLiteCommand("select FPHM from JXFP where FSBZ=1", conn))
                using (SQLiteDataReader reader = cmd.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        dicResult[reader.GetString(0)] = "1";
                    }
                }
                return true;
            }
            catch (Exception ex)
            {
                log.WriteLog("1", "内容", "", "查询进项发票失败：" + ex.Message);
                return false;
            }
        }

        public static bool WriteBackJxfp(List<string> lstFphm, string strTax, int nState)
        {
            return DataTableToSQLte.WriteBack(() => Connect(strTax), "JXFP", lstFphm, nState);
        }

        public static bool WriteBackJxfp(List<JXINVOICE> lst, string strTax, int nState)
        {
            return WriteBackJxfp(lst.Select(jx => jx.strFphm).ToList(), strTax, nState);
        }

        /// <summary>
        /// 用证书密码从进项发票服务取某日以来的进项发票，存入本地库（FSBZ=0），每页一组；
        /// blMx：服务返回了发票明细，blContinue：服务还有未取完的发票
        /// </summary>
        public static bool upLoadToServerJX(string strPassword, string strMaxBbh, string strDate, ref List<List<JXINVOICE>> lstArray,
            ref bool blMx, ref bool blContinue)
        {
            string strTax = "";
            string strMachine = "";
            BASEINFO.checkDisk(ref strTax, ref strMachine);
            string strInfo = "";
            int nPage = 1;
            do
            {
                JObject req = new JObject();
                req["qysh"] = strTax;
                req["zsmm"] = strPassword;
                req["bbh"] = strMaxBbh;
                req["rqq"] = strDate;
                req["page"] = nPage++;
                JObject jo;
                if (!UTool.postService("http://render.example:6086/YdWxFw/qqsj/queryJxfp.action", req, out jo, ref strInfo))
                {
                    return false;
                }
                List<JXINVOICE> lst = new List<JXINVOICE>();
                try
                {
                    using (SQLiteConnection conn = Connect(strTax))
                    using (SQLiteTransaction trans = conn.BeginTransaction())
                    {
                        foreach (JObject fp in jo["data"]["fpxx"])
                        {
                            Dictionary<string, object> values = new[] { "FPZL", "FPDM", "FPHM", "KPRQ", "JE", "SE", "XFMC", "XFSH", "SSYF", "FPZT", "RZRQ" }
                                .ToDictionary(c => c, c => (object)(string)fp[c]);
                            values["GFSH"] = strTax;
                            DataTableToSQLte.Insert(conn, "JXFP", values);
                            lst.Add(new JXINVOICE
                            {
                                strFplx = (string)fp["FPZL"], strFpdm = (string)fp["FPDM"], strFphm = (string)fp["FPHM"],
                                strKprq = (string)fp["KPRQ"], strJe = (string)fp["JE"], strSe = (string)fp["SE"],
                                strXfmc = (string)fp["XFMC"], strXfsh = (string)fp["XFSH"], strFpzt = (string)fp["FPZT"]
                            });
                        }
                        trans.Commit();
                    }
                }
                catch (Exception ex)
                {
                    log.WriteLog("1", "内容", "", "保存进项发票失败：" + ex.Message);
                    return false;
                }
                lstArray.Add(lst);
                blMx = (string)jo["data"]["mx"] == "1";
                blContinue = (string)jo["data"]["continue"] == "1";
            }
            while (blContinue);
            return true;
        }
    }
}
