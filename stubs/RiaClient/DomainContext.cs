// Stand-in for the .NET RIA Services client (System.Windows.Ria.Data), which can't be had here:
// the domain context, its queries and the HTTP client that runs them against a domain service,
// with only the members that src/Web calls.
namespace System.Windows.Ria.Data
{
    using System.Collections.Generic;
    using System.Globalization;
    using System.Linq;
    using System.Linq.Expressions;
    using System.Net.Http;
    using System.Reflection;
    using System.Runtime.Serialization;
    using System.Text.Json;
    using System.Threading.Tasks;

    public abstract class DomainContext
    {
        private readonly DomainClient _domainClient;
        private readonly EntityContainer _entities;

        protected DomainContext(DomainClient domainClient)
        {
            this._domainClient = domainClient;
            this._entities = this.CreateEntityContainer();
        }

        public EntityContainer Entities
        {
            get { return this._entities; }
        }

        protected abstract EntityContainer CreateEntityContainer();

        /// <summary>
        /// The service operation's own parameters and flags are not used: every query the
        /// callers make is a composable read without parameters.
        /// </summary>
        protected EntityQuery<T> CreateQuery<T>(string queryName, IDictionary<string, object> parameters, bool hasSideEffects, bool isComposable) where T : Entity
        {
            return new EntityQuery<T>(queryName, Enumerable.Empty<KeyValuePair<string, object>>());
        }

        /// <summary>
        /// Returns at once; the request runs in the background and the entities that arrive
        /// merge into this context's list for their type.
        /// </summary>
        public Task Load<T>(EntityQuery<T> query) where T : Entity
        {
            return Task.Run(async () => this._entities.GetEntityList<T>().Merge(await this._domainClient.Query(query)));
        }
    }

    public sealed class EntityQuery<T> where T : Entity
    {
        internal EntityQuery(string queryName, IEnumerable<KeyValuePair<string, object>> filters)
        {
            this.QueryName = queryName;
            this.Filters = filters.ToList();
        }

        internal string QueryName { get; private set; }

        /// <summary>
        /// Property == value pairs, all of which a row must meet.
        /// </summary>
        internal IList<KeyValuePair<string, object>> Filters { get; private set; }
    }

    public static class EntityQueryable
    {
        /// <summary>
        /// Takes the form the callers use, entity.Property == value, and sends it with the query.
        /// </summary>
        public static EntityQuery<T> Where<T>(this EntityQuery<T> query, Expression<Func<T, bool>> predicate) where T : Entity
        {
            var equal = predicate.Body as BinaryExpression;
            var member = equal == null ? null : equal.Left as MemberExpression;
            if (equal == null || equal.NodeType != ExpressionType.Equal || member == null || member.Expression != predicate.Parameters[0])
            {
                throw new NotSupportedException("Only Where(e => e.Property == value) is sent to the service: " + predicate);
            }
            object value = Expression.Lambda(equal.Right).Compile().DynamicInvoke();
            return new EntityQuery<T>(query.QueryName, query.Filters.Append(new KeyValuePair<string, object>(member.Member.Name, value)));
        }
    }

    public abstract class DomainClient
    {
        internal abstract Task<IEnumerable<T>> Query<T>(EntityQuery<T> query) where T : Entity;
    }

    /// <summary>
    /// Runs a query as GET serviceUri/QueryName?Property=value and reads back a JSON array of
    /// rows, of which only the entity's [DataMember] properties are taken.
    /// </summary>
    public sealed class HttpDomainClient : DomainClient
    {
        private static readonly HttpClient Http = new HttpClient();
        private readonly Uri _serviceUri;

        /// <summary>
        /// A relative service URI is relative to the address that the page was loaded from,
        /// which the setting APP_HOST_URI stands for here.
        /// </summary>
        public HttpDomainClient(Uri serviceUri)
        {
            if (!serviceUri.IsAbsoluteUri)
            {
                string host = Environment.GetEnvironmentVariable("APP_HOST_URI")
                    ?? throw new InvalidOperationException("APP_HOST_URI must hold the address that the domain service is served from.");
                serviceUri = new Uri(new Uri(host), serviceUri);
            }
            this._serviceUri = serviceUri;
        }

        internal override async Task<IEnumerable<T>> Query<T>(EntityQuery<T> query)
        {
            string filter = string.Join("&", query.Filters.Select(f =>
                Uri.EscapeDataString(f.Key) + "=" + Uri.EscapeDataString(Convert.ToString(f.Value, CultureInfo.InvariantCulture))));
            var uri = new Uri(this._serviceUri, filter.Length == 0 ? query.QueryName : query.QueryName + "?" + filter);
            using (JsonDocument rows = JsonDocument.Parse(await Http.GetStringAsync(uri)))
            {
                PropertyInfo[] members = typeof(T).GetProperties().Where(p => p.IsDefined(typeof(DataMemberAttribute), true)).ToArray();
                return rows.RootElement.EnumerateArray().Select(row => Materialize<T>(row, members)).ToList();
            }
        }

        private static T Materialize<T>(JsonElement row, PropertyInfo[] members)
        {
            T entity = Activator.CreateInstance<T>();
            foreach (PropertyInfo property in members)
            {
                JsonElement value;
                if (row.TryGetProperty(property.Name, out value))
                {
                    property.SetValue(entity, value.Deserialize(property.PropertyType));
                }
            }
            return entity;
        }
    }
}
