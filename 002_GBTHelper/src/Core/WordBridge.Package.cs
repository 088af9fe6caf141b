/*
 * Reads the document's flat WordprocessingML package through Word automation and caches it, keyed
 * by the document's full path (or an object hash when there is none) plus a revision token, so
 * repeated reads of the same revision skip the WordOpenXML fetch. The package text is split into a
 * case-insensitive part-name dictionary, which is cached against the exact string instance it was
 * parsed from. ReadPackage drops the parsed parts whenever it stores a new snapshot, and
 * InvalidatePackageCache drops the snapshot itself. CoverHasHeaderFooterReferences builds on both
 * caches to inspect section properties in word/document.xml.
 */
using System;
using System.Collections.Generic;
using System.IO.Compression;
using System.Text.RegularExpressions;
using System.Xml.XPath;
using Microsoft.Office.Interop.Word;
using Office = Microsoft.Office.Core;

namespace GBTHelper.Core
{
    internal static partial class WordBridge
    {
        private static string ReadPackage(dynamic doc)
        {
            string revision = PackageRevisionToken(doc);
            // Without a revision token, staleness can't be detected, so the package is fetched
            // directly and the cache is neither read nor updated.
            if (revision == null)
            {
                try { return Convert.ToString(doc.WordOpenXML); }
                catch (Exception ex)
                {
                    Diag.Log("WordBridge：读取文档包失败：" + ex.Message);
                    return null;
                }
            }
            // For example, "C:\a.docx@42" misses the cache as soon as either the path or the
            // revision changes.
            string expectedKey = PackageCacheIdentity(doc) + "@" + revision;
            if (string.Equals(expectedKey, _cachedPackageKey, StringComparison.Ordinal) &&
                _cachedPackage != null)
                return _cachedPackage;
            string snapshot;
            try
            {
                snapshot = Convert.ToString(doc.WordOpenXML);
            }
            catch (Exception ex)
            {
                Diag.Log("WordBridge：读取文档包失败：" + ex.Message);
                return null;
            }
            // A null or empty snapshot returns null and leaves the previous cache entry in place.
            if (String.IsNullOrEmpty(snapshot)) return null;
            _cachedPackageKey = expectedKey;
            _cachedPackage = snapshot;
            // Parts parsed from the previous snapshot no longer match it, so they are discarded.
            _cachedParts = null;
            return snapshot;
        }

        private static Dictionary<string, string> PackageParts(string wox)
        {
            if (string.IsNullOrEmpty(wox))
                return new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            // Reference equality keeps this check cheap; a new snapshot string with identical
            // content is still parsed again.
            if (ReferenceEquals(_cachedPartsSource, wox) && _cachedParts != null)
                return _cachedParts;
            var parts = ParseWordOpenXmlParts(wox);
            _cachedPartsSource = wox;
            _cachedParts = parts;
            return parts;
        }

        private static string PackageCacheIdentity(dynamic doc)
        {
            try
            {
                string path = Convert.ToString(doc.FullName);
                if (!String.IsNullOrEmpty(path)) return path;
            }
            catch (Exception ex)
            {
                Diag.Log("静默忽略 [WordBridge.cs:6005 未命名文档读不到 FullName]：" + ex.Message);
            }
            // The prefix keeps a hash-based identity distinct from a file path.
            return "obj#" + doc.GetHashCode();
        }

        internal static void InvalidatePackageCache()
        {
            // _cachedParts is left alone; PackageParts compares string references, so a fresh
            // snapshot still forces a reparse.
            _cachedPackageKey = null;
            _cachedPackage = null;
        }

        private static bool CoverHasHeaderFooterReferences(dynamic doc)
        {
            try
            {
                string wox = ReadPackage(doc);
                if (String.IsNullOrEmpty(wox)) return false;
                // The whole document.xml part is searched, not just one section element.
                string sectPr = GetPart(PackageParts(wox), "word/document.xml");
                if (String.IsNullOrEmpty(sectPr)) return false;
                foreach (Match m in SectPrRegex.Matches(sectPr))
                {
                    // A match needs both the cover page-margin marker and either a header/footer
                    // reference or a title-page flag in the same section; any exception yields
                    // false.
                    if (CoverPgMarMarker.IsMatch(m.Value) &&
                        (HdrFtrRefRegex.IsMatch(m.Value) ||
                         TitlePgRegex.IsMatch(m.Value)))
                        return true;
                }
            }
            catch (Exception ex) { Diag.Log("WordBridge：判断封面引用失败：" + ex.Message); }
            return false;
        }

        // === 私有辅助方法 ===

        /// <summary>
        /// 把 Word WordprocessingML 平面包解析为 part-name → XML 的字典。key 是规范化的 OOXML package part name，
        /// value 是 part 的原始文本内容。
        /// </summary>
        private static Dictionary<string, string> ParseWordOpenXmlParts(string wox)
        {
            var parts = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            if (string.IsNullOrEmpty(wox))
                return parts;
            // Singleline lets the lazy body group span newlines and stop at the first closing tag,
            // so each part matches separately.
            foreach (Match m in Regex.Matches(wox,
                @"<pkg:part\b[^>]*\bpkg:name=""([^""]+)""[^>]*>(.*?)</pkg:part>",
                RegexOptions.Singleline))
            {
                string name = NormalizePartName(m.Groups[1].Value);
                // Duplicate names keep their first occurrence, and names that normalize to empty
                // are skipped.
                if (name.Length > 0 && !parts.ContainsKey(name))
                    parts[name] = m.Groups[2].Value;
            }
            return parts;
        }

        private static string GetPart(Dictionary<string, string> parts, string name)
        {
            if (parts == null || parts.Count == 0)
                return null;
            // The name is normalized exactly as the keys were; an empty dictionary or a missing
            // part gives null.
            string key = NormalizePartName(name);
            string value;
            return parts.TryGetValue(key, out value) ? value : null;
        }

        // Raw-part I/O centralized in ZipParts.
        private static string ReadArchiveEntry(ZipArchiveEntry entry) => ZipParts.Read(entry, null);
        private static void WriteArchiveEntry(ZipArchive archive, ZipArchiveEntry entry, string content) => ZipParts.Write(archive, entry, content);

    }
}
