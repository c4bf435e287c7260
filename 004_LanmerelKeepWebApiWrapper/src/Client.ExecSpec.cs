/*
 * Manages FitScript exec specs under a folder: listing and creation resolve the folder's single
 * "FitScriptExecSpecs" link for the shared Get and Post helpers, while update and delete pass the
 * spec itself to Put and Delete.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Lanmerel.Keep.WebApi.Model;
using Flurl;
using Flurl.Http;

namespace Lanmerel.Keep.WebApi.Wrapper
{
    public partial class Client
    {
        public async Task<IEnumerable<FitScriptExecSpecInfo>> GetFitScriptExecSpecsAsync(FolderInfo folder)
        {
            return await
                Get<IEnumerable<FitScriptExecSpecInfo>>(folder.Href,
                    folder.Links.Single(l => l.Relation == "FitScriptExecSpecs"));
        }

        public async Task<FitScriptExecSpecInfo> AddFitScriptExecSpecAsync(FolderInfo folder, FitScriptExecSpecInfo item)
        {
            return await
                Post(item, folder.Href,
                    folder.Links.Single(l => l.Relation == "FitScriptExecSpecs"));
        }

        public async Task UpdateFitScriptExecSpecAsync(FitScriptExecSpecInfo item)
        {
            await Put(item);
        }

        public async Task DeleteFitScriptExecSpecAsync(FitScriptExecSpecInfo item)
        {
            await Delete(item);
        }

        public async Task IncrementExecutionCount(FitScriptExecSpecInfo item)
        {
            try
            {
                // The URL is the spec's Href plus its one "IncrementCount" link, and the PUT body
                // is an empty JSON object; Single throws if that link is absent or repeated.
                await BaseAddress.AppendPathSegments(item.Href, item.Links.Single(x => x.Relation == "IncrementCount")).WithClient(FlurlClient).PutJsonAsync(new { });
            }
            catch (FlurlHttpException ex )
            {
                // HTTP failures are rethrown as FailedOutcomeException tagged with this method's
                // name, as in the other direct Flurl calls.
                throw new FailedOutcomeException(ex, null, nameof(IncrementExecutionCount));
            }
        }
    }
}
