// Stand-in for the Power BI REST client (Microsoft.PowerBI.Api.V2, package Microsoft.PowerBI.Api,
// which is not available here). Only the operations the program calls; each one is a real HTTP
// call to <baseUri>v1.0/myorg/... with the caller's bearer token, answered as JSON (Newtonsoft).
// The Async and the blocking form of an operation share one implementation.
using System;
using System.IO;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.PowerBI.Api.V2.Models;
using Microsoft.Rest;
using Newtonsoft.Json;

namespace Microsoft.PowerBI.Api.V2
{
    /// <summary>
    /// Client of the Power BI REST API. The operations are grouped as in the service: Groups,
    /// Reports, Datasets, Dataflows, Dashboards, Apps, AvailableFeatures, Gateways, Imports, Admin.
    /// </summary>
    public class PowerBIClient : IDisposable
    {
        private readonly HttpClient http = new HttpClient();

        public PowerBIClient(Uri baseUri, ServiceClientCredentials credentials)
        {
            if (baseUri == null) throw new ArgumentNullException("baseUri");
            if (credentials == null) throw new ArgumentNullException("credentials");
            BaseUri = baseUri;
            Credentials = credentials;
            Groups = new Groups(this);
            Reports = new Reports(this);
            Datasets = new Datasets(this);
            Dataflows = new Dataflows(this);
            Dashboards = new Dashboards(this);
            Apps = new Apps(this);
            AvailableFeatures = new AvailableFeatures(this);
            Gateways = new Gateways(this);
            Imports = new Imports(this);
            Admin = new Admin(this);
        }

        public Uri BaseUri { get; set; }
        public ServiceClientCredentials Credentials { get; private set; }
        public Groups Groups { get; private set; }
        public Reports Reports { get; private set; }
        public Datasets Datasets { get; private set; }
        public Dataflows Dataflows { get; private set; }
        public Dashboards Dashboards { get; private set; }
        public Apps Apps { get; private set; }
        public AvailableFeatures AvailableFeatures { get; private set; }
        public Gateways Gateways { get; private set; }
        public Imports Imports { get; private set; }
        public Admin Admin { get; private set; }

        public void Dispose()
        {
            http.Dispose();
        }

        /// <summary>Escapes one path segment or query value.</summary>
        internal static string E(string value)
        {
            // A null path segment or query value becomes an empty string here, so the request is
            // still sent. The real generated client (Microsoft.Rest, AutoRest) instead throws a
            // ValidationException when a required parameter such as groupId is null, before any
            // request is made.
            return Uri.EscapeDataString(value ?? "");
        }

        /// <summary>
        /// Sends one request to v1.0/myorg/<paramref name="path"/> with the credentials applied.
        /// A status other than 2xx throws HttpOperationException with Request and Response set.
        /// </summary>
        internal async Task<HttpResponseMessage> SendAsync(HttpMethod method, string path, HttpContent content, CancellationToken cancellationToken)
        {
            string baseText = BaseUri.AbsoluteUri;
            if (!baseText.EndsWith("/")) baseText += "/";
            HttpRequestMessage request = new HttpRequestMessage(method, new Uri(baseText + "v1.0/myorg/" + path));
            request.Content = content;
            cancellationToken.ThrowIfCancellationRequested();
            await Credentials.ProcessHttpRequestAsync(request, cancellationToken).ConfigureAwait(false);
            HttpResponseMessage response = await http.SendAsync(request, cancellationToken).ConfigureAwait(false);
            if (!response.IsSuccessStatusCode)
            {
                string body = response.Content == null ? null : await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                HttpOperationException ex = new HttpOperationException(string.Format("Operation returned an invalid status code '{0}'", response.StatusCode));
                ex.Request = new HttpRequestMessageWrapper(request, null);
                ex.Response = new HttpResponseMessageWrapper(response, body);
                ex.Body = body;
                response.Dispose();
                throw ex;
            }
            return response;
        }

        /// <summary>Sends a request and reads the JSON answer as <typeparamref name="T"/>.</summary>
        internal async Task<T> GetJsonAsync<T>(HttpMethod method, string path, HttpContent content, CancellationToken cancellationToken)
        {
            using (HttpResponseMessage response = await SendAsync(method, path, content, cancellationToken).ConfigureAwait(false))
            {
                string text = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                return string.IsNullOrWhiteSpace(text) ? default(T) : JsonConvert.DeserializeObject<T>(text);
            }
        }

        internal Task<T> GetJsonAsync<T>(string path, CancellationToken cancellationToken)
        {
            return GetJsonAsync<T>(HttpMethod.Get, path, null, cancellationToken);
        }

        /// <summary>GETs a file; the stream holds the whole answer body.</summary>
        internal async Task<Stream> GetStreamAsync(string path, CancellationToken cancellationToken)
        {
            HttpResponseMessage response = await SendAsync(HttpMethod.Get, path, null, cancellationToken).ConfigureAwait(false);
            return await response.Content.ReadAsStreamAsync().ConfigureAwait(false);
        }

        /// <summary>
        /// Runs an operation to its end for the blocking forms. It runs on the thread pool, so a
        /// call from the UI thread cannot deadlock on the UI's synchronization context.
        /// </summary>
        internal static T Run<T>(Func<Task<T>> operation)
        {
            return Task.Run(operation).GetAwaiter().GetResult();
        }
    }

    /// <summary>Workspaces and their members.</summary>
    public class Groups
    {
        private readonly PowerBIClient client;

        internal Groups(PowerBIClient client)
        {
            this.client = client;
        }

        /// <summary>GET groups: the workspaces the caller belongs to.</summary>
        public Task<ODataResponseListGroup> GetGroupsAsync(CancellationToken cancellationToken = default(CancellationToken))
        {
            return client.GetJsonAsync<ODataResponseListGroup>("groups", cancellationToken);
        }

        /// <summary>GET admin/groups?$top=: all workspaces of the organisation.</summary>
        public Task<ODataResponseListGroup> GetGroupsAsAdminAsync(int top, CancellationToken cancellationToken = default(CancellationToken))
        {
            return client.GetJsonAsync<ODataResponseListGroup>("admin/groups?$top=" + top, cancellationToken);
        }

        /// <summary>GET groups/{id}/users: fails unless the caller is a member.</summary>
        public Task<ODataResponseListGroupUserAccessRight> GetGroupUsersAsync(string groupId, CancellationToken cancellationToken = default(CancellationToken))
        {
            return client.GetJsonAsync<ODataResponseListGroupUserAccessRight>("groups/" + PowerBIClient.E(groupId) + "/users", cancellationToken);
        }

        /// <summary>POST admin/groups/{id}/users: grants a user a right in any workspace.</summary>
        public Task<object> AddUserAsAdminAsync(string groupId, GroupUserAccessRight userDetails, CancellationToken cancellationToken = default(CancellationToken))
        {
            HttpContent body = new StringContent(JsonConvert.SerializeObject(userDetails), Encoding.UTF8, "application/json");
            return client.GetJsonAsync<object>(HttpMethod.Post, "admin/groups/" + PowerBIClient.E(groupId) + "/users", body, cancellationToken);
        }

        /// <summary>DELETE groups/{id}/users/{user}: removes a member.</summary>
        public Task<object> DeleteUserInGroupAsync(string groupId, string user, CancellationToken cancellationToken = default(CancellationToken))
        {
            return client.GetJsonAsync<object>(HttpMethod.Delete, "groups/" + PowerBIClient.E(groupId) + "/users/" + PowerBIClient.E(user), null, cancellationToken);
        }
    }

    public class Reports
    {
        private readonly PowerBIClient client;

        internal Reports(PowerBIClient client)
        {
            this.client = client;
        }

        public Task<ODataResponseListReport> GetReportsInGroupAsync(string groupId, CancellationToken cancellationToken = default(CancellationToken))
        {
            return client.GetJsonAsync<ODataResponseListReport>("groups/" + PowerBIClient.E(groupId) + "/reports", cancellationToken);
        }

        public ODataResponseListReport GetReportsInGroup(string groupId)
        {
            return PowerBIClient.Run(() => GetReportsInGroupAsync(groupId));
        }

        public Task<ODataResponseListReport> GetReportsInGroupAsAdminAsync(string groupId, CancellationToken cancellationToken = default(CancellationToken))
        {
            return client.GetJsonAsync<ODataResponseListReport>("admin/groups/" + PowerBIClient.E(groupId) + "/reports", cancellationToken);
        }

        /// <summary>GET groups/{id}/reports/{id}/Export: the report's .pbix file.</summary>
        public Task<Stream> ExportReportInGroupAsync(string groupId, string reportKey, CancellationToken cancellationToken = default(CancellationToken))
        {
            return client.GetStreamAsync("groups/" + PowerBIClient.E(groupId) + "/reports/" + PowerBIClient.E(reportKey) + "/Export", cancellationToken);
        }

        public Stream ExportReportInGroup(string groupId, string reportKey)
        {
            return PowerBIClient.Run(() => ExportReportInGroupAsync(groupId, reportKey));
        }
    }

    public class Datasets
    {
        private readonly PowerBIClient client;

        internal Datasets(PowerBIClient client)
        {
            this.client = client;
        }

        public Task<ODataResponseListDataset> GetDatasetsInGroupAsync(string groupId, CancellationToken cancellationToken = default(CancellationToken))
        {
            return client.GetJsonAsync<ODataResponseListDataset>("groups/" + PowerBIClient.E(groupId) + "/datasets", cancellationToken);
        }

        public Task<ODataResponseListDataset> GetDatasetsInGroupAsAdminAsync(string groupId, CancellationToken cancellationToken = default(CancellationToken))
        {
            return client.GetJsonAsync<ODataResponseListDataset>("admin/groups/" + PowerBIClient.E(groupId) + "/datasets", cancellationToken);
        }

        public Task<Dataset> GetDatasetByIdInGroupAsync(string groupId, string datasetKey, CancellationToken cancellationToken = default(CancellationToken))
        {
            return client.GetJsonAsync<Dataset>("groups/" + PowerBIClient.E(groupId) + "/datasets/" + PowerBIClient.E(datasetKey), cancellationToken);
        }
    }

    public class Dataflows
    {
        private readonly PowerBIClient client;

        internal Dataflows(PowerBIClient client)
        {
            this.client = client;
        }

        public Task<ODataResponseListDataflowMetadata> GetDataflowsAsync(string groupId, CancellationToken cancellationToken = default(CancellationToken))
        {
            return client.GetJsonAsync<ODataResponseListDataflowMetadata>("groups/" + PowerBIClient.E(groupId) + "/dataflows", cancellationToken);
        }

        public ODataResponseListDataflowMetadata GetDataflows(string groupId)
        {
            return PowerBIClient.Run(() => GetDataflowsAsync(groupId));
        }

        /// <summary>GET groups/{id}/dataflows/{id}: the dataflow's model.json.</summary>
        public Task<Stream> GetDataflowAsync(string groupId, string dataflowId, CancellationToken cancellationToken = default(CancellationToken))
        {
            return client.GetStreamAsync("groups/" + PowerBIClient.E(groupId) + "/dataflows/" + PowerBIClient.E(dataflowId), cancellationToken);
        }

        public Stream GetDataflow(string groupId, string dataflowId)
        {
            return PowerBIClient.Run(() => GetDataflowAsync(groupId, dataflowId));
        }
    }

    public class Dashboards
    {
        private readonly PowerBIClient client;

        internal Dashboards(PowerBIClient client)
        {
            this.client = client;
        }

        public Task<ODataResponseListDashboard> GetDashboardsInGroupAsync(string groupId, CancellationToken cancellationToken = default(CancellationToken))
        {
            return client.GetJsonAsync<ODataResponseListDashboard>("groups/" + PowerBIClient.E(groupId) + "/dashboards", cancellationToken);
        }

        public Task<ODataResponseListDashboard> GetDashboardsInGroupAsAdminAsync(string groupId, CancellationToken cancellationToken = default(CancellationToken))
        {
            return client.GetJsonAsync<ODataResponseListDashboard>("admin/groups/" + PowerBIClient.E(groupId) + "/dashboards", cancellationToken);
        }
    }

    public class Apps
    {
        private readonly PowerBIClient client;

        internal Apps(PowerBIClient client)
        {
            this.client = client;
        }

        public Task<ODataResponseListApp> GetAppsAsync(CancellationToken cancellationToken = default(CancellationToken))
        {
            return client.GetJsonAsync<ODataResponseListApp>("apps", cancellationToken);
        }

        public ODataResponseListApp GetApps()
        {
            return PowerBIClient.Run(() => GetAppsAsync());
        }
    }

    public class AvailableFeatures
    {
        private readonly PowerBIClient client;

        internal AvailableFeatures(PowerBIClient client)
        {
            this.client = client;
        }

        public Task<Models.AvailableFeatures> GetAvailableFeaturesAsync(CancellationToken cancellationToken = default(CancellationToken))
        {
            return client.GetJsonAsync<Models.AvailableFeatures>("availableFeatures", cancellationToken);
        }

        public Models.AvailableFeatures GetAvailableFeatures()
        {
            return PowerBIClient.Run(() => GetAvailableFeaturesAsync());
        }
    }

    public class Gateways
    {
        private readonly PowerBIClient client;

        internal Gateways(PowerBIClient client)
        {
            this.client = client;
        }

        public Task<ODataResponseListGateway> GetGatewaysAsync(CancellationToken cancellationToken = default(CancellationToken))
        {
            return client.GetJsonAsync<ODataResponseListGateway>("gateways", cancellationToken);
        }

        public ODataResponseListGateway GetGateways()
        {
            return PowerBIClient.Run(() => GetGatewaysAsync());
        }

        public Task<ODataResponseListGatewayDatasource> GetDatasourcesAsync(string gatewayId, CancellationToken cancellationToken = default(CancellationToken))
        {
            return client.GetJsonAsync<ODataResponseListGatewayDatasource>("gateways/" + PowerBIClient.E(gatewayId) + "/datasources", cancellationToken);
        }

        public ODataResponseListGatewayDatasource GetDatasources(string gatewayId)
        {
            return PowerBIClient.Run(() => GetDatasourcesAsync(gatewayId));
        }
    }

    public class Imports
    {
        private readonly PowerBIClient client;

        internal Imports(PowerBIClient client)
        {
            this.client = client;
        }

        /// <summary>
        /// POST groups/{id}/imports with the file as multipart form data. A datasetDisplayName of
        /// "model.json" imports a dataflow; nameConflict "Overwrite" replaces the same-named item.
        /// </summary>
        public Task<Import> PostImportWithFileInGroupAsync(string groupId, Stream fileStream, string datasetDisplayName = null, string nameConflict = null, CancellationToken cancellationToken = default(CancellationToken))
        {
            string path = "groups/" + PowerBIClient.E(groupId) + "/imports?datasetDisplayName=" + PowerBIClient.E(datasetDisplayName);
            if (nameConflict != null) path += "&nameConflict=" + PowerBIClient.E(nameConflict);
            MultipartFormDataContent form = new MultipartFormDataContent();
            StreamContent file = new StreamContent(fileStream);
            file.Headers.ContentType = new System.Net.Http.Headers.MediaTypeHeaderValue("application/octet-stream");
            form.Add(file, "file", datasetDisplayName ?? "file");
            return client.GetJsonAsync<Import>(HttpMethod.Post, path, form, cancellationToken);
        }

        public Import PostImportWithFileInGroup(string groupId, Stream fileStream, string datasetDisplayName = null, string nameConflict = null)
        {
            return PowerBIClient.Run(() => PostImportWithFileInGroupAsync(groupId, fileStream, datasetDisplayName, nameConflict));
        }
    }

    /// <summary>Organisation-wide (admin) operations.</summary>
    public class Admin
    {
        private readonly PowerBIClient client;

        internal Admin(PowerBIClient client)
        {
            this.client = client;
        }

        /// <summary>
        /// GET admin/activityevents: the audit events of one UTC day, a page at a time. The bounds
        /// are passed as the service takes them, quoted: 'yyyy-MM-ddTHH:mm:ss.fffZ'; a further
        /// page is asked for with the quoted continuation token of the page before alone.
        /// </summary>
        public Task<ActivityEventResponse> GetActivityEventsAsync(string startDateTime = null, string endDateTime = null, string continuationToken = null, CancellationToken cancellationToken = default(CancellationToken))
        {
            string query = continuationToken != null ? "continuationToken=" + PowerBIClient.E(continuationToken)
                : "startDateTime=" + PowerBIClient.E(startDateTime) + "&endDateTime=" + PowerBIClient.E(endDateTime);
            return client.GetJsonAsync<ActivityEventResponse>("admin/activityevents?" + query, cancellationToken);
        }
    }
}
