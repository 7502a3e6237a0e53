/*
 * Loads an HTML page, finds the element whose id is "data" and deserializes its inner HTML as JSON
 * into a WebPortalAuthResult; a page without that element gives null.
 */
using HtmlAgilityPack;
using Newtonsoft.Json;

namespace MdsRequests.Auth
{
    public static class HtmlExtractor
    {
        public static WebPortalAuthResult? ExtractAuthResultFromHtml(string inputHtml)
        {
            HtmlDocument doc = new HtmlDocument();
            doc.LoadHtml(inputHtml);
            var node = doc.GetElementbyId("data");
            if (node == null)
            {
                return null;
            }
            else
            {
                return JsonConvert.DeserializeObject<WebPortalAuthResult>(node.InnerHtml);
            }
        }
    }
}
