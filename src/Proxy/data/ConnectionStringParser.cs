/*
 * Reads one value from a semicolon-separated Key=Value connection string and returns an empty
 * string, rather than throwing, whenever the value cannot be found.
 */
using System;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;

using Newtonsoft.Json;

namespace com.galnotia.sw.client.proxy.standard.data
{
    public static class ConnectionStringParser
    {
        public static string GetValue(string ConnectionString, string Key)
        {
            try
            {
                if (String.IsNullOrWhiteSpace(ConnectionString) || String.IsNullOrWhiteSpace(Key))
                    throw new ArgumentException("Connection string or key are empty.");

                var All = ConnectionString.Split(';');
                var Get = All.Where(x => x.StartsWith(Key + "=", StringComparison.InvariantCulture));

                if (Get == null || !Get.Any())
                    throw new ArgumentException(string.Format("Connection string doesn't contain a {0} property.", Key));

                // A key that starts more than one segment makes SingleOrDefault throw, and the
                // catch turns that into an empty string.
                var Result = All.SingleOrDefault(x => x.StartsWith(Key + "=", StringComparison.InvariantCulture));
                // Only the text between the first and second '=' is returned, so "Token=a=b" gives
                // "a".
                return Result.Split('=')[1];
            }
            catch(Exception)
            {
                return string.Empty;
            }
        }
    }
}
