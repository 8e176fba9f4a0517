using DalnoDex.Common.XamlConverter;
using System.Text.RegularExpressions;

namespace DalnoDex.Common.Utils
{
    public static class XamlUtil
    {
        public static string? ConvertFromHTML(string htmlString, bool asFlowDocument = true)
        {
            // Escapes bare ampersands that do not start an entity of 2–8 letters or digits, so the
            // converter gets well-formed markup.
            return HtmlToXamlConverter.ConvertHtmlToXaml(Regex.Replace(htmlString, @"(?!&#?[a-z0-9]{2,8};)&", "&amp;"), asFlowDocument); // これで直さないと ちゃんとデータが入らない。
        }
    }
}
