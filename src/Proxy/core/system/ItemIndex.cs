/*
 * Typed proxy for model.core.system.ItemIndex. It inherits every CRUD and query call from
 * BaseProxy and only supplies the route segment.
 */
using System.Net.Http;
using System.Net.Http.Headers;

using Newtonsoft.Json;

namespace com.galnotia.sw.client.proxy.standard.core.system
{
    public class ItemIndex : BaseProxy<model.core.system.ItemIndex>
    {
        public ItemIndex(string ConnectionString) : base(ConnectionString) { }

        public override string AppUrl
        {
            get
            {
                return "sw/core/system/itemindex";
            }
        }
    }
}
