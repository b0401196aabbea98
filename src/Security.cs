using System;
using System.Security.Cryptography;
using System.Text;

namespace Security
{
    /// <summary>
    /// 上传数据加密：DES-CBC、PKCS7，输出 Base64
    /// </summary>
    public class DESEncrypt
    {
        public static readonly DESEncrypt Instance = new DESEncrypt();
        private readonly byte[] m_key = Encoding.ASCII.GetBytes("InvcData");

        public string EncryptString(string strText)
        {
            using (DESCryptoServiceProvider des = new DESCryptoServiceProvider())
            using (ICryptoTransform encryptor = des.CreateEncryptor(m_key, m_key))
            {
                byte[] data = Encoding.UTF8.GetBytes(strText);
                return Convert.ToBase64String(encryptor.TransformFinalBlock(data, 0, data.Length));
            }
        }
    }
}
