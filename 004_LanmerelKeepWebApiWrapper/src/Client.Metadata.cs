using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Flurl;
using Flurl.Http;
using Lanmerel.Keep.WebApi.Model;

namespace Lanmerel.Keep.WebApi.Wrapper
{
    public partial class Client
    {
        #region Metadata

        /// <summary>
        /// Metadata travels as BSON bytes (a JSON Base64 string) under {Href}/meta/{application}.
        /// No metadata for the application answers 404, which throws FailedOutcomeException.
        /// </summary>
        public async Task<T> GetMetadataAsync<T>(BaseInfo baseInfo, string application)
        {
            return (await Get<byte[]>(baseInfo.Href, "meta", application)).FromBson<T>();
        }

        public async Task<T> GetMetadataAnonymousTypeAsync<T>(BaseInfo baseInfo, string application, T type)
        {
            return (await Get<byte[]>(baseInfo.Href, "meta", application)).FromBsonAnonymousType(type);
        }

        /// <summary>
        /// publishUpdateEvents is accepted for the callers that pass it; the server's meta route
        /// does not read it, so it is not sent.
        /// </summary>
        public async Task SetMetadataAsync(BaseInfo baseInfo, string application, object values, bool publishUpdateEvents = false)
        {
            await Put(values.ToBson(), baseInfo.Href, "meta", application);
        }

        public async Task RemoveMetadataAsync(BaseInfo baseInfo, string application)
        {
            await Delete(baseInfo.Href, "meta", application);
        }

        #endregion

        #region Apps

        public async Task<IEnumerable<AppInfo>> GetAppsAsync(FolderInfo folder)
        {
            return await Get<IEnumerable<AppInfo>>(folder.Href, folder.Links.Single(x => x.Relation == "Apps"));
        }

        /// <summary>
        /// An app the folder does not hold answers 404, which throws FailedOutcomeException.
        /// </summary>
        public async Task<AppInfo> GetAppByApiKeyAsync(FolderInfo folder, string apiKey)
        {
            return await GetWithParams<AppInfo>(new { apiKey }, folder.Href, folder.Links.Single(x => x.Relation == "Apps"));
        }

        public async Task<AppInfo> AddAppAsync(FolderInfo folder, AppInfo app)
        {
            return await Post(app, folder.Href, folder.Links.Single(x => x.Relation == "Apps"));
        }

        #endregion

        #region Badge Types

        public async Task<IEnumerable<BadgeTypeInfo>> GetBadgeTypesAsync(FolderInfo folder)
        {
            return await Get<IEnumerable<BadgeTypeInfo>>(folder.Href, folder.Links.Single(x => x.Relation == "BadgeTypes"));
        }

        public async Task<BadgeTypeInfo> AddBadgeTypeAsync(FolderInfo folder, BadgeTypeInfo item)
        {
            return await Post(item, folder.Href, folder.Links.Single(x => x.Relation == "BadgeTypes"));
        }

        public async Task UpdateBadgeTypeAsync(BadgeTypeInfo item)
        {
            await Put(item);
        }

        public async Task DeleteBadgeTypeAsync(BadgeTypeInfo item)
        {
            await Delete(item);
        }

        public async Task<IEnumerable<BadgeTypeFieldInfo>> GetBadgeTypeFieldsAsync(BadgeTypeInfo badgeType)
        {
            return await Get<IEnumerable<BadgeTypeFieldInfo>>(badgeType.Href, badgeType.Links.Single(x => x.Relation == "Fields"));
        }

        public async Task<T> AddBadgeTypeFieldAsync<T>(BadgeTypeInfo badgeType, T field) where T : BadgeTypeFieldInfo
        {
            return await Post(field, badgeType.Href, badgeType.Links.Single(x => x.Relation == "Fields"));
        }

        public async Task UpdateBadgeTypeFieldAsync(BadgeTypeFieldInfo field)
        {
            await Put(field);
        }

        public async Task DeleteBadgeTypeFieldAsync(BadgeTypeFieldInfo field)
        {
            await Delete(field);
        }

        #endregion

        #region Engage IP Gateways

        public async Task<IEnumerable<EngageIpGatewayInfo>> GetEngageIpGatewayAsync(FolderInfo folder)
        {
            return await Get<IEnumerable<EngageIpGatewayInfo>>(folder.Href, folder.Links.Single(x => x.Relation == "EngageIpGateways"));
        }

        public async Task<EngageIpGatewayInfo> AddEngageIpGatewayAsync(FolderInfo folder, EngageIpGatewayInfo item)
        {
            return await Post(item, folder.Href, folder.Links.Single(x => x.Relation == "EngageIpGateways"));
        }

        public async Task UpdateEngageIpGatewayAsync(EngageIpGatewayInfo item)
        {
            await Put(item);
        }

        public async Task DeleteEngageIpGatewayAsync(EngageIpGatewayInfo item)
        {
            await Delete(item);
        }

        public async Task<IEnumerable<EngageFirmwareSpec>> GetEngageFirmwareSpecAsync(FolderInfo folder, string deviceType)
        {
            return await Get<IEnumerable<EngageFirmwareSpec>>(folder.Href, folder.Links.Single(x => x.Relation == "EngageFirmwareSpecs"), deviceType);
        }

        /// <summary>
        /// Index picks the holiday slot on the reader, as the schedule calls do; the updated
        /// reader is returned.
        /// </summary>
        public async Task<EngageReaderInfo> UpdateEngageReaderHolidayAsync(EngageReaderInfo reader, int index, EngageReaderHolidayItem holidayItem)
        {
            try
            {
                return await BaseAddress
                    .AppendPathSegments(reader.Href)
                    .AppendPathSegment(reader.Links.Single(x => x.Relation == "EngageReaderHolidays"), false)
                    .AppendPathSegment(index, false)
                    .WithClient(FlurlClient)
                    .PutJsonAsync(holidayItem)
                    .ReceiveJson<EngageReaderInfo>()
                    ;
            }
            catch (FlurlHttpException ex)
            {
                throw new FailedOutcomeException(ex, null, nameof(UpdateEngageReaderHolidayAsync));
            }
        }

        public async Task DeleteEngageReaderHolidayAsync(EngageReaderInfo reader, int index)
        {
            try
            {
                await BaseAddress
                    .AppendPathSegments(reader.Href)
                    .AppendPathSegment(reader.Links.Single(x => x.Relation == "EngageReaderHolidays"), false)
                    .AppendPathSegment(index, false)
                    .WithClient(FlurlClient)
                    .DeleteAsync()
                    ;
            }
            catch (FlurlHttpException ex)
            {
                throw new FailedOutcomeException(ex, null, nameof(DeleteEngageReaderHolidayAsync));
            }
        }

        #endregion

        #region Common Name and Active Ports

        /// <summary>
        /// Renames any object; the body is the bare name as a JSON string.
        /// </summary>
        public async Task SetCommonName(BaseInfo item, string commonName)
        {
            await Put(commonName, item.Href, "commonname");
        }

        public async Task SetActivePortAsync(ControllerInfo controller, ActivePortItem activePort)
        {
            await Put(activePort, controller.Href, controller.Links.Single(x => x.Relation == "ActivePorts"));
        }

        #endregion
    }
}
