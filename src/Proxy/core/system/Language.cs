/*
 * Typed proxy for model.core.system.Language. It takes every request method from BaseProxy and
 * only provides its route segment.
 */
using System.Net.Http;
using System.Net.Http.Headers;

using Newtonsoft.Json;

namespace com.galnotia.sw.client.proxy.standard.core.system
{
    public class Language : BaseProxy<model.core.system.Language>
    {
        public Language(string ConnectionString) : base(ConnectionString) { }

        public override string AppUrl
        {
            get
            {
                return "sw/core/system/language";
            }
        }
    }
}
