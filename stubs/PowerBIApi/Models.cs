// Stand-in for the data models of the Power BI REST client (Microsoft.PowerBI.Api.V2.Models).
// Only the classes and properties the program reads; the JSON names are those of the Power BI REST
// API (Newtonsoft matches them to the properties without regard to case).
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Microsoft.PowerBI.Api.V2.Models
{
    /// <summary>A workspace.</summary>
    public class Group
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public bool? IsReadOnly { get; set; }
        public bool? IsOnDedicatedCapacity { get; set; }
        public string Description { get; set; }
        /// <summary>Workspace, Group or PersonalGroup.</summary>
        public string Type { get; set; }
        /// <summary>Active, Deleted or Removing.</summary>
        public string State { get; set; }
    }

    /// <summary>A member of a workspace with its right (Admin, Member, Contributor, Viewer).</summary>
    public class GroupUserAccessRight
    {
        [JsonProperty("groupUserAccessRight")]
        public string AccessRight { get; set; }

        [JsonProperty("emailAddress")]
        public string EmailAddress { get; set; }
    }

    public class Report
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public string WebUrl { get; set; }
        public string EmbedUrl { get; set; }
        public string DatasetId { get; set; }
    }

    public class Dataset
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public string ConfiguredBy { get; set; }
        public bool? IsRefreshable { get; set; }
        public bool? IsOnPremGatewayRequired { get; set; }
    }

    public class DataflowMetadata
    {
        public string ObjectId { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public string ModelUrl { get; set; }
    }

    public class Dashboard
    {
        public string Id { get; set; }
        public string DisplayName { get; set; }
        public bool? IsReadOnly { get; set; }
        public string EmbedUrl { get; set; }
    }

    public class App
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public DateTime? LastUpdate { get; set; }
        public string PublishedBy { get; set; }
    }

    public enum FeatureState
    {
        Enabled,
        Disabled
    }

    public enum FeatureExtendedState
    {
        Enabled,
        DisabledByAdmin,
        UserNotLicensed
    }

    /// <summary>Extra information about a feature.</summary>
    public class AdditionalFeatureInfo
    {
        public int? Usage { get; set; }

        /// <summary>Shown as text in the features grid.</summary>
        public override string ToString()
        {
            return Usage.HasValue ? "Usage: " + Usage.Value : "";
        }
    }

    public class AvailableFeature
    {
        public string Name { get; set; }
        public FeatureState? State { get; set; }
        public FeatureExtendedState? ExtendedState { get; set; }
        public AdditionalFeatureInfo AdditionalInfo { get; set; }
    }

    /// <summary>The answer of GET availableFeatures.</summary>
    public class AvailableFeatures
    {
        public IList<AvailableFeature> Features { get; set; }
    }

    public class Gateway
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public string Type { get; set; }
        public string GatewayAnnotation { get; set; }
        public string GatewayStatus { get; set; }
    }

    public class GatewayDatasource
    {
        public string Id { get; set; }
        public string GatewayId { get; set; }
        public string DatasourceName { get; set; }
        public string DatasourceType { get; set; }
        public string ConnectionDetails { get; set; }
        public string CredentialType { get; set; }
        public string BasicCredentials { get; set; }
    }

    /// <summary>The answer of an import request.</summary>
    public class Import
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public string ImportState { get; set; }
    }

    /// <summary>One page of audit events; each entity is a JObject.</summary>
    public class ActivityEventResponse
    {
        public IList<object> ActivityEventEntities { get; set; }
        public string ContinuationUri { get; set; }
        public string ContinuationToken { get; set; }
        public bool? LastResultSet { get; set; }
    }

    /// <summary>Base of the OData list answers: {"@odata.context": ..., "value": [...]}.</summary>
    public abstract class ODataResponseList<T>
    {
        [JsonProperty("@odata.context")]
        public string OdataContext { get; set; }

        [JsonProperty("value")]
        public IList<T> Value { get; set; }
    }

    public class ODataResponseListGroup : ODataResponseList<Group> { }
    public class ODataResponseListGroupUserAccessRight : ODataResponseList<GroupUserAccessRight> { }
    public class ODataResponseListReport : ODataResponseList<Report> { }
    public class ODataResponseListDataset : ODataResponseList<Dataset> { }
    public class ODataResponseListDataflowMetadata : ODataResponseList<DataflowMetadata> { }
    public class ODataResponseListDashboard : ODataResponseList<Dashboard> { }
    public class ODataResponseListApp : ODataResponseList<App> { }
    public class ODataResponseListGateway : ODataResponseList<Gateway> { }
    public class ODataResponseListGatewayDatasource : ODataResponseList<GatewayDatasource> { }
}
