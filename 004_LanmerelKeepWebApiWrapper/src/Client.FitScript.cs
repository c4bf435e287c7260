/*
 * Lists, creates, updates and deletes FitScripts; listing and creation go through the folder's
 * "FitScripts" link, while update and delete go through the script object itself.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Lanmerel.Keep.WebApi.Model;

namespace Lanmerel.Keep.WebApi.Wrapper
{
    public partial class Client
    {
        public async Task<IEnumerable<FitScriptInfo>> GetFitScriptsAsync(FolderInfo folder)
        {
            return await
                Get<IEnumerable<FitScriptInfo>>(folder.Href,
                    folder.Links.Single(l => l.Relation == "FitScripts"));
        }

        /// <summary>
        /// Single throws when the folder lacks exactly one "FitScripts" link, and it runs before
        /// Post is called, so no request is sent in that case.
        /// </summary>
        public async Task<FitScriptInfo> AddFitScriptAsync(FolderInfo folder, FitScriptInfo item)
        {
            return await
                Post(item, folder.Href,
                    folder.Links.Single(l => l.Relation == "FitScripts"));
        }

        public async Task UpdateFitScriptAsync(FitScriptInfo item)
        {
            await Put(item);
        }

        public async Task DeleteFitScriptAsync(FitScriptInfo item)
        {
            await Delete(item);
        }
    }
}
