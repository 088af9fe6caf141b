/*
 * Keeps six standard seed templates embedded in the assembly, writes each one to the template
 * directory on demand, and sanitizes it once per session. Ensure drives the flow. It first calls
 * EnsureSanitizeVersion, which deletes released files and the hash stamp file whenever the stored
 * rule version differs from SanitizeVersion. It then decides whether to rewrite a file by
 * comparing the SHA-256 of the embedded bytes, cached in EmbeddedHashes, with the stamp read from
 * a tab-separated file and cached in _stampMap. After each write, RecordStamp updates both that
 * cache and the file.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Security.Cryptography;
using System.Text;

namespace GBTHelper.Core
{
    /// <summary>
    /// 六份标准种子模板，内嵌在程序集里，按需释放到模板目录并做一次净化。
    /// </summary>
    internal static class TemplateLibrary
    {
        /// <summary>
        /// Changing this string makes the next Ensure delete every released template, its "~$"
        /// companion and the stamp file, so all templates are released again.
        /// </summary>
        private const string SanitizeVersion = "12";

        /// <summary>
        /// Order matters: index 0 is what StyleBaseline returns. Each Key is also the embedded
        /// resource base name (Key + ".dotx") and the key in both hash maps.
        /// </summary>
        public static readonly TemplateInfo[] All = new TemplateInfo[]
        {
            new TemplateInfo
            {
                Key = "national", DisplayName = "国家标准", FileName = "国家标准.dotx",
                Description = "GB/T ×××××—×××× 国家标准的封面、目次、前言、正文与附录骨架",
                IssuerHint = "国家市场监督管理总局　国家标准化管理委员会"
            },
            new TemplateInfo
            {
                Key = "industry", DisplayName = "行业标准", FileName = "行业标准.dotx",
                Description = "××/T ××××—×××× 行业标准骨架",
                IssuerHint = "行业主管部门"
            },
            new TemplateInfo
            {
                Key = "local", DisplayName = "地方标准", FileName = "地方标准.dotx",
                Description = "DB××/T ×××—×××× 地方标准骨架",
                IssuerHint = "地方标准化行政主管部门"
            },
            new TemplateInfo
            {
                Key = "group", DisplayName = "团体标准", FileName = "团体标准.dotx",
                Description = "T/×××× ×××—×××× 团体标准骨架",
                IssuerHint = "发布该标准的团体名称"
            },
            new TemplateInfo
            {
                Key = "enterprise", DisplayName = "企业标准", FileName = "企业标准.dotx",
                Description = "Q/××× ×××—×××× 企业标准骨架",
                IssuerHint = "发布该标准的企业名称"
            },
            new TemplateInfo
            {
                Key = "guide", DisplayName = "标准化指导性技术文件", FileName = "标准化指导性技术文件.dotx",
                Description = "GB/Z ×××××—×××× 标准化指导性技术文件骨架",
                IssuerHint = "国务院标准化行政主管部门"
            }
        };

        /// <summary>
        /// Maps a template key to the lowercase hex SHA-256 of its embedded bytes, with keys
        /// compared ignoring case; filled lazily by GetEmbeddedHash.
        /// </summary>
        private static readonly Dictionary<string, string> EmbeddedHashes =
            new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        public static TemplateInfo StyleBaseline
        {
            get { return All[0]; }
        }

        /// <summary>
        /// Key matches ignoring case, while DisplayName must match exactly. The first hit in All
        /// order wins, and null is returned when nothing matches.
        /// </summary>
        public static TemplateInfo Find(string key)
        {
            foreach (TemplateInfo t in All)
            {
                if (string.Equals(t.Key, key, StringComparison.OrdinalIgnoreCase)
                    || string.Equals(t.DisplayName, key, StringComparison.Ordinal))
                {
                    return t;
                }
            }
            return null;
        }

        // 净化版本号：规则改变时清理已释放的模板
        private static string VersionFile
        {
            get { return Path.Combine(AppPaths.TemplateDir, ".sanitize-version"); }
        }

        // 释放出去的模板落盘后记下它当时的内容指纹；嵌入模板内容更新时据此重新释放。
        private static string HashStampFile
        {
            get { return Path.Combine(AppPaths.TemplateDir, ".template-hashes"); }
        }

        /// <summary>
        /// Writes two lowercase hex digits per byte, so a 32-byte SHA-256 digest becomes a
        /// 64-character string.
        /// </summary>
        private static string ToHex(byte[] bytes)
        {
            StringBuilder sb = new StringBuilder(bytes.Length * 2);
            foreach (byte b in bytes) sb.Append(b.ToString("x2"));
            return sb.ToString();
        }

        /// <summary>
        /// The lock is not held while hashing, so two threads may both compute the hash for one
        /// key; both store the same result and the later write simply overwrites.
        /// </summary>
        private static string GetEmbeddedHash(string key)
        {
            lock (EmbeddedHashes)
            {
                string cached;
                if (EmbeddedHashes.TryGetValue(key, out cached))
                {
                    return cached;
                }
            }
            string h;
            using (SHA256 sha = SHA256.Create())
            {
                h = ToHex(sha.ComputeHash(EmbeddedResources.ReadBytes(key + ".dotx")));
            }
            lock (EmbeddedHashes)
            {
                EmbeddedHashes[key] = h;
            }
            return h;
        }

        /// <summary>
        /// Null means the stamp file has not been read yet; EnsureSanitizeVersion sets it back to
        /// null so the next StampMap call rereads from disk.
        /// </summary>
        private static Dictionary<string, string> _stampMap;

        /// <summary>
        /// Each line "national&lt;TAB&gt;ab12..." becomes key "national" and value "ab12...". Lines
        /// with no tab, or with a tab at position 0, are skipped, and a repeated key keeps its last
        /// value. On a read failure the empty map is still cached, so the read is not retried until
        /// the cache is reset.
        /// </summary>
        private static Dictionary<string, string> StampMap()
        {
            lock (typeof(TemplateLibrary))
            {
                if (_stampMap != null)
                {
                    return _stampMap;
                }
                Dictionary<string, string> m =
                    new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                try
                {
                    if (File.Exists(HashStampFile))
                    {
                        string[] lines = File.ReadAllLines(HashStampFile);
                        foreach (string l in lines)
                        {
                            int tab = l.IndexOf('\t');
                            if (tab > 0)
                            {
                                m[l.Substring(0, tab).Trim()] = l.Substring(tab + 1).Trim();
                            }
                        }
                    }
                }
                catch (Exception readFail)
                {
                    Diag.Log("TemplateLibrary：读取模板指纹失败：" + readFail.Message);
                }
                _stampMap = m;
                return _stampMap;
            }
        }

        /// <summary>
        /// Updates the cached map first, then rewrites the whole file with one key-tab-hash line
        /// per entry, as UTF-8 without BOM. A failed write is only logged; the in-memory stamp
        /// stays, so the current session still treats the file as up to date.
        /// </summary>
        private static void RecordStamp(string key, string hash)
        {
            Dictionary<string, string> m = StampMap();
            m[key] = hash;
            try
            {
                Directory.CreateDirectory(AppPaths.TemplateDir);
                StringBuilder sb = new StringBuilder();
                foreach (KeyValuePair<string, string> kv in m)
                {
                    sb.Append(kv.Key).Append('\t').Append(kv.Value).Append("\r\n");
                }
                File.WriteAllText(HashStampFile, sb.ToString(), new UTF8Encoding(false));
            }
            catch (Exception writeFail)
            {
                Diag.Log("TemplateLibrary：写入模板指纹失败：" + writeFail.Message);
            }
        }

        /// <summary>
        /// If reading fails, stored stays empty and never equals SanitizeVersion, so cleanup runs.
        /// If writing the version file fails, cleanup runs again on the next call.
        /// </summary>
        private static void EnsureSanitizeVersion()
        {
            string stored = string.Empty;
            try
            {
                if (File.Exists(VersionFile))
                {
                    stored = File.ReadAllText(VersionFile).Trim();
                }
            }
            catch (Exception readFail)
            {
                Diag.Log("TemplateLibrary：读取净化版本失败：" + readFail.Message);
            }
            if (string.Equals(stored, SanitizeVersion, StringComparison.Ordinal))
            {
                return;
            }

            int removed = 0;
            foreach (TemplateInfo t in All)
            {
                foreach (string name in new[] { t.FileName, "~$" + t.FileName })
                {
                    try
                    {
                        string p = Path.Combine(AppPaths.TemplateDir, name);
                        if (File.Exists(p))
                        {
                            File.Delete(p);
                            removed++;
                        }
                    }
                    catch (Exception cleanFail)
                    {
                        Diag.Log("TemplateLibrary：清理旧模板 " + name + " 失败：" + cleanFail.Message);
                    }
                }
            }

            // 模板指纹随净化版本一起作废，强制按最新嵌入版本重新释放
            try
            {
                if (File.Exists(HashStampFile)) File.Delete(HashStampFile);
            }
            catch (Exception stampFail)
            {
                Diag.Log("TemplateLibrary：清理模板指纹失败：" + stampFail.Message);
            }
            // Drops the cached map so StampMap rereads the now-deleted file and starts from an
            // empty map.
            lock (typeof(TemplateLibrary)) { _stampMap = null; }
            try
            {
                Directory.CreateDirectory(AppPaths.TemplateDir);
                File.WriteAllText(VersionFile, SanitizeVersion, new UTF8Encoding(false));
                Diag.Log("TemplateLibrary：净化规则升级到 v" + SanitizeVersion + "，已清理旧模板 " + removed.ToString() + " 个，将重新释放");
            }
            catch (Exception writeFail)
            {
                Diag.Log("TemplateLibrary：写入净化版本失败：" + writeFail.Message);
            }
        }

        /// <summary>
        /// Returns the full path of the released template. Throws on null info, and also throws
        /// when writing the file fails.
        /// </summary>
        public static string Ensure(TemplateInfo info)
        {
            if (info == null)
            {
                throw new ArgumentNullException("info");
            }
            EnsureSanitizeVersion();

            string dest = Path.Combine(AppPaths.TemplateDir, info.FileName);
            bool fresh = true;
            try
            {
                // A missing file, or one of 4096 bytes or less, counts as needing release; any
                // error while checking does too.
                fresh = !File.Exists(dest) || new FileInfo(dest).Length <= 4096;
            }
            catch { fresh = true; }

            // Computed even for fresh files, because RecordStamp needs the hash after writing.
            string embeddedHash = GetEmbeddedHash(info.Key);
            if (!fresh)
            {
                string stamped;
                // An existing file with no stamp cannot be verified, so it is overwritten.
                if (!StampMap().TryGetValue(info.Key, out stamped))
                {
                    // 没有指纹记录：无法确认内容是否最新，按当前嵌入版本重新释放。
                    fresh = true;
                    Diag.Log("TemplateLibrary：" + info.DisplayName + " 无内容指纹记录，按最新模板重放");
                }
                else if (!string.Equals(stamped, embeddedHash, StringComparison.OrdinalIgnoreCase))
                {
                    // 内容变了——无视旧文件大小直接重释。
                    fresh = true;
                    Diag.Log("TemplateLibrary：" + info.DisplayName
                        + " 的内嵌模板内容已变化（"
                        + stamped.Substring(0, Math.Min(8, stamped.Length))
                        + "… → " + embeddedHash.Substring(0, 8) + "…），重新释放");
                }
            }
            if (fresh)
            {
                byte[] data = EmbeddedResources.ReadBytes(info.Key + ".dotx");
                // Not caught here: a write failure propagates to the caller before any stamp is
                // recorded, so the next call tries again.
                File.WriteAllBytes(dest, data);
                RecordStamp(info.Key, embeddedHash);
                Diag.Log("TemplateLibrary：已释放模板 " + info.DisplayName + " → " + dest + "（" + data.Length.ToString() + " 字节）");
            }

            // 每个模板在一个会话里只净化一次。
            if (SanitizedThisSession.Add(dest))
            {
                TemplateSanitizer.Sanitize(dest);
            }
            return dest;
        }

        // 会话级幂等记录：净化只在会话里真正干一次（见 Ensure 里的说明）
        private static readonly HashSet<string> SanitizedThisSession =
            new HashSet<string>(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// Returns how many templates were ensured without throwing; for example, if one of six
        /// fails, it logs that failure and returns 5.
        /// </summary>
        public static int EnsureAll()
        {
            int n = 0;
            foreach (TemplateInfo t in All)
            {
                try
                {
                    Ensure(t);
                    n++;
                }
                catch (Exception ex)
                {
                    Diag.Log("TemplateLibrary：释放 " + t.DisplayName + " 失败：" + ex.Message);
                }
            }
            return n;
        }

        /// <summary>
        /// Only combines paths in All order; it neither checks that the files exist nor releases
        /// them, so call EnsureAll first if the files must be present.
        /// </summary>
        public static List<string> LocalPaths()
        {
            List<string> list = new List<string>();
            foreach (TemplateInfo t in All)
            {
                try { list.Add(Path.Combine(AppPaths.TemplateDir, t.FileName)); }
                catch (Exception ex)
                {
                    Diag.Log("静默忽略 [TemplateLibrary.cs:431 忽略]：" + ex.Message);
                }
            }
            return list;
        }
    }
}
