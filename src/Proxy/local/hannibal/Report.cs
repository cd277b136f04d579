/*
 * Typed proxy for model.local.hannibal.Report. It reuses all BaseProxy request methods and only
 * defines the route segment.
 */
using System.Net.Http;
using System.Net.Http.Headers;

using Newtonsoft.Json;

namespace com.galnotia.sw.client.proxy.standard.local.hannibal
{
    public class Report : BaseProxy<model.local.hannibal.Report>
    {
        public Report(string ConnectionString) : base(ConnectionString) { }

        public override string AppUrl
        {
            get
            {
                return "sw/local/hannibal/report";
            }
        }
    }
}
