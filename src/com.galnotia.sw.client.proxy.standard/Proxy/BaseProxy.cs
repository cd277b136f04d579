/*
 * Generic base for typed HTTP clients. The server base address comes from the "server" entry of a
 * connection string. Each operation builds an absolute URL of base address, session GUID, the
 * subclass's AppUrl and an operation suffix, then sends it through a DoHttp helper that creates a
 * new HttpClient for that one request. Plain reads use GET; filtered reads, adds, updates and
 * removes POST a JSON body. Every request method catches exceptions and returns null, default or
 * false, so these values cover both failure and an empty answer.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using System.Linq.Expressions;

using com.galnotia.sw.model.core.data;
using expression = com.galnotia.sw.core.system.linq.expressions.expression;

using Newtonsoft.Json;

namespace com.galnotia.sw.client.proxy.standard
{
    /// <summary>
    /// T must derive from model.BaseClass and have a parameterless constructor. Responses are
    /// deserialized into T or IList&lt;T&gt;.
    /// </summary>
    public abstract class BaseProxy<T> : IBaseProxy<T>
        where T : model.BaseClass, new()
    {
        #region Public Properties
        /// <summary>
        /// Set as the Content-Type of every JSON body, replacing the text/plain default of
        /// StringContent.
        /// </summary>
        public const string MEDIA_TYPE_HEADER_JSON = "application/json";
        /// <summary>
        /// Guid format "D": 32 hex digits in hyphenated 8-4-4-4-12 groups, used for session and
        /// entity ids in paths.
        /// </summary>
        public const string STRING_GUID_FORMAT = "D";

        /// <summary>
        /// Route segment for the concrete entity, inserted after the session GUID in every URL.
        /// </summary>
        public abstract string AppUrl { get; }

        #endregion

        #region Protected Properties
        /// <summary>
        /// Prefix of every URL. It must be an absolute URI, or each Uri construction throws and the
        /// call returns its failure value.
        /// </summary>
        protected string BaseUrl = String.Empty;
        #endregion

        #region Constructors

        protected BaseProxy(string ConnectionString) 
        { 
            // Read once here, so later changes to the connection string do not affect an existing
            // proxy.
            this.BaseUrl = data.ConnectionStringParser.GetValue(ConnectionString, "server"); 
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// GETs Url and deserializes the body into TE. Any status other than exactly 200 OK returns
        /// default without reading the body, so 204 or 201 also give default.
        /// </summary>
        public async Task<TE> DoHttpGetAsync<TE>(string Url)
        {
            try
            {
                using (var HttpClient = new HttpClient())
                {
                    var Result = await HttpClient.GetAsync(Url).ConfigureAwait(false);
                    if (Result.StatusCode != HttpStatusCode.OK)
                        return default(TE);

                    var stringResult = await Result.Content.ReadAsStringAsync();

                    return JsonConvert.DeserializeObject<TE>(stringResult);
                }
            }
            catch (Exception)
            {
                return default(TE);
            }
        }

        /// <summary>
        /// POSTs Data as JSON and reports whether the server answered exactly 200 OK. The response
        /// body is ignored.
        /// </summary>
        public async Task<bool> DoHttpPostBooleanAsync(string Url, object Data)
        {
            try
            {
                using (HttpClient HttpClient = new HttpClient())
                {
                    // A null Data sends a POST with no content at all, which RemoveByIdAsync and
                    // RemoveAllAsync rely on.
                    if (Data == null)
                    {
                        var Result = await HttpClient.PostAsync(Url, null).ConfigureAwait(false);
                        return Result.StatusCode == System.Net.HttpStatusCode.OK;
                    }

                    // Newtonsoft serialization with default settings, so property names are sent
                    // as declared on the object.
                    var StringEntity = JsonConvert.SerializeObject(Data);

                    using (var StringContent = new StringContent(StringEntity))
                    {
                        StringContent.Headers.ContentType = new MediaTypeHeaderValue(BaseProxy<T>.MEDIA_TYPE_HEADER_JSON);

                        var Result = await HttpClient.PostAsync(Url, StringContent).ConfigureAwait(false);
                        return Result.StatusCode == System.Net.HttpStatusCode.OK;
                    }
                }
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Like DoHttpPostGenericAsync, but Data is sent as given, without serializing it again, so
        /// the caller must pass JSON text.
        /// </summary>
        public async Task<TE> DoHttpPostSimpleAsync<TE>(string Url, string Data)
        {
            try
            {
                using (HttpClient HttpClient = new HttpClient())
                {
                    if (Data == null)
                    {
                        var Result = await HttpClient.PostAsync(Url, null).ConfigureAwait(false);

                        // The status code is not checked here. Whatever body comes back is parsed
                        // into TE, and a parse failure lands in the catch as default.
                        var ResultContent = await Result.Content.ReadAsStringAsync().ConfigureAwait(false);
                        return JsonConvert.DeserializeObject<TE>(ResultContent);
                    }

                    using (var StringContent = new StringContent(Data))
                    {
                        StringContent.Headers.ContentType = new MediaTypeHeaderValue(BaseProxy<T>.MEDIA_TYPE_HEADER_JSON);

                        var Result = await HttpClient.PostAsync(Url, StringContent).ConfigureAwait(false);

                        var ResultContent = await Result.Content.ReadAsStringAsync().ConfigureAwait(false);
                        return JsonConvert.DeserializeObject<TE>(ResultContent);
                    }
                }
            }
            catch (Exception)
            {
                return default(TE);
            }
        }

        /// <summary>
        /// POSTs Data serialized as JSON and deserializes the response body into TE regardless of
        /// the HTTP status. All filtered reads go through here.
        /// </summary>
        public async Task<TE> DoHttpPostGenericAsync<TE>(string Url, object Data)
        {
            try
            {
                using (HttpClient HttpClient = new HttpClient())
                {
                    if (Data == null)
                    {
                        var Result = await HttpClient.PostAsync(Url, null).ConfigureAwait(false);

                        var ResultContent = await Result.Content.ReadAsStringAsync().ConfigureAwait(false);
                        return JsonConvert.DeserializeObject<TE>(ResultContent);
                    }

                    // For example, a List<string> of two terms becomes a two-element JSON array of
                    // strings.
                    var StringEntity = JsonConvert.SerializeObject(Data);

                    using (var StringContent = new StringContent(StringEntity))
                    {
                        StringContent.Headers.ContentType = new MediaTypeHeaderValue(MEDIA_TYPE_HEADER_JSON);

                        var Result = await HttpClient.PostAsync(Url, StringContent).ConfigureAwait(false);

                        var ResultContent = await Result.Content.ReadAsStringAsync().ConfigureAwait(false);
                        return JsonConvert.DeserializeObject<TE>(ResultContent);
                    }
                }
            }
            catch (Exception)
            {
                return default(TE);
            }
        }

        /// <summary>
        /// Multipart upload that returns the deserialized response body. The extra JSON part is
        /// only added when both Data and DataName are given.
        /// </summary>
        public async Task<TE> DoHttpPostFileAsync<TE>(string Url, byte[] DataFile, string DataFileName, object Data = null, string DataName = "")
        {
            try
            {
                // Guard: null or zero-length bytes, or a null, empty or whitespace file name,
                // return default without any request.
                if (DataFile == null || DataFile?.Length == 0 || string.IsNullOrWhiteSpace(DataFileName)) return default(TE);

                using (HttpClient HttpClient = new HttpClient())
                using (var MultipartFormDataContent = new MultipartFormDataContent())
                {
                    // The file name travels twice: once as its own form field named FileName, and
                    // again as the filename of the File part.
                    MultipartFormDataContent.Add(new StringContent(DataFileName), "FileName");
                    MultipartFormDataContent.Add(new ByteArrayContent(DataFile), "File", DataFileName);

                    // Data alone with the default empty DataName is silently dropped. Dox uploads
                    // pass DataName "DoxInput" so the part is included.
                    if(Data != null && !string.IsNullOrWhiteSpace(DataName))
                        MultipartFormDataContent.Add(new StringContent(JsonConvert.SerializeObject(Data)), DataName);

                    // Multipart boundary and Content-Type header are generated by
                    // MultipartFormDataContent. The response body is parsed whatever the status.
                    var Result = await HttpClient.PostAsync(Url, MultipartFormDataContent).ConfigureAwait(false);

                    var ResultContent = await Result.Content.ReadAsStringAsync().ConfigureAwait(false);
                    return JsonConvert.DeserializeObject<TE>(ResultContent);
                }
            }
            catch (Exception)
            {
                return default(TE);
            }
        }
        /// <summary>
        /// Same multipart layout and guard as DoHttpPostFileAsync, but the result is only whether
        /// the status is exactly 200 OK.
        /// </summary>
        public async Task<bool> DoHttpPostFileBooleanAsync(string Url, byte[] DataFile, string DataFileName, object Data = null, string DataName = "")
        {
            try
            {
                if (DataFile == null || DataFile?.Length == 0 || string.IsNullOrWhiteSpace(DataFileName)) return false;

                using (HttpClient HttpClient = new HttpClient())
                using (var MultipartFormDataContent = new MultipartFormDataContent())
                {
                    MultipartFormDataContent.Add(new StringContent(DataFileName), "FileName");
                    MultipartFormDataContent.Add(new ByteArrayContent(DataFile), "File", DataFileName);

                    if (Data != null && !string.IsNullOrWhiteSpace(DataName))
                        MultipartFormDataContent.Add(new StringContent(JsonConvert.SerializeObject(Data)), DataName);

                    var Result = await HttpClient.PostAsync(Url, MultipartFormDataContent).ConfigureAwait(false);
                    return Result.StatusCode == System.Net.HttpStatusCode.OK;
                }
            }
            catch (Exception)
            {
                return false;
            }
        }
        #endregion

        #region Public Interface

        #region GET

        /// <summary>
        /// GETs {BaseUrl}/{session}/{AppUrl}/get/all. Returns null on a non-200 status or an error,
        /// not an empty list.
        /// </summary>
        public virtual async Task<IList<T>> GetAllAsync(Guid SessionId)
        {
            try
            {
                var Url = new Uri(string.Format("{0}/{1}/{2}/get/all", this.BaseUrl, SessionId.ToString(BaseProxy<T>.STRING_GUID_FORMAT), this.AppUrl)).AbsoluteUri;
                return await this.DoHttpGetAsync<IList<T>>(Url);
            }
            catch (Exception)
            {
                return null;
            }
        }

        public virtual async Task<T> GetByIdAsync(Guid SessionId, Guid Id)
        {
            try
            {
                // Both the session and the entity id use the "D" format, giving .../get/{id} with
                // a hyphenated GUID.
                var Url = new Uri(string.Format("{0}/{1}/{2}/get/{3}", this.BaseUrl, SessionId.ToString(BaseProxy<T>.STRING_GUID_FORMAT), this.AppUrl, Id.ToString(BaseProxy<T>.STRING_GUID_FORMAT))).AbsoluteUri;
                return await this.DoHttpGetAsync<T>(Url);
            }
            catch (Exception)
            {
                return default(T);
            }
        }

        /// <summary>
        /// Filters with a lambda. The expression is turned into a string by the shared Converter
        /// and posted with Type SystemLinq plus Page and PageSize.
        /// </summary>
        public virtual async Task<IList<T>> GetAsync(Guid SessionId, Expression<Func<T, bool>> Expression, int Page = 0, int PageSize = 0)
        {
            try
            {
                if (Expression == null)
                    return null;

                // Serialization happens on the client. A blank result means nothing is sent and
                // the method returns null.
                string ExpressionString = await expression.Converter.SerializeAsync<T>(Expression);
                    
                if (string.IsNullOrWhiteSpace(ExpressionString))
                    return null;

                var Url = new Uri(string.Format("{0}/{1}/{2}/get", this.BaseUrl, SessionId.ToString(BaseProxy<T>.STRING_GUID_FORMAT), this.AppUrl)).AbsoluteUri;

                // Page and PageSize default to 0 and are sent unchanged. What 0 means is decided
                // by the receiving side.
                return await this.DoHttpPostGenericAsync<IList<T>>(Url, new model.core.data.Expression { ExpressionString = ExpressionString, Type = model.core.data.ExpressionType.SystemLinq, Page = Page, PageSize = PageSize }).ConfigureAwait(false);
            }
            catch (Exception)
            {
                return null;
            }
        }
        /// <summary>
        /// Takes a prepared Expression whose ExpressionString is sent as is. A null or blank string
        /// returns null without a request.
        /// </summary>
        public virtual async Task<IList<T>> GetAsync(Guid SessionId, model.core.data.Expression Expression)
        {
            try
            {
                if (Expression == null)
                    return null;

                if (string.IsNullOrWhiteSpace(Expression.ExpressionString))
                    return null;

                // Overwrites Type on the caller's object, so after the call the passed Expression
                // always reads Custom.
                Expression.Type = model.core.data.ExpressionType.Custom;

                var Url = new Uri(string.Format("{0}/{1}/{2}/get", this.BaseUrl, SessionId.ToString(BaseProxy<T>.STRING_GUID_FORMAT), this.AppUrl)).AbsoluteUri;

                // Both GetAsync overloads post to the same /get route. Only the Type field in the
                // body tells SystemLinq from Custom.
                return await this.DoHttpPostGenericAsync<IList<T>>(Url, Expression).ConfigureAwait(false);
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Single-result form of the lambda query, posted to /get/one without paging. Returns
        /// default for a null or unserializable expression.
        /// </summary>
        public virtual async Task<T> GetOneAsync(Guid SessionId, Expression<Func<T, bool>> Expression)
        {
            try
            {
                if (Expression == null)
                    return default(T);

                string ExpressionString = await expression.Converter.SerializeAsync<T>(Expression);

                if (string.IsNullOrWhiteSpace(ExpressionString))
                    return default(T);

                var Url = new Uri(string.Format("{0}/{1}/{2}/get/one", this.BaseUrl, SessionId.ToString(BaseProxy<T>.STRING_GUID_FORMAT), this.AppUrl)).AbsoluteUri;

                return await this.DoHttpPostGenericAsync<T>(Url, new model.core.data.Expression { ExpressionString = ExpressionString, Type = model.core.data.ExpressionType.SystemLinq }).ConfigureAwait(false);
            }
            catch (Exception)
            {
                return default(T);
            }
        }
        /// <summary>
        /// Custom-expression form of GetOneAsync. It mutates the caller's Expression.Type to Custom
        /// before posting.
        /// </summary>
        public virtual async Task<T> GetOneAsync(Guid SessionId, model.core.data.Expression Expression)
        {
            try
            {
                if (Expression == null)
                    return default(T);

                if (string.IsNullOrWhiteSpace(Expression.ExpressionString))
                    return default(T);

                Expression.Type = model.core.data.ExpressionType.Custom;

                var Url = new Uri(string.Format("{0}/{1}/{2}/get/one", this.BaseUrl, SessionId.ToString(BaseProxy<T>.STRING_GUID_FORMAT), this.AppUrl)).AbsoluteUri;

                return await this.DoHttpPostGenericAsync<T>(Url, Expression).ConfigureAwait(false);
            }
            catch (Exception)
            {
                return default(T);
            }
        }

        /// <summary>
        /// Posts the lambda expression to /get/query and deserializes into object. Newtonsoft then
        /// yields a JSON token such as a JObject or JArray, not T.
        /// </summary>
        public virtual async Task<object> GetQueryAsync(Guid SessionId, Expression<Func<T, bool>> Expression)
        {
            try
            {
                if (Expression == null)
                    return null;

                string ExpressionString = await expression.Converter.SerializeAsync<T>(Expression);

                if (string.IsNullOrWhiteSpace(ExpressionString))
                    return null;

                var Url = new Uri(string.Format("{0}/{1}/{2}/get/query", this.BaseUrl, SessionId.ToString(BaseProxy<T>.STRING_GUID_FORMAT), this.AppUrl)).AbsoluteUri;

                return await this.DoHttpPostGenericAsync<object>(Url, new model.core.data.Expression { ExpressionString = ExpressionString, Type = model.core.data.ExpressionType.SystemLinq }).ConfigureAwait(false);
            }
            catch (Exception)
            {
                return null;
            }
        }
        /// <summary>
        /// Custom-expression form of GetQueryAsync. It sets Type to Custom on the passed object and
        /// returns the untyped JSON result.
        /// </summary>
        public virtual async Task<object> GetQueryAsync(Guid SessionId, model.core.data.Expression Expression)
        {
            try
            {
                if (Expression == null)
                    return null;

                if (string.IsNullOrWhiteSpace(Expression.ExpressionString))
                    return null;

                Expression.Type = model.core.data.ExpressionType.Custom;

                var Url = new Uri(string.Format("{0}/{1}/{2}/get/query", this.BaseUrl, SessionId.ToString(BaseProxy<T>.STRING_GUID_FORMAT), this.AppUrl)).AbsoluteUri;

                return await this.DoHttpPostGenericAsync<object>(Url, Expression).ConfigureAwait(false);
            }
            catch (Exception)
            {
                return null;
            }
        }

        #endregion

        #region ADD

        /// <summary>
        /// POSTs the entity as JSON to /add. True only on 200 OK, and any returned body is
        /// discarded.
        /// </summary>
        public virtual async Task<bool> AddAsync(Guid SessionId, T Entity)
        {
            try
            {
                var Url = new Uri(string.Format("{0}/{1}/{2}/add", this.BaseUrl, SessionId.ToString(BaseProxy<T>.STRING_GUID_FORMAT), this.AppUrl)).AbsoluteUri;
                return await this.DoHttpPostBooleanAsync(Url, Entity);
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Sends the whole sequence as one JSON array to /add/range. A null sequence sends an empty
        /// POST body.
        /// </summary>
        public virtual async Task<bool> AddRangeAsync(Guid SessionId, IEnumerable<T> Entitys)
        {
            try
            {
                var Url = new Uri(string.Format("{0}/{1}/{2}/add/range", this.BaseUrl, SessionId.ToString(BaseProxy<T>.STRING_GUID_FORMAT), this.AppUrl)).AbsoluteUri;
                return await this.DoHttpPostBooleanAsync(Url, Entitys);
            }
            catch (Exception)
            {
                return false;
            }
        }

        #endregion

        #region REMOVE

        /// <summary>
        /// Removes by a prepared expression. A null object or blank ExpressionString returns false
        /// without a request, and Type is forced to Custom.
        /// </summary>
        public virtual async Task<bool> RemoveAsync(Guid SessionId, model.core.data.Expression Expression)
        {
            try
            {
                if (Expression == null)
                    return false;

                if (string.IsNullOrWhiteSpace(Expression.ExpressionString))
                    return false;

                Expression.Type = model.core.data.ExpressionType.Custom;

                var Url = new Uri(string.Format("{0}/{1}/{2}/remove", this.BaseUrl, SessionId.ToString(BaseProxy<T>.STRING_GUID_FORMAT), this.AppUrl)).AbsoluteUri;

                return await this.DoHttpPostBooleanAsync(Url, Expression);
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Removes by lambda. It serializes the expression like GetAsync and posts it to the same
        /// /remove route with Type SystemLinq.
        /// </summary>
        public virtual async Task<bool> RemoveAsync(Guid SessionId, Expression<Func<T, bool>> Expression)
        {
            try
            {
                if (Expression == null)
                    return false;

                string ExpressionString = await expression.Converter.SerializeAsync<T>(Expression);

                if (string.IsNullOrWhiteSpace(ExpressionString))
                    return false;

                var Url = new Uri(string.Format("{0}/{1}/{2}/remove", this.BaseUrl, SessionId.ToString(BaseProxy<T>.STRING_GUID_FORMAT), this.AppUrl)).AbsoluteUri;
                    
                return await this.DoHttpPostBooleanAsync(Url, new model.core.data.Expression { ExpressionString = ExpressionString, Type = model.core.data.ExpressionType.SystemLinq });
            }
            catch (Exception)
            {
                return false;
            }
        }

        public virtual async Task<bool> RemoveByIdAsync(Guid SessionId, Guid Id)
        {
            try
            {
                var Url = new Uri(string.Format("{0}/{1}/{2}/remove/{3}", this.BaseUrl, SessionId.ToString(BaseProxy<T>.STRING_GUID_FORMAT), this.AppUrl, Id.ToString(BaseProxy<T>.STRING_GUID_FORMAT))).AbsoluteUri;

                // Null data makes the helper send an empty POST, since the id is carried only in
                // the path.
                return await this.DoHttpPostBooleanAsync(Url, null);
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Posts the entities as a JSON array to /remove/range. True only on 200 OK.
        /// </summary>
        public virtual async Task<bool> RemoveRangeAsync(Guid SessionId, IEnumerable<T> Entitys)
        {
            try
            {
                var Url = new Uri(string.Format("{0}/{1}/{2}/remove/range", this.BaseUrl, SessionId.ToString(BaseProxy<T>.STRING_GUID_FORMAT), this.AppUrl)).AbsoluteUri;
                    
                return await this.DoHttpPostBooleanAsync(Url, Entitys);
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Empty POST to /remove/all for this entity route. Success is a 200 OK response.
        /// </summary>
        public virtual async Task<bool> RemoveAllAsync(Guid SessionId)
        {
            try
            {
                var Url = new Uri(string.Format("{0}/{1}/{2}/remove/all", this.BaseUrl, SessionId.ToString(BaseProxy<T>.STRING_GUID_FORMAT), this.AppUrl)).AbsoluteUri;
                
                return await this.DoHttpPostBooleanAsync(Url, null);
            }
            catch (Exception)
            {
                return false;
            }
        }

        #endregion

        #region UPDATE

        /// <summary>
        /// Posts the entity as JSON to /update. Returns true only on 200 OK and false on any error.
        /// </summary>
        public virtual async Task<bool> UpdateAsync(Guid SessionId, T Entity)
        {
            try
            {
                var Url = new Uri(string.Format("{0}/{1}/{2}/update", this.BaseUrl, SessionId.ToString(BaseProxy<T>.STRING_GUID_FORMAT), this.AppUrl)).AbsoluteUri;
                return await this.DoHttpPostBooleanAsync(Url, Entity);
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Sends the whole sequence as one JSON array to /update/range and reports 200 OK as
        /// success.
        /// </summary>
        public virtual async Task<bool> UpdateRangeAsync(Guid SessionId, IEnumerable<T> Entitys)
        {
            try
            {
                var Url = new Uri(string.Format("{0}/{1}/{2}/update/range", this.BaseUrl, SessionId.ToString(BaseProxy<T>.STRING_GUID_FORMAT), this.AppUrl)).AbsoluteUri;
                return await this.DoHttpPostBooleanAsync(Url, Entitys);
            }
            catch (Exception)
            {
                return false;
            }
        }

        #endregion

        #endregion
    }
}
