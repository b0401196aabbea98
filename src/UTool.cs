using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Web;
using LogLib;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Security;

namespace InvoiceData
{
    public class UTool
    {
        public static bool IsXp()
        {
            return Environment.OSVersion.Platform == PlatformID.Win32NT && Environment.OSVersion.Version.Major == 5;
        }

        public static string HmacSHA256(string strMessage, string strKey)
        {
            using (HMACSHA256 hmac = new HMACSHA256(Encoding.UTF8.GetBytes(strKey)))
            {
                byte[] hash = hmac.ComputeHash(Encoding.UTF8.GetBytes(strMessage));
                return BitConverter.ToString(hash).Replace("-", "").ToLower();
            }
        }

        /// <summary>
        /// 从发票服务取某段日期内的专用发票（01）和普通发票（04），每种一段 JSON，格式同 XXInvoice.WriteXxfp
        /// </summary>
        public static bool getFpxx(string strTax, string strMachine, string strKsrq, string strJzrq, string strZsmm, string strMm,
            string strToken, ref List<string> lstFp01, ref List<string> lstFp04, ref List<INVOICE> lstInvoice, ref string strInfo)
        {
            foreach (string strFplx in new[] { "01", "04" })
            {
                JObject req = new JObject();
                req["qysh"] = strTax;
                req["jqbh"] = strMachine;
                req["fplx"] = strFplx;
                req["ksrq"] = strKsrq;
                req["jzrq"] = strJzrq;
                req["zsmm"] = strZsmm;
                req["mm"] = strMm;
                req["token"] = strToken;
                JObject jo;
                if (!postService("http://render.example:6086/YdWxFw/qqsj/queryFpxx.action", req, out jo, ref strInfo))
                {
                    return false;
                }
                (strFplx == "01" ? lstFp01 : lstFp04).Add(jo["data"].ToString(Formatting.None));
            }
            return true;
        }

        /// <summary>
        /// 加密提交 JSON，返回 code 为 000 的应答
        /// </summary>
        public static bool postService(string strUrl, JObject req, out JObject jo, ref string strInfo)
        {
            jo = null;
            string strData = "data=" + HttpUtility.UrlEncode(DESEncrypt.Instance.EncryptString(req.ToString(Formatting.None)));
            string strResult = "";
            try
            {
                if (CHttp.httpPostTeltavia(strUrl, strData, ref strResult))
                {
                    jo = JObject.Parse(strResult);
                    if (jo["code"].ToString() == "000")
                    {
                        return true;
                    }
                }
                strInfo = strResult;
            }
            catch (Exception ex)
            {
                strInfo = ex.Message;
            }
            log.WriteLog("1", "内容", "", strUrl + " 失败：" + strInfo);
            return false;
        }
    }

    public class CHttp
    {
        public static CookieContainer cookies = new CookieContainer();

        /// <summary>
        /// 电子税务局：带会话 cookie
        /// </summary>
        public static bool httpPost(string strUrl, string strPost, ref string strResult)
        {
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(strUrl);
            NSRJBXX.SetHttpHead(request, "");
            request.CookieContainer = cookies;
            request.AutomaticDecompression = DecompressionMethods.GZip | DecompressionMethods.Deflate;
            return post(request, strPost, ref strResult);
        }

        public static bool httpPostTeltavia(string strUrl, string strData, ref string strResult)
        {
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(strUrl);
            request.ContentType = "application/x-www-form-urlencoded";
            return post(request, strData, ref strResult);
        }

        private static bool post(HttpWebRequest request, string strPost, ref string strResult)
        {
            try
            {
                request.Method = "POST";
                request.Timeout = 30000;
                byte[] data = Encoding.UTF8.GetBytes(strPost);
                request.ContentLength = data.Length;
                using (Stream stream = request.GetRequestStream())
                {
                    stream.Write(data, 0, data.Length);
                }
                using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
                using (StreamReader reader = new StreamReader(response.GetResponseStream(), Encoding.UTF8))
                {
                    strResult = reader.ReadToEnd();
                    return response.StatusCode == HttpStatusCode.OK;
                }
            }
            catch (WebException ex)
            {
                string strBody = "";
                if (ex.Response != null)
                {
                    using (StreamReader reader = new StreamReader(ex.Response.GetResponseStream(), Encoding.UTF8))
                    {
                        strBody = reader.ReadToEnd();
                    }
                }
                log.WriteLog("1", "内容", "", request.RequestUri + " 失败：" + ex.Message + " " + strBody);
                return false;
            }
        }
    }
}
