/*
 * Fetches paged JSON lists from a remote web service whose URL and basic-auth credentials come
 * from a settings object stored in Amazon S3. GetEngageWebData loads those settings and requests
 * the path built from its segments. It then follows the next link in the X-Pagination header page
 * by page, gathering every page's items into one list. The settings are read from S3 again on each
 * call.
 */
using Amazon.S3;
using Amazon.S3.Model;
using Amazon.S3.Util;
using Lanmerel.Keep.WebApi.EngageModel;
using Flurl;
using Flurl.Http;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;

namespace Lanmerel.Keep.WebApi.Helpers
{
    public static class EngageHelpers
    {
        /// <summary>
        /// Reads a fixed settings object from a fixed bucket in us-east-1, buffers its stream in
        /// memory, and decodes it as UTF-8 JSON into the settings type.
        /// </summary>
        public static async Task<AllegionConfigSettings> GetAllegionConfigSettings()
        {
            using (var s3Client = new AmazonS3Client(Amazon.RegionEndpoint.USEast1))
            {
                var result = await s3Client.GetObjectAsync(new GetObjectRequest()
                {
                    BucketName = "lanmerelconfig",
                    Key = "allegionconfig.json"
                }
                );
                MemoryStream ms = new MemoryStream();

                result.ResponseStream.CopyTo(ms);
                return JsonConvert.DeserializeObject<AllegionConfigSettings>(Encoding.UTF8.GetString(ms.ToArray()));
            
            }
        } 
        public async static Task<IEnumerable<T>> GetEngageWebData<T>(params string[] segments)
        {
            var settings = await EngageHelpers.GetAllegionConfigSettings();

            // Each segment is appended as its own path part, and the first request asks for 500
            // items per page. Later pages use the next link exactly as the server gave it.
            var url = settings.AllegionEngageUrl.AppendPathSegments(segments).SetQueryParam("items", 500);

            var result = new List<T>();

            while (true)
            {
                var response = await url.WithBasicAuth(settings.Username, settings.Password).GetAsync();

                // A missing header yields a default pair whose Value is null, so paging becomes
                // null. More than one value under the header makes SingleOrDefault throw.
                var paging = response.Headers.SingleOrDefault(x => x.Key == "X-Pagination").Value?.SingleOrDefault();

                // A response without paging data has no next page: it ends the loop after its body
                // is read, so that page's items are still added.
                var pagingData = paging == null ? null : JsonConvert.DeserializeAnonymousType(paging, new
                {
                    totalItems = 0,
                    PagingLinks = new[] { new { Href = "", Rel = "" } },
                    firstPage = 0,
                    page = 0,
                    previousPage = 0,
                    lastPage = 0
                });

                var nextPageHref = pagingData?.PagingLinks.SingleOrDefault(x => x.Rel == "next")?.Href;

                var apiResult = JsonConvert.DeserializeObject<IEnumerable<T>>(await response.Content.ReadAsStringAsync());
                result.AddRange(apiResult);
                // The loop ends on an empty page or when there is no next link. For example, 1200
                // items at 500 per page take three requests (500, 500 and 200) if the server links
                // each page to the next.
                if (!apiResult.Any() || string.IsNullOrEmpty(nextPageHref)) break;
                url = new Url(nextPageHref);
            }

            return result;
        }
    }
}
