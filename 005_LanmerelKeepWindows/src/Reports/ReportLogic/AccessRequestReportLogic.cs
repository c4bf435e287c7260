/*
 * Builds the parameter set for an access request report as a dynamic object whose properties later
 * report code reads by name. The constructor passes the streaming client to the base class and
 * stores the target collection and folder.
 */
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.Security.Cryptography;
using Lanmerel.Keep.WebApi.Model;
using MongoDB.Bson;
using MongoDB.Bson.Serialization;
using Lanmerel.Keep.WebApi.Wrapper;

namespace Reports.ReportLogic
{
    public partial class AccessRequestReportLogic : BaseReportLogic
    {
        Dictionary<string, string> ControllerTimeZones = new Dictionary<string, string>();
        Dictionary<string, BsonDocument> peopleInInstance = new Dictionary<string, BsonDocument>();

        /// <summary>
        /// The base receives the client plus fixed false and 5000 arguments.
        /// </summary>
        public AccessRequestReportLogic(Client streamingClient, string collection, FolderInfo folder) : base(streamingClient, false, 5000)
        {
            this.Collection = collection;
            this.Folder = folder;
        }

        /// <summary>
        /// Null form property and application name become empty strings, while null start and end
        /// stay null.
        /// </summary>
        public dynamic CreateAccessRequestReportPerams(bool hidePersonDetails, bool spanscope, bool customFormSelected, string[] readers, string[] people, string[] eventKeys, int filterType, Tuple<DateTime, DateTime> forRange, TimeZoneInfo time, string start = null, string end = null, string customFormProperty = null, string aplicationName = null)
        {
            DateTimeKind format = DateTimeKind.Utc;
            dynamic parameters = new ExpandoObject();
            parameters.SpanScope = spanscope;
            parameters.Start = start;
            parameters.End = end;
            parameters.CustomFormSelected = customFormSelected;
            parameters.CustomFormProperty = customFormProperty ?? String.Empty;
            parameters.AplicationName = aplicationName ?? String.Empty;
            parameters.FilterType = filterType;
            // The arrays are stored by reference, so later changes by the caller show through.
            parameters.People = people;
            parameters.EventKeys = eventKeys;
            parameters.Readers = readers;
            // SpecifyKind only relabels the range bounds as UTC without converting them, so 09:00
            // Local stays 09:00.
            parameters.EventStart = DateTime.SpecifyKind(forRange.Item1, format);
            parameters.EventEnd = DateTime.SpecifyKind(forRange.Item2, format);
            parameters.TimeZone = time;
            parameters.HidePersonDetails = hidePersonDetails;

            return parameters;
        }
    }

}
