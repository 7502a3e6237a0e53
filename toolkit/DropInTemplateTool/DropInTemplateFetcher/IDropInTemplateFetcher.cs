/*
 * Fetches drop-in templates: the list of their metadata, and the raw HTTP response for one
 * template's download URL.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using RestSharp;

namespace DropInTemplateTool.DropInTemplateFetcher
{
    public interface IDropInTemplateFetcher
    {
        Task<List<DropInTemplateMetadata>> GetDropInTemplateMetadatasAsync();

        Task<IRestResponse> GetDropInTemplateResponseAsync(string downloadUrl);
    }
}
