/*
 * Maps keep resources onto HTTP calls. Each request method joins BaseAddress with path segments,
 * sends through the shared FlurlClient, and rethrows any FlurlHttpException as
 * FailedOutcomeException. Most resource methods find their endpoint from the owner's Href plus the
 * single link whose Relation names the collection, then hand off to the Get, Post, Put or Delete
 * helpers. Updates and deletes of existing items address them by their own Href. Link lookups run
 * before the request is sent, so a missing or duplicated relation fails with an
 * InvalidOperationException from Single rather than a FailedOutcomeException.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using Flurl;
using Flurl.Http;
using Newtonsoft.Json;

namespace Lanmerel.Keep.WebApi.Wrapper
{
    public partial class Client
    {
        /// <summary>
        /// Sends value as a JSON PUT body and deserializes the response body into T. Use Put when
        /// the response body is not needed.
        /// </summary>
        public async Task<T> PutItem<T>(object value, params string[] uriSegments)
        {
            try
            {
                return await BaseAddress
                    .AppendPathSegments(uriSegments)
                    .WithClient(this.FlurlClient)
                    .PutJsonAsync(value)
                    .ReceiveJson<T>();
            }
            catch (FlurlHttpException httpException)
            {
                // Wrapping gives callers one exception type for HTTP failures such as non-success
                // status codes or timeouts. Any other exception passes through unchanged.
                throw new FailedOutcomeException(httpException);
            }
        }

        /// <summary>
        /// Same request as PutItem, but the response body is never read. When called with one
        /// argument on a Model.Item, overload resolution prefers the private Put&lt;T&gt;(T item),
        /// because its normal form beats this method's expanded params form.
        /// </summary>
        public async Task Put<T>(T value, params string[] uriSegments)
        {
            try
            {
                await BaseAddress.AppendPathSegments(uriSegments)
                    .WithClient(this.FlurlClient)
                    .PutJsonAsync(value);
            }
            catch (FlurlHttpException httpException)
            {
                throw new FailedOutcomeException(httpException);
            }
        }

        /// <summary>
        /// Puts a value, passing the given parameters as query parameters to the server.
        /// </summary>
        public async Task PutWithParams<T>(T value, object parameters, params string[] uriSegments)
        {
            try
            {
                await BaseAddress.AppendPathSegments(uriSegments)
                    .SetQueryParams(parameters)
                    .WithClient(this.FlurlClient)
                    .PutJsonAsync(value);
            }
            catch (FlurlHttpException httpException)
            {
                throw new FailedOutcomeException(httpException);
            }
        }

        /// <summary>
        /// Addresses the item by its own Href, so the item needs a populated Href. The Update
        /// methods that pass only the item end up here.
        /// </summary>
        private async Task Put<T>(T item)
            where T : Model.Item
        {
            try
            {
                await BaseAddress
                    .AppendPathSegment(item.Href)
                    .WithClient(this.FlurlClient)
                    .PutJsonAsync(item);
            }
            catch (FlurlHttpException httpException)
            {
                throw new FailedOutcomeException(httpException);
            }
        }

        /// <summary>
        /// Deletes the resource at item.Href without sending a request body.
        /// </summary>
        private async Task Delete<T>(T item)
            where T : Model.Item
        {
            try
            {
                await BaseAddress
                    .AppendPathSegment(item.Href)
                    .WithClient(this.FlurlClient)
                    .DeleteAsync();
            }
            catch (FlurlHttpException httpException)
            {
                throw new FailedOutcomeException(httpException);
            }
        }

        private async Task Delete(params string[] urlSegments)
        {
            try
            {
                await BaseAddress
                    .AppendPathSegments(urlSegments)
                    .WithClient(this.FlurlClient)
                    .DeleteAsync();
            }
            catch (FlurlHttpException httpException)
            {
                throw new FailedOutcomeException(httpException);
            }
        }

		/// <summary>
		/// Unlike the other Delete overloads, this one serializes item as a JSON body on the DELETE
		/// request.
		/// </summary>
		private async Task Delete(object item, params string[] urlSegments)
		{
			try
			{
				await BaseAddress
					.AppendPathSegments(urlSegments)
					.WithClient(this.FlurlClient)
					.SendJsonAsync(HttpMethod.Delete, item);
			}
			catch (FlurlHttpException httpException)
            {
				throw new FailedOutcomeException(httpException);
			}
        }

		/// <summary>
		/// POSTs data as JSON and never reads the response. ExecuteWithQueryParams does the same
		/// but also sets query parameters built from queryParams.
		/// </summary>
		private async Task Execute(object data, params string[] uriSegments)
        {
            try
            {
                await BaseAddress
                    .AppendPathSegments(uriSegments)
                    .WithClient(this.FlurlClient)
                    .PostJsonAsync(data);
            }
            catch (FlurlHttpException httpException)
            {
                throw new FailedOutcomeException(httpException);
            }
		}

		private async Task ExecuteWithQueryParams(object data, object queryParams, params string[] uriSegments)
		{
			try
			{
				await BaseAddress.AppendPathSegments(uriSegments)
					.SetQueryParams(queryParams)
					.WithClient(this.FlurlClient)
					.PostJsonAsync(data);
			}
			catch (FlurlHttpException httpException)
			{
				throw new FailedOutcomeException(httpException);
			}
		}

		#region Generics

		/// <summary>
		/// Reads the folder's generics collection, filtered by the typeName query parameter. Single
		/// throws if the folder has zero links, or more than one, with Relation "Generics". That
		/// exception is not a FlurlHttpException, so it escapes unwrapped even though it is inside
		/// the try.
		/// </summary>
		public async Task<IEnumerable<Model.GenericInfo>> GetGenericsAsync(Model.FolderInfo folder, string typeName)
        {
            try
            {
                return await this.BaseAddress
                    .AppendPathSegment(folder.Href)
                    .AppendPathSegment(folder.Links.Single(x => x.Relation == "Generics"))
                    .SetQueryParam("typeName", typeName)
                    .WithClient(this.FlurlClient)
                    .GetJsonAsync<IEnumerable<Model.GenericInfo>>();
            }
            catch (FlurlHttpException httpException)
            {
                throw new FailedOutcomeException(httpException);
            }
        }

        public async Task<IEnumerable<T>> GetGenericsAsync<T>(Model.FolderInfo folder, string typeName)
            where T : Model.GenericInfo
        {
            try
            {
                // Select is lazy, so To<T> runs for each element only when the caller enumerates
                // the result. That happens after this try block has exited, so conversion errors
                // surface at enumeration time and are not wrapped.
                return (await this.BaseAddress
                    .AppendPathSegment(folder.Href)
                    .AppendPathSegment(folder.Links.Single(x => x.Relation == "Generics"))
                    .SetQueryParam("typeName", typeName)
                    .WithClient(this.FlurlClient)
                    .GetJsonAsync<IEnumerable<Model.GenericInfo>>()).Select(x => x.To<T>());
            }
            catch (FlurlHttpException httpException)
            {
                throw new FailedOutcomeException(httpException);
            }
        }

        /// <summary>
        /// generic?.ToGeneric() passes a null generic on as null instead of throwing here. folder
        /// must still be non-null, because its Href and Links are read.
        /// </summary>
        public async Task<Model.GenericInfo> AddGenericAsync(Model.FolderInfo folder, Model.GenericInfo generic)
        {
            return await this.Post(generic?.ToGeneric(), folder.Href, folder.Links.Single(x => x.Relation == "Generics"));
        }

        public async Task DeleteGenericAsync(Model.GenericInfo generic)
        {
            await this.Delete(generic);
        }

        /// <summary>
        /// Unlike the other updates, this one converts the item with ToGeneric before sending. It
        /// also always adds the bypassEventHistory query parameter, even when the value is false.
        /// </summary>
        public async Task UpdateGenericAsync(Model.GenericInfo generic, bool bypassEventHistory = false)
        {
            // This runs before the try block, so any exception from the conversion, including one
            // from a null generic, is thrown directly and not as FailedOutcomeException.
            var convertedGeneric = generic.ToGeneric();

            try
            {
                await BaseAddress.AppendPathSegments(generic.Href)
                    .SetQueryParam("bypassEventHistory", bypassEventHistory)
                    .WithClient(this.FlurlClient)
                    .PutJsonAsync(convertedGeneric);
            }
            catch (FlurlHttpException httpException)
            {
                throw new FailedOutcomeException(httpException);
            }
        }

        /// <summary>
        /// Used to get a strongly-typed version of generic.Values
        /// </summary>
        public T GenericAs<T>(Model.GenericInfo generic)
            where T : class, new()
        {
            // A null generic, null Values or "" each return null, the default of a reference type,
            // without calling the deserializer. Otherwise Values is parsed as JSON into a new T.
            if (string.IsNullOrEmpty(generic?.Values))
            {
                return default;
            }

            return JsonConvert.DeserializeObject<T>(generic.Values);
        }

        #endregion

        #region Groups

        /// <summary>
        /// Posts the group to the folder's Groups link and returns the deserialized response.
        /// </summary>
        public async Task<Model.GroupInfo> AddGroupAsync(Model.FolderInfo folder, Model.GroupInfo group)
        {
            return await this.Post(group, folder.Href, folder.Links.Single(x => x.Relation == "Groups"));
        }

        public async Task DeleteGroupAsync(Model.GroupInfo group)
        {
            await this.Delete(group);
        }

        /// <summary>
        /// The single-argument Put resolves to the private overload, so the PUT goes to group.Href.
        /// </summary>
        public async Task UpdateGroupAsync(Model.GroupInfo group)
        {
            await this.Put(group);
        }

        public async Task<IEnumerable<Model.GroupInfo>> GetGroupsAsync(Model.FolderInfo folder)
        {
            return await this.Get<IEnumerable<Model.GroupInfo>>(folder.Href, folder.Links.Single(x => x.Relation == "Groups"));
        }

        /// <summary>
        /// Users are read through a link on the group itself, not through the folder.
        /// </summary>
        public async Task<IEnumerable<Model.UserInfo>> GetUsersInGroupAsync(Model.GroupInfo group)
        {
            return await this.Get<IEnumerable<Model.UserInfo>>(group.Href, group.Links.Single(x => x.Relation == "Users"));
        }
        #endregion

        #region Triggers

        /// <summary>
        /// Triggers and procedures hang off a controller's links, not a folder's. Adding, updating
        /// and deleting them follows the same pattern as groups.
        /// </summary>
        public async Task<IEnumerable<Model.HgTriggerInfo>> GetTriggersForControllerAsync(Model.ControllerInfo controller)
        {
            return await this.Get<IEnumerable<Model.HgTriggerInfo>>(controller.Href, controller.Links.Single(x => x.Relation == "Triggers"));
        }

        public async Task<Model.HgTriggerInfo> AddTriggerToControllerAsync(Model.ControllerInfo controller, Model.HgTriggerInfo trigger)
        {
            return await this.Post(trigger, controller.Href, controller.Links.Single(x => x.Relation == "Triggers"));
        }

        public async Task UpdateTriggerAsync(Model.HgTriggerInfo trigger)
        {
            await this.Put(trigger);
        }

        public async Task DeleteTriggerAsync(Model.HgTriggerInfo trigger)
        {
            await this.Delete(trigger);
        }

		#endregion

		#region Procedures

		public async Task<IEnumerable<Model.HgProcedureInfo>> GetProceduresForControllerAsync(Model.ControllerInfo controller)
		{
			return await this.Get<IEnumerable<Model.HgProcedureInfo>>(controller.Href, controller.Links.Single(x => x.Relation == "Procedures"));
		}

		public async Task<Model.HgProcedureInfo> AddProcedureToControllerAsync(Model.ControllerInfo controller, Model.HgProcedureInfo procedure)
		{
			return await this.Post(procedure, controller.Href, controller.Links.Single(x => x.Relation == "Procedures"));
		}

		public async Task UpdateProcedureAsync(Model.HgProcedureInfo procedure)
		{
			await this.Put(procedure);
		}

		public async Task DeleteProcedureAsync(Model.HgProcedureInfo procedure)
		{
			await this.Delete(procedure);
		}

		#endregion

		#region Holidays

		public async Task<IEnumerable<Model.HolidayDayInfo>> GetHolidayDaysAsync(Model.FolderInfo folder)
		{
			return await this.Get<IEnumerable<Model.HolidayDayInfo>>(folder.Href, folder.Links.Single(x => x.Relation == "HolidayDays"));
		}

		public async Task<Model.HolidayDayInfo> AddHolidayDayAsync(Model.FolderInfo folder, Model.HolidayDayInfo item)
		{
			return await this.Post(item, folder.Href, folder.Links.Single(x => x.Relation == "HolidayDays"));
		}

		/// <summary>
		/// Passes Href as an explicit segment to the public Put, which builds the same URL the
		/// private Put would build from item.Href.
		/// </summary>
		public async Task UpdateHolidayDayAsync(Model.HolidayDayInfo holidayDay)
		{
			await this.Put(holidayDay, holidayDay.Href);
		}

		public async Task DeleteHolidayDayAsync(Model.HolidayDayInfo holidayDay)
		{
			await this.Delete(holidayDay);
		}

		/// <summary>
		/// Subscribes the folder to a master holiday day. Only the master's Key is POSTed,
		/// serialized as a JSON string, to the HolidayDays link followed by "subscribe". Returns
		/// the holiday day read from the response.
		/// </summary>
		public async Task<Model.HolidayDayInfo> SubscribeToMasterHolidayDayAsync(Model.FolderInfo folder, Model.HolidayDayInfo masterHolidayDay)
		{
			// This check runs before any request. A null or empty Key throws ArgumentException,
			// which is not wrapped.
			if (string.IsNullOrEmpty(masterHolidayDay.Key))
				throw new ArgumentException("Missing Key for master holiday");
			try
			{
				return await BaseAddress.AppendPathSegments(folder.Href, folder.Links.Single(x => x.Relation == "HolidayDays"), "subscribe")
					.WithClient(this.FlurlClient)
					.PostJsonAsync(masterHolidayDay.Key).ReceiveJson<Model.HolidayDayInfo>();
			}
			catch (FlurlHttpException httpException)
			{
				throw new FailedOutcomeException(httpException);
			}
		}

		/// <summary>
		/// Uses the same collection URL as GetHolidayDaysAsync with a trailing "master" segment, so
		/// it returns the days that can be subscribed to.
		/// </summary>
		public async Task<IEnumerable<Model.HolidayDayInfo>> GetMasterHolidayDaysAsync(Model.FolderInfo folder)
		{
			return await this.Get<IEnumerable<Model.HolidayDayInfo>>(folder.Href, folder.Links.Single(x => x.Relation == "HolidayDays"), "master");
		}

		public async Task<IEnumerable<Model.HolidayInfo>> GetHolidaysAsync(Model.FolderInfo folder)
		{
			return await this.Get<IEnumerable<Model.HolidayInfo>>(folder.Href, folder.Links.Single(x => x.Relation == "Holidays"));
		}

		public async Task<Model.HolidayInfo> AddHolidayAsync(Model.FolderInfo folder, Model.HolidayInfo item)
		{
			return await this.Post(item, folder.Href, folder.Links.Single(x => x.Relation == "Holidays"));
		}

		public async Task UpdateHolidayAsync(Model.HolidayInfo holiday)
		{
			await this.Put(holiday, holiday.Href);
		}

		public async Task DeleteHolidayAsync(Model.HolidayInfo holiday)
		{
			await this.Delete(holiday);
		}

		/// <summary>
		/// The configuration hangs off the instance rather than a folder.
		/// SetHolidayTypesConfigurationAsync writes back through the same link using the public
		/// Put, and its response is ignored.
		/// </summary>
		public async Task<Model.HolidayTypesConfiguration> GetHolidayTypesConfigurationAsync(Model.InstanceInfo instance)
		{
			return await this.Get<Model.HolidayTypesConfiguration>(instance.Href, instance.Links.Single(x => x.Relation == "HolidayTypesConfiguration"));
		}

		public async Task SetHolidayTypesConfigurationAsync(Model.InstanceInfo instance, Model.HolidayTypesConfiguration holidayTypesConfiguration)
		{
			await this.Put(holidayTypesConfiguration, instance.Href, instance.Links.Single(x => x.Relation == "HolidayTypesConfiguration"));
		}

		#endregion

		#region Inputs

		/// <summary>
		/// The relation is "Inputs2" for both reading and adding inputs. Changing one without the
		/// other would split inputs across different endpoints.
		/// </summary>
		public async Task<IEnumerable<Model.InputInfo>> GetInputsAsync(Model.FolderInfo folder)
		{
			return await this.Get<IEnumerable<Model.InputInfo>>(folder.Href, folder.Links.Single(x => x.Relation == "Inputs2"));
		}

		public async Task<Model.InputInfo> AddInputAsync(Model.FolderInfo folder, Model.InputInfo item)
		{
			return await this.Post(item, folder.Href, folder.Links.Single(x => x.Relation == "Inputs2"));
		}

		/// <summary>
		/// Updates and deletes go to item.Href, so they do not depend on the folder's "Inputs2"
		/// link.
		/// </summary>
		public async Task UpdateInputAsync(Model.InputInfo item)
		{
			await this.Put(item);
		}

		public async Task DeleteInputAsync(Model.InputInfo item)
		{
			await this.Delete(item);
		}


		#endregion
	}
}
