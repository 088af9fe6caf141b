/*
 * Small helpers shared by install, check and uninstall: a file hash, a readable size, the fixed
 * GUID for the trust entry, and the public key taken from a signed deployment manifest.
 */
using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Xml.Linq;

namespace GBTHelper.Setup
{
    /// <summary>哈希、大小文字、信任条目 GUID 与清单签名公钥。</summary>
    internal static class Text
    {
        /// <summary>文件的 SHA256（十六进制大写）。</summary>
        public static string Sha256(string path)
        {
            using (FileStream s = File.OpenRead(path))
            using (SHA256 sha = SHA256.Create())
            {
                var hex = new StringBuilder();
                // Each byte becomes two uppercase hex digits, so a SHA-256 result is always 64
                // characters.
                foreach (byte b in sha.ComputeHash(s)) hex.Append(b.ToString("X2"));
                return hex.ToString();
            }
        }

        public static string FormatSize(long bytes)
        {
            // Thresholds use binary units: 1536 gives "1.5 KB", 1048576 gives "1.0 MB", and 1023
            // stays a plain byte count.
            if (bytes >= 1024L * 1024) return (bytes / (1024.0 * 1024)).ToString("0.0") + " MB";
            if (bytes >= 1024) return (bytes / 1024.0).ToString("0.0") + " KB";
            return bytes + " 字节";
        }

        /// <summary>VSTO 信任条目（Security\Inclusion）写在这个 GUID 下，安装、自检、卸载都认它。</summary>
        public static Guid InclusionGuid()
        {
            return new Guid("787a1b7e-554e-40af-81f8-7b112ed4ba4a");
        }

        /// <summary>
        /// 取部署清单 XML 签名里的公钥（&lt;RSAKeyValue&gt;…），信任条目的 PublicKey 就写它。
        /// 没有签名或读不了时返回 null。
        /// </summary>
        public static string ExtractRsaKeyValue(string manifestPath)
        {
            try
            {
                // Elements are matched by local name, so any XML namespace works. The first
                // RSAKeyValue with a Signature ancestor is taken, and any load or parse failure
                // falls to the catch and yields null.
                XElement key = XDocument.Load(manifestPath).Descendants()
                    .FirstOrDefault(e => e.Name.LocalName == "RSAKeyValue" && e.Ancestors().Any(a => a.Name.LocalName == "Signature"));
                if (key == null) return null;
                XElement modulus = key.Elements().FirstOrDefault(e => e.Name.LocalName == "Modulus");
                XElement exponent = key.Elements().FirstOrDefault(e => e.Name.LocalName == "Exponent");
                if (modulus == null || exponent == null) return null;
                // The key is rebuilt without namespaces and with trimmed values, so the string is
                // the same however the manifest was formatted.
                return "<RSAKeyValue><Modulus>" + modulus.Value.Trim() + "</Modulus><Exponent>" + exponent.Value.Trim() + "</Exponent></RSAKeyValue>";
            }
            catch { return null; }
        }
    }
}
