/*
 * Resolves the per-user data root once and caches it, falling back to the temp folder when it
 * can't be created. The templates, config and export folders and any other sub-path are all built
 * on top of that root.
 */
using System;
using System.IO;

namespace GBTHelper.Core
{
    /// <summary>
    /// 外置资源路径。模板、配置与导出文件放在 %LOCALAPPDATA%\GBTHelper，无法创建时退到临时目录。
    /// </summary>
    internal static class AppPaths
    {
        /// <summary>
        /// Null until Root is first read; after that it holds the cached result.
        /// </summary>
        private static string _root;

        public static string Root
        {
            get
            {
                if (_root != null)
                {
                    return _root;
                }
                _root = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "GBTHelper");
                try
                {
                    Directory.CreateDirectory(_root);
                }
                catch
                {
                    // If the temp folder can't be created either, its path is still cached and
                    // returned, and the failure is only logged.
                    _root = Path.Combine(Path.GetTempPath(), "GBTHelper");
                    try { Directory.CreateDirectory(_root); } catch (Exception e) { Diag.Log("静默忽略 [AppPaths.cs:39 Directory.CreateDirectory(_root) 失败]：" + e.Message); }
                }
                return _root;
            }
        }

        /// <summary>
        /// Each read re-checks the folder, so one deleted while the app runs is created again on
        /// next use.
        /// </summary>
        public static string TemplateDir { get { return EnsureDir(Path.Combine(Root, "templates")); } }
        public static string ConfigDir { get { return EnsureDir(Path.Combine(Root, "config")); } }
        public static string ExportDir { get { return EnsureDir(Path.Combine(Root, "export")); } }

        /// <summary>
        /// Appends the parts to Root in order. For example, Join("a", "b") gives Root\a\b, and no
        /// parts gives Root itself.
        /// </summary>
        public static string Join(params string[] parts)
        {
            string p = Root;
            foreach (string x in parts)
            {
                p = Path.Combine(p, x);
            }
            return p;
        }

        private static string EnsureDir(string path)
        {
            // The path is returned even if creation failed.
            try { if (!Directory.Exists(path)) Directory.CreateDirectory(path); } catch (Exception e) { Diag.Log("静默忽略 [AppPaths.cs:82 忽略：调用方会在写入失败时给出提示]：" + e.Message); }
            return path;
        }
    }
}
