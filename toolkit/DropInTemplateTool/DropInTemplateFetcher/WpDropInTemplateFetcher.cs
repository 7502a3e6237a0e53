/*
 * Fetches drop-in templates over HTTP with RestSharp, and every request sends the JWT given to the
 * constructor as a bearer token. The metadata list is requested from one fixed URL. An
 * unsuccessful response throws with the response attached, and a successful body is deserialized
 * from JSON into metadata objects. Template files go through the same request method, which
 * returns the raw response without checking it, so the caller must test IsSuccessful.
 */
using System.Collections.Generic;
using System.Configuration;
using System.Threading.Tasks;
using Newtonsoft.Json;
using RestSharp;
using ToolkitUtilities.Exceptions;
using ToolkitUtilities.Exceptions.ToolkitErrorCodeExceptions;

namespace DropInTemplateTool.DropInTemplateFetcher
{
    /// <summary>
    /// The drop-in templates of the web portal (WP): their metadata list, and each template's file by its download URL.
    /// </summary>
    public class WpDropInTemplateFetcher : IDropInTemplateFetcher
    {
        /// <summary>
        /// Read once, when the class is first used; without the app setting, a built-in default URL
        /// is used.
        /// </summary>
        private static readonly string DropInTemplatesUrl =
            ConfigurationManager.AppSettings["drop_in_templates_url"] ?? "https://app.modelvendor.example/drop-in-templates";

        private readonly string jwt;

        public WpDropInTemplateFetcher(string jwt)
        {
            this.jwt = jwt;
        }

        public async Task<List<DropInTemplateMetadata>> GetDropInTemplateMetadatasAsync()
        {
            var response = await GetDropInTemplateResponseAsync(DropInTemplatesUrl);
            if (!response.IsSuccessful)
            {
                throw new BaseWpErrorException("Error:" + ToolkitErrorCodeExceptionHelper.CommonSupportMessage, response);
            }

            return JsonConvert.DeserializeObject<List<DropInTemplateMetadata>>(response.Content);
        }

        public async Task<IRestResponse> GetDropInTemplateResponseAsync(string downloadUrl)
        {
            var request = new RestRequest(downloadUrl, Method.GET);
            request.AddHeader("Authorization", "Bearer " + jwt);
            return await new RestClient().ExecuteTaskAsync(request);
        }
    }
}
