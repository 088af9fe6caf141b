/*
 * Holds the change-marking settings as static state, read lazily from an ini-style file in the
 * config directory and written back by Save. Each public property calls Ensure first, so the file
 * is read at most once per process; after that, reads and writes only touch the fields. The color
 * setting is an index into a fixed palette and is clamped to the palette bounds wherever it is
 * set. The derived properties look up that entry's name, hex string or packed color value.
 */
using System;
using System.IO;
using System.Text;

namespace GBTHelper.Core
{
    internal static class MarkOptions
    {
        private const string FileName = "mark.ini";

        /// <summary>
        /// Defaults to true; only an explicit 0 or false in the file turns it off.
        /// </summary>
        private static bool _enabled = true;
        private static bool _loaded;

        private static int _colorIndex;

        /// <summary>
        /// Defaults to false; only an explicit 1 or true in the file turns it on.
        /// </summary>
        private static bool _markFormatOnly;

        public static bool Enabled
        {
            get { Ensure(); return _enabled; }
            set { Ensure(); _enabled = value; }
        }

        public static int ColorIndex
        {
            get { Ensure(); return _colorIndex; }
            // Out-of-range values are clamped, so -3 becomes 0 and 9 becomes the last index, 4.
            set { Ensure(); _colorIndex = Math.Max(0, Math.Min(Palette.Length - 1, value)); }
        }

        public static bool MarkFormatOnly
        {
            get { Ensure(); return _markFormatOnly; }
            set { Ensure(); _markFormatOnly = value; }
        }

        private static readonly MarkColor[] Palette =
        {
            new MarkColor("蓝",   "0070C0"),
            new MarkColor("红",   "C00000"),
            new MarkColor("绿",   "107C41"),
            new MarkColor("紫",   "7030A0"),
            new MarkColor("浅蓝", "ADD8E6"),
        };

        /// <summary>
        /// WordColor packs the RRGGBB hex string with red in the low byte, so hex AABBCC becomes
        /// 0xCCBBAA.
        /// </summary>
        internal sealed class MarkColor { public string Name; public int WordColor; public string Hex;
            public MarkColor(string name, string hex) { Name = name; Hex = hex;
                int r = System.Convert.ToInt32(hex.Substring(0, 2), 16), g = System.Convert.ToInt32(hex.Substring(2, 2), 16), b = System.Convert.ToInt32(hex.Substring(4, 2), 16);
                WordColor = (b << 16) | (g << 8) | r; } }

        public static string[] ColorNames
        {
            get
            {
                var names = new string[Palette.Length];
                for (int i = 0; i < Palette.Length; i++) names[i] = Palette[i].Name;
                return names;
            }
        }

        public static int WordColor { get { return Palette[ColorIndex].WordColor; } }

        public static string CurrentColorName { get { return Palette[ColorIndex].Name; } }

        /// <summary>
        /// Clamps the index the same way as ColorIndex, so -1 gives the first entry's hex and 99
        /// gives the last.
        /// </summary>
        public static string HexOf(int index)
        {
            int i = Math.Max(0, Math.Min(Palette.Length - 1, index));
            return Palette[i].Hex;
        }

        public static string FilePath { get { return Path.Combine(AppPaths.ConfigDir, FileName); } }

        private static void Ensure()
        {
            if (_loaded) return;
            Load();
        }

        private static void Load()
        {
            // Set before reading, so a missing or unreadable file is not retried later; on an
            // error the fields keep their defaults or whatever was parsed before it.
            _loaded = true;
            try
            {
                string path = FilePath;
                if (!File.Exists(path)) return;
                foreach (string raw in File.ReadAllLines(path, Encoding.UTF8))
                {
                    string line = raw == null ? string.Empty : raw.Trim();
                    if (line.Length == 0 || line.StartsWith("#", StringComparison.Ordinal)) continue;
                    int eq = line.IndexOf('=');
                    // Skips lines with no '=' and lines that start with '=', since their key would
                    // be empty.
                    if (eq <= 0) continue;
                    // Keys match case-insensitively, and a key repeated further down the file
                    // overrides earlier values.
                    string key = line.Substring(0, eq).Trim().ToLowerInvariant();
                    string val = line.Substring(eq + 1).Trim();
                    switch (key)
                    {
                        case "enabled": _enabled = val != "0" && !string.Equals(val, "false", StringComparison.OrdinalIgnoreCase); break;
                        case "color":
                            int idx;
                            // A numeric value is clamped, so color=9 selects index 4; any other
                            // value is matched against the palette names, and an unknown name
                            // leaves the index unchanged.
                            if (int.TryParse(val, out idx))
                                _colorIndex = Math.Max(0, Math.Min(Palette.Length - 1, idx));
                            else
                            {
                                for (int i = 0; i < Palette.Length; i++)
                                    if (string.Equals(Palette[i].Name, val, StringComparison.OrdinalIgnoreCase))
                                    { _colorIndex = i; break; }
                            }
                            break;
                        case "markformatonly": _markFormatOnly = val == "1" || string.Equals(val, "true", StringComparison.OrdinalIgnoreCase); break;
                    }
                }
            }
            catch (Exception ex)
            {
                Diag.Log("MarkOptions：读取设置失败，用默认值 —— " + ex.Message);
            }
        }

        /// <summary>
        /// Writes the current field values as UTF-8 without a BOM and creates the config directory
        /// if it is missing; on failure it returns false with the exception message instead of
        /// throwing.
        /// </summary>
        public static bool Save(out string error)
        {
            error = null;
            try
            {
                var sb = new StringBuilder();
                sb.Append("# GBTHelper 改动标记设置\r\n");
                sb.Append("# enabled        0/1  是否给插件改动过的地方染色\r\n");
                sb.Append("# color          0蓝 1红 2绿 3紫 4浅蓝\r\n");
                sb.Append("# markformatonly 0/1  只改了格式/样式的段落是否也整段染色\r\n");
                sb.Append("enabled=").Append(_enabled ? "1" : "0").Append("\r\n");
                sb.Append("color=").Append(_colorIndex).Append("\r\n");
                sb.Append("markformatonly=").Append(_markFormatOnly ? "1" : "0").Append("\r\n");
                Directory.CreateDirectory(AppPaths.ConfigDir);
                File.WriteAllText(FilePath, sb.ToString(), new UTF8Encoding(false));
                return true;
            }
            catch (Exception ex)
            {
                error = ex.Message;
                Diag.Log("MarkOptions：保存设置失败 —— " + ex.Message);
                return false;
            }
        }
    }
}
