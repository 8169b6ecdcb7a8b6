// Stand-in for METAbolt's MD5library.
using System.Text;

namespace MD5library
{
    public class METAMD5
    {
        // The lowercase hex MD5 digest of the text's UTF-8 bytes.
        public string MD5(string text)
        {
            using (var md5 = System.Security.Cryptography.MD5.Create())
            {
                var hex = new StringBuilder();
                foreach (byte b in md5.ComputeHash(Encoding.UTF8.GetBytes(text)))
                    hex.Append(b.ToString("x2"));
                return hex.ToString();
            }
        }
    }
}
