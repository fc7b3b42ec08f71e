// A plain stand-in for the WCF Data Services runtime (System.Data.Services), which Mono ships only as a
// skeleton and no registry here serves. It holds just what ODataSample's Service calls and answers
// read-only OData V2 Atom: the service document and each entity set's feed with $skip and $top.
using System.Collections;
using System.Collections.Generic;
using System.Data.Services.Common;
using System.Linq;
using System.Reflection;
using System.Web;
using System.Xml.Linq;

namespace System.Data.Services
{
    [Flags]
    public enum EntitySetRights { ReadSingle = 1, ReadMultiple = 2, AllRead = 3 }

    public enum ServiceOperationRights { AllRead = 3 }

    public class DataServiceBehavior
    {
        public DataServiceProtocolVersion MaxProtocolVersion { get; set; }
    }

    public class DataServiceConfiguration
    {
        readonly Dictionary<string, EntitySetRights> _entitySetRights = new Dictionary<string, EntitySetRights>();
        readonly Dictionary<string, ServiceOperationRights> _serviceOperationRights = new Dictionary<string, ServiceOperationRights>();

        public DataServiceConfiguration()
        {
            MaxResultsPerCollection = int.MaxValue;
            DataServiceBehavior = new DataServiceBehavior();
        }

        public int MaxResultsPerCollection { get; set; }
        public DataServiceBehavior DataServiceBehavior { get; private set; }

        public void SetEntitySetAccessRule(string name, EntitySetRights rights) { _entitySetRights[name] = rights; }
        /// <summary>
        /// Service operation rules are only stored here, and nothing reads them. The real runtime
        /// exposes public service methods that such a rule grants access to, while this stub has no
        /// service operations at all.
        /// </summary>
        public void SetServiceOperationAccessRule(string name, ServiceOperationRights rights) { _serviceOperationRights[name] = rights; }

        // A set's own rule, else the "*" rule.
        internal bool CanReadSet(string name)
        {
            EntitySetRights rights;
            if (!_entitySetRights.TryGetValue(name, out rights)) _entitySetRights.TryGetValue("*", out rights);
            return (rights & EntitySetRights.ReadMultiple) != 0;
        }
    }

    public class DataService<T> : IHttpHandler
    {
        static readonly XNamespace App = "http://www.w3.org/2007/app", Atom = "http://www.w3.org/2005/Atom",
            D = "http://schemas.microsoft.com/ado/2007/08/dataservices",
            M = "http://schemas.microsoft.com/ado/2007/08/dataservices/metadata";

        public bool IsReusable { get { return false; } }

        public void ProcessRequest(HttpContext context)
        {
            var config = new DataServiceConfiguration();
            // The stub looks up and runs InitializeService and builds a fresh data source on every
            // request. The real runtime caches the configuration per service type and gets its
            // source from CreateDataSource.
            var initialize = GetType().GetMethod("InitializeService", BindingFlags.Public | BindingFlags.Static);
            if (initialize != null) initialize.Invoke(null, new object[] { config });
            var source = Activator.CreateInstance(typeof(T));
            var sets = typeof(T).GetProperties().Where(p => typeof(IQueryable).IsAssignableFrom(p.PropertyType) && config.CanReadSet(p.Name));
            var request = context.Request;
            var baseUri = request.Url.GetLeftPart(UriPartial.Authority) + request.FilePath + "/";
            var name = request.PathInfo.Trim('/');
            context.Response.AddHeader("DataServiceVersion", config.DataServiceBehavior.MaxProtocolVersion == DataServiceProtocolVersion.V1 ? "1.0" : "2.0");

            if (name == "")
            {
                Send(context, 200, "application/atomsvc+xml", new XElement(App + "service", new XAttribute(XNamespace.Xml + "base", baseUri),
                    new XAttribute(XNamespace.Xmlns + "atom", Atom), new XElement(App + "workspace", new XElement(Atom + "title", "Default"),
                        sets.Select(p => new XElement(App + "collection", new XAttribute("href", p.Name), new XElement(Atom + "title", p.Name))))));
                return;
            }
            // Only a bare entity set name is matched. $metadata, single-entity key segments and
            // navigation therefore answer 404 here, though the real runtime serves them.
            var set = sets.FirstOrDefault(p => p.Name == name);
            if (set == null)
            {
                Fail(context, 404, "Resource not found for the segment '" + name + "'.");
                return;
            }
            var entries = ((IEnumerable)set.GetValue(source, null)).Cast<object>();
            // $skip and $top are the only query options read here. The real runtime also honours
            // options such as $filter and $orderby.
            if (request.QueryString["$skip"] != null) entries = entries.Skip(int.Parse(request.QueryString["$skip"]));
            if (request.QueryString["$top"] != null) entries = entries.Take(int.Parse(request.QueryString["$top"]));
            var page = entries.Take(config.MaxResultsPerCollection + 1).ToList();
            if (page.Count > config.MaxResultsPerCollection)
            {
                Fail(context, 400, "The response exceeds the maximum " + config.MaxResultsPerCollection + " results per collection.");
                return;
            }
            var updated = DateTime.UtcNow;
            Send(context, 200, "application/atom+xml", new XElement(Atom + "feed", new XAttribute(XNamespace.Xml + "base", baseUri),
                new XAttribute(XNamespace.Xmlns + "d", D), new XAttribute(XNamespace.Xmlns + "m", M),
                new XElement(Atom + "title", new XAttribute("type", "text"), name), new XElement(Atom + "id", baseUri + name),
                new XElement(Atom + "updated", updated), page.Select(e => Entry(e, baseUri + name, updated))));
        }

        static XElement Entry(object entity, string setUri, DateTime updated)
        {
            var type = entity.GetType();
            var keys = type.GetCustomAttributes(typeof(DataServiceKeyAttribute), true).Cast<DataServiceKeyAttribute>().SelectMany(k => k.KeyNames);
            var mappings = type.GetCustomAttributes(typeof(EntityPropertyMappingAttribute), true).Cast<EntityPropertyMappingAttribute>().ToList();
            Func<string, object> value = property => type.GetProperty(property).GetValue(entity, null);
            return new XElement(Atom + "entry",
                new XElement(Atom + "id", setUri + "(" + string.Join(",", keys.Select(value)) + ")"),
                mappings.Select(m => new XElement(Atom + m.TargetSyndicationItem.ToString().ToLowerInvariant(),
                    new XAttribute("type", m.TargetTextContentKind == SyndicationTextContentKind.Plaintext ? "text" : m.TargetTextContentKind.ToString().ToLowerInvariant()),
                    value(m.SourcePath))),
                new XElement(Atom + "updated", updated),
                new XElement(Atom + "content", new XAttribute("type", "application/xml"), new XElement(M + "properties",
                    type.GetProperties().Where(p => mappings.All(m => m.SourcePath != p.Name || m.KeepInContent)).Select(p => new XElement(D + p.Name,
                        p.PropertyType == typeof(string) ? null : new XAttribute(M + "type", "Edm." + p.PropertyType.Name), p.GetValue(entity, null))))));
        }

        static void Fail(HttpContext context, int status, string message)
        {
            Send(context, status, "application/xml", new XElement(M + "error", new XElement(M + "code", ""), new XElement(M + "message", message)));
        }

        static void Send(HttpContext context, int status, string contentType, XElement body)
        {
            context.Response.StatusCode = status;
            context.Response.ContentType = contentType;
            new XDocument(body).Save(context.Response.Output);
        }
    }
}
