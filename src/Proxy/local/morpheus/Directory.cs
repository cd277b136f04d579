/*
 * Ties the local morpheus Directory model to BaseProxy and passes the connection string unchanged
 * to the base constructor.
 */
using System.Net.Http;
using System.Net.Http.Headers;

using Newtonsoft.Json;

namespace com.galnotia.sw.client.proxy.standard.local.morpheus
{
    public class Directory : BaseProxy<model.local.morpheus.Directory>
    { 
        public Directory(string ConnectionString) : base(ConnectionString) { }

        public override string AppUrl
        {
            get
            {
                // A fixed relative path with no leading slash.
                return "sw/local/morpheus/directory";
            }
        }
    }
}
