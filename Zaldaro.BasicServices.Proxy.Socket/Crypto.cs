using System;
using System.Text;

namespace Zaldaro.BasicServices.Proxy.Socket
{
    static class Crypto
    {
        /// <summary>
        /// Decodes a base64 setting (FTP user and password).
        /// </summary>
        public static string DecodeFrom64(string EncodedData)
        {
            // Invalid base64 makes Convert throw FormatException. The decoded bytes are read as
            // UTF-8.
            return Encoding.UTF8.GetString(Convert.FromBase64String(EncodedData));
        }
    }
}
