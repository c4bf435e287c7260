/*
 * Resolves a mobile app through a folder: the app is visible when it sits in that folder or in one
 * of its parent folders, checked with the "Read" permission. One method returns the platform apps
 * linked to it by a "MobileApp" relation. The other relinks a given platform app to it and adds
 * that platform app in the mobile app's folder.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using MongoDB.Bson;
using MongoDB.Driver;
using MongoDB.Driver.Linq;
using Lanmerel.Keep.WebApi.Model;
using Newtonsoft.Json;

using System.Collections;
using System.Linq.Expressions;


namespace Lanmerel.Keep.DomainModel {
    public partial class Repository : IRepository {

        #region Mobile Apps

        /// <summary>
        /// Gets the platform apps linked to a mobile app that is visible from my folder.
        /// </summary>
        public async Task<IEnumerable<MobilePlatformApp>> GetMobileAppsFromMyFolder(string folderId, string mobileAppId) {

            var inInstance = await QueryFor<Folder>().SingleOrDefaultAsync(f => f.Id == folderId.AsObjectId());

            // InFolderId is nullable, so the parent folder ids are cast to ObjectId? to be
            // compared with it.
            var mobileApp = await SingleByPredicateAsync<MobileApp>(x => x.Id == mobileAppId.AsObjectId()
                && (x.InFolderId == inInstance.Id || inInstance.ParentFolderIds.Cast<ObjectId?>().Contains(x.InFolderId)), "Read");

            return await SecureQueryFor<MobilePlatformApp>(x => x.ObjectLinks.Any(l => l.LinkedObjectId == mobileApp.Id && l.Relation == "MobileApp"), "Read");
        }        

        public async Task<Tuple<MobileApp, MobilePlatformApp>> AssignMobileAppToMyFolder(string folderId, string id, MobilePlatformApp app) {

            var inInstance = await QueryFor<Folder>().SingleOrDefaultAsync(f => f.Id == folderId.AsObjectId());

            var mobileApp = await SingleByPredicateAsync<MobileApp>(x => x.Id == id.AsObjectId()
                && (x.InFolderId == inInstance.Id || inInstance.ParentFolderIds.Cast<ObjectId?>().Contains(x.InFolderId)), "Read");
            // The platform app takes the mobile app's folder, so both are stored in the same
            // folder.
            app.InFolderId = mobileApp.InFolderId;

            //we want only 1 platform so we will move them to the new mobile app
            app.ObjectLinks = app.ObjectLinks.Where(x => x.Relation != "MobileApp").Concat(new ObjectLink[] { mobileApp.AsObjectLink("MobileApp") }).ToArray();

            // Without a folder there is no target to add into, so the call throws MissingFolder
            // and nothing is added.
            if (mobileApp.InFolderId != null) {
                await AddAsync(app, mobileApp.InFolderId.Value);

                // Both objects are returned so the caller gets the resolved mobile app together
                // with the relinked platform app.
                return new Tuple<MobileApp, MobilePlatformApp>(mobileApp, app);
            } else {
                throw new KeepException(KeepExceptionMessages.MissingFolder, "Unable to find FolderId in the Mobile App");
            }

        }
        #endregion
    }
}
