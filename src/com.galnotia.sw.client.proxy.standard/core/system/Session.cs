/*
 * Wraps a remote session service as async HTTP calls, each built on a base server address read
 * from a connection string at construction. Login posts serialized credentials and yields a
 * session Guid, which logout, password change, mandate registration and mandate listing then carry
 * in their routes, so login has to come first. Ping takes an application token instead. Each call
 * creates and disposes its own HttpClient and treats only status 200 as success. Any other status
 * or thrown exception becomes false, Guid.Empty or null rather than escaping to the caller.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;

using com.galnotia.sw.client.proxy.standard.data;
using com.galnotia.sw.model.client.system;

using Newtonsoft.Json;

namespace com.galnotia.sw.client.proxy.standard.core.system
{
    public class Session
    {
        #region Constants

        private const string MEDIA_TYPE_HEADER_JSON = "application/json";
        private const string STRING_GUID_FORMAT = "D";

        #endregion //Constants

        #region Fields

        /// <summary>
        /// Set once in the constructor and prefixed to every route; each route starts with a slash,
        /// so the value is expected without a trailing one.
        /// </summary>
        private string BaseUrl = String.Empty;

        #endregion //Fields

        #region Constructors

        public Session(string ConnectionString) : base()
        {
            // Reads the "server" entry of the connection string as the root address for every
            // request this instance sends.
            this.BaseUrl =  ConnectionStringParser.GetValue(ConnectionString, "server");
        }

        #endregion //Constructors

        #region Methods

        public async Task<bool> PingAsync(Guid ApplicationToken)
        {
            try
            {
                using (var HttpClient = new HttpClient())
                {
                    // The Guid is formatted with its default hyphenated form, so the token appears
                    // in the path as five hex groups.
                    string Url = String.Format("{0}/sw/core/system/session/ping/{1}", this.BaseUrl, ApplicationToken);

                    var Result = await HttpClient.GetAsync(Url);

                    // Only 200 counts as success; a 204 or any other 2xx status still returns
                    // false.
                    if (Result.StatusCode == HttpStatusCode.OK)
                    {
                        return true;
                    }
                    else
                    {
                        return false;
                    }
                }
            }
            catch (Exception Ex)
            {
                return false;
            }
            finally
            {
            }
        }

        public async Task<Guid> LoginAsync(Credential Credential)
        {
            try
            {
                using (var HttpClient = new HttpClient())
                {
                    string Url = String.Format("{0}/sw/core/system/session/login", this.BaseUrl);
                    string StringEntity = JsonConvert.SerializeObject(Credential);

                    using (var StringContent = new StringContent(StringEntity))
                    {
                        // Replacing the content type drops the default text/plain header that
                        // StringContent sets, so the server sees application/json.
                        StringContent.Headers.ContentType = new MediaTypeHeaderValue(MEDIA_TYPE_HEADER_JSON);

                        var Result = await HttpClient.PostAsync(Url, StringContent);

                        if (Result.StatusCode == HttpStatusCode.OK)
                        {
                            var StringGuid = await Result.Content.ReadAsStringAsync();
                            // The body is a JSON string literal, so its surrounding quotes are
                            // stripped before parsing; a malformed body makes Guid.Parse throw
                            // FormatException, which the catch below turns into Guid.Empty.
                            StringGuid = StringGuid.Replace("\"", "");

                            return Guid.Parse(StringGuid);
                        }
                        else
                        {
                            // Guid.Empty is the failure signal, so callers cannot tell rejected
                            // credentials from an unreachable server.
                            return Guid.Empty;
                        }
                    }
                }
            }
            catch (Exception Ex)
            {
                return Guid.Empty;
            }
            finally
            {
            }
        }

        public async Task<bool> LogoutAsync(Guid SessionId)
        {
            try
            {
                using (var HttpClient = new HttpClient())
                {
                    {
                        string Url = String.Format("{0}/sw/core/system/session/logout/{1}", this.BaseUrl, SessionId);

                        // A null content sends the POST with no body; the session id travels only
                        // in the route.
                        var Result = await HttpClient.PostAsync(Url, null);

                        if (Result.StatusCode == HttpStatusCode.OK)
                        {
                            return true;
                        }
                        else
                        {
                            return false;
                        }
                    }
                }
            }
            catch (Exception Ex)
            {
                return false;
            }
            finally
            {
            }
        }

        public async Task<bool> ChangePasswordAsync(Guid SessionId, string PasswordCurrent, string PasswordNew)
        {
            try
            {
                using (var HttpClient = new HttpClient())
                {
                    // Each password is percent-encoded so characters such as '/' or '?' stay
                    // inside their own path segment; for example "a/b" becomes "a%2Fb". A null
                    // password makes EscapeDataString throw, and the method then returns false.
                    var Url = String.Format("{0}/sw/core/system/session/changepassword/{1}/{2}/{3}", this.BaseUrl, SessionId, Uri.EscapeDataString(PasswordCurrent), Uri.EscapeDataString(PasswordNew));

                    var Result = await HttpClient.GetAsync(Url);

                    if (Result.StatusCode == HttpStatusCode.OK)
                    {
                        return true;
                    }
                    else
                    {
                        return false;
                    }
                }
            }
            catch (Exception Ex)
            {
                return false;
            }
            finally
            {
            }
        }

        public async Task<bool> RegisterMandateAsync(Guid SessionId, Guid MandateId)
        {
            try
            {
                using (var HttpClient = new HttpClient())
                {
                    // Both the session and the mandate Guid are path segments, in that order.
                    string Url = String.Format("{0}/sw/core/system/session/register/mandate/{1}/{2}", this.BaseUrl, SessionId, MandateId);

                    var Result = await HttpClient.PostAsync(Url, null);

                    if (Result.StatusCode == HttpStatusCode.OK)
                    {
                        return true;
                    }
                    else
                    {
                        return false;
                    }
                }
            }
            catch (Exception Ex)
            {
                return false;
            }
            finally
            {
            }
        }

        public async Task<List<Mandate>> GetMandateAsync(Guid SessionId)
        {
            try
            {
                using (var HttpClient = new HttpClient())
                {
                    var Url = String.Format("{0}/sw/core/system/session/get/mandate/{1}", this.BaseUrl, SessionId);

                    var Result = await HttpClient.GetAsync(Url);

                    if (Result.StatusCode == HttpStatusCode.OK)
                    {
                        var StringJson = await Result.Content.ReadAsStringAsync();

                        // A 200 response whose body is the literal null also yields null here, the
                        // same value the failure branches return.
                        return JsonConvert.DeserializeObject<List<Mandate>>(StringJson);
                    }
                    else
                    {
                        // Null marks failure, unlike a 200 response with an empty JSON array,
                        // which yields an empty list.
                        return null;
                    }
                }
            }
            catch (Exception Ex)
            {
                return null;
            }
            finally
            {
            }
        }

        #endregion //Methods
    }
}
