/*
 * Defines one seed template record: its lookup key, display name, .dotx file name, description and
 * suggested issuer text.
 */
namespace GBTHelper.Core
{
    internal sealed class TemplateInfo
    {
        public string Key = string.Empty;
        public string DisplayName = string.Empty;
        public string FileName = string.Empty;      // dotx 文件名
        public string Description = string.Empty;
        public string IssuerHint = string.Empty;
    }
}
