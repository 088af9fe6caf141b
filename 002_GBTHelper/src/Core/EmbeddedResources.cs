/*
 * Reads resources embedded in the executing assembly, either as UTF-8 text or as raw bytes.
 * FindName looks a name up case-insensitively, first as an exact match and then as a suffix. Open
 * turns a missing name or stream into an InvalidOperationException, while Exists only tests the
 * lookup.
 */
using System;
using System.IO;
using System.Reflection;
using System.Text;

namespace GBTHelper.Core
{
    /// <summary>
    /// 内嵌资源读取。
    /// </summary>
    internal static class EmbeddedResources
    {
        public static string ReadText(string fileName)
        {
            // StreamReader still honours a byte-order mark if the resource has one.
            using (Stream s = Open(fileName))
            using (StreamReader r = new StreamReader(s, Encoding.UTF8))
            {
                return r.ReadToEnd();
            }
        }

        public static byte[] ReadBytes(string fileName)
        {
            using (Stream s = Open(fileName))
            using (MemoryStream m = new MemoryStream())
            {
                byte[] buf = new byte[81920];
                int n;
                // Copies in 81920-byte chunks until Read returns 0.
                while ((n = s.Read(buf, 0, buf.Length)) > 0)
                {
                    m.Write(buf, 0, n);
                }
                return m.ToArray();
            }
        }

        public static bool Exists(string fileName)
        {
            return FindName(fileName) != null;
        }

        private static Stream Open(string fileName)
        {
            string name = FindName(fileName);
            if (name == null)
            {
                throw new InvalidOperationException("找不到内嵌资源：" + fileName);
            }
            Stream s = Assembly.GetExecutingAssembly().GetManifestResourceStream(name);
            if (s == null)
            {
                throw new InvalidOperationException("无法读取内嵌资源：" + name);
            }
            return s;
        }

        /// <summary>
        /// An exact match always wins over a suffix match. Among suffix matches, the first in
        /// manifest order is returned.
        /// </summary>
        private static string FindName(string fileName)
        {
            string[] all = Assembly.GetExecutingAssembly().GetManifestResourceNames();
            foreach (string n in all)
            {
                if (n.Equals(fileName, StringComparison.OrdinalIgnoreCase))
                {
                    return n;
                }
            }
            // VSTO 内嵌资源名经常会带出默认命名空间
            foreach (string n in all)
            {
                // The second test has no dot, so looking up "x.txt" also matches a name such as
                // "Ns.box.txt".
                if (n.EndsWith("." + fileName, StringComparison.OrdinalIgnoreCase) ||
                    n.EndsWith(fileName, StringComparison.OrdinalIgnoreCase))
                {
                    return n;
                }
            }
            // Null here makes Exists return false and Open throw.
            return null;
        }
    }
}
