using System;
using System.IO;

namespace LogLib
{
    /// <summary>
    /// 日志：写到程序目录下 log\yyyyMMdd.log
    /// </summary>
    public class log
    {
        private static readonly object locker = new object();

        public static void WriteLog(string strLevel, string strTitle, string strUser, string strContent)
        {
            Write("[" + strLevel + "] " + strTitle + " " + strUser + " " + strContent);
        }

        public static void WriteError(Exception ex)
        {
            Write("[错误] " + ex);
        }

        private static void Write(string strText)
        {
            try
            {
                lock (locker)
                {
                    string strDir = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "log");
                    Directory.CreateDirectory(strDir);
                    File.AppendAllText(Path.Combine(strDir, DateTime.Now.ToString("yyyyMMdd") + ".log"),
                        DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss ") + strText + Environment.NewLine);
                }
            }
            catch
            {
            }
        }
    }
}
