/*
 * Stores Model records, with single and bulk upserts, deletion of all models, and the time of the
 * last full update.
 */
using System;
using System.Collections.Generic;

namespace ToolkitStorage
{
   public interface IModelRepository
   {
      void UpsertModel(Model model);

      IEnumerable<Model> GetAllModels();

      void DeleteAllModels();

      DateTimeOffset? GetLastFullUpdateTimestamp();

      void SetLastFullUpdateTimestamp(DateTimeOffset timestamp);

      void UpsertModels(IEnumerable<Model> models);
   }
}
