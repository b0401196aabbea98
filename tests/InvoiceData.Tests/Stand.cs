using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SQLite;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Newtonsoft.Json.Linq;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace InvoiceData.Tests
{
    /// <summary>
    /// The program's folder (this test's output), the stand-ins' data and what the collection stand-in received.
    /// </summary>
    static class Stand
    {
        public static readonly string Bin = Application.StartupPath;
        public static readonly string Repo = Path.GetFullPath(Path.Combine(Bin, "../../../../.."));
        public static readonly string VarDir = Environment.GetEnvironmentVariable("STUB_VAR") ?? Path.Combine(Repo, "stubs/var");
        public static readonly JObject Data = JObject.Parse(File.ReadAllText(Path.Combine(Repo, "stubs/data.json")));
        public static readonly string Tax = Disk("tax");
        public static readonly string TaxIni = Path.Combine(Bin, "RESOURCE/ini/tax.ini");

        public static string Disk(string key)
        {
            return File.ReadAllLines(Path.Combine(Bin, "taxdisk.ini")).First(l => l.StartsWith(key + "=")).Substring(key.Length + 1);
        }

        /// <summary>As at a new start: no stores, no session, the taxpayer authorised with the given certificate password.</summary>
        public static void Reset(string strPassword = null)
        {
            foreach (string strDir in new[] { "xxfpnew", "jxfpnew", "nsrnew" })
            {
                foreach (string strFile in Directory.GetFiles(Path.Combine(Bin, strDir)))
                {
                    File.Delete(strFile);
                }
            }
            File.WriteAllText(TaxIni, "[" + Tax + "]\nPW1=" + (strPassword ?? Disk("password")) + "\nERROR=0\nSQZT=1\n");
            File.Delete(Path.Combine(Bin, "log", DateTime.Now.ToString("yyyyMMdd") + ".log"));
            Directory.SetCurrentDirectory(Bin);
            CHttp.cookies = new System.Net.CookieContainer();
            BASEINFO.getBase();
        }

        public static string Ini(string strKey)
        {
            return Program.ProfileReadValue(Tax, strKey, TaxIni);
        }

        /// <summary>Runs a job; returns what the collection stand-in accepted meanwhile.</summary>
        public static List<JObject> Received(Action job)
        {
            string strFile = Path.Combine(VarDir, "received.jsonl");
            int nBefore = File.Exists(strFile) ? File.ReadAllLines(strFile).Length : 0;
            job();
            return File.ReadAllLines(strFile).Skip(nBefore).Select(JObject.Parse).ToList();
        }

        /// <summary>The log since the last Reset.</summary>
        public static string Log()
        {
            string strFile = Path.Combine(Bin, "log", DateTime.Now.ToString("yyyyMMdd") + ".log");
            return File.Exists(strFile) ? File.ReadAllText(strFile) : "";
        }

        public static DataTable Query(string strStore, string strSql, string strPassword = null)
        {
            using (SQLiteConnection conn = new SQLiteConnection("Data Source=" + Path.Combine(Bin, strStore) + ";Password="
                + (strPassword ?? UTool.HmacSHA256(Tax, "HMAC_KEY_PLACEHOLDER"))))
            {
                conn.Open();
                DataTable dt = new DataTable();
                using (SQLiteCommand cmd = new SQLiteCommand(strSql, conn))
                {
                    dt.Load(cmd.ExecuteReader());
                }
                return dt;
            }
        }
    }
}
