/*
 * Maps a page-kind key to the Chinese caption for its delete-page command, giving one label per
 * known kind and a generic label otherwise.
 */
using System;
using System.Runtime.InteropServices;
using Microsoft.Office.Core;
using Microsoft.Office.Tools.Ribbon;
using Word = Microsoft.Office.Interop.Word;
using GBTHelper.Ui;

namespace GBTHelper
{
    public partial class GBTHelperRibbon : Microsoft.Office.Core.IRibbonExtensibility
    {
        private static string DeletePageKindLabel(string kind)
        {
            // Null becomes empty, and the key is trimmed and lower-cased, so " TOC " matches
            // "toc"; null, empty or unknown keys get the generic label.
            switch ((kind ?? string.Empty).Trim().ToLowerInvariant())
            {
                case "toc":
                    return "删除目次页";
                case "foreword":
                    return "删除前言页";
                case "intro":
                    return "删除引言页";
                case "annex":
                    return "删除附录页";
                case "bibliography":
                    return "删除参考文献页";
                case "index":
                    return "删除索引页";
                default:
                    return "删除页面";
            }
        }
    }
}
