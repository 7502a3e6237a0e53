using System.Collections.Generic;
using System.Threading.Tasks;

namespace Aws
{
    /// <summary>Reads and writes data models kept as JSON files in an S3 bucket.</summary>
    public interface IS3DataFileClient<T> where T : class
    {
        Task UploadDataModelAsJsonAsync(string key, T dataModel);

        /// <summary>
        /// The implementation returns null for a missing key rather than throwing.
        /// </summary>
        Task<T> GetJsonFileAsDataModelAync(string key);

        Task<List<string>> GetAllObjectKeysAsync(string prefix);
    }
}
