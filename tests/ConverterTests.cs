/*
 * Checks two client helpers: reading one key out of a semicolon-separated connection string, and
 * turning a typed LINQ predicate into query text. The text is proved by running it with
 * System.Linq.Dynamic.Core over the same list, so it counts as right only when it picks the same
 * items in the same order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Dynamic.Core;
using System.Linq.Expressions;
using System.Threading.Tasks;

using com.galnotia.sw.client.proxy.standard.data;
using com.galnotia.sw.core.system.linq.expressions.expression;
using com.galnotia.sw.model.local.morpheus;

using Xunit;

namespace Tests
{
    public class ConverterTests
    {
        [Fact]
        public async Task ConnectionStringGivesTheServerOrEmpty()
        {
            // The key must match whole: serverpool=2 is skipped, and a missing key yields an empty
            // string, not null.
            Assert.Equal("http://127.0.0.1:5080", ConnectionStringParser.GetValue("timeout=5;server=http://127.0.0.1:5080", "server"));
            Assert.Equal("http://127.0.0.1:5080", ConnectionStringParser.GetValue("serverpool=2;server=http://127.0.0.1:5080", "server"));
            Assert.Equal("", ConnectionStringParser.GetValue("timeout=5", "server"));

            var Proxy = new com.galnotia.sw.client.proxy.standard.local.morpheus.Dox("timeout=5");
            Assert.Null(await Proxy.GetAllAsync(Guid.NewGuid()));
        }

        [Fact]
        public async Task TextParsedBackSelectsWhatThePredicateSelects()
        {
            var Folder = Guid.NewGuid();
            // Embedded quotes here and the backslash in b\\c.pdf check that string constants are
            // escaped in the text.
            var Quoted = "say \"hi\"";
            var Doxs = new List<Dox>
            {
                new Dox { Name = Quoted, DirectoryId = Folder },
                new Dox { Name = "a.txt" },
                new Dox { Name = "b\\c.pdf", DirectoryId = Folder }
            };
            var Predicates = new List<Expression<Func<Dox, bool>>>
            {
                x => x.Name == Quoted,
                x => x.DirectoryId == Folder && !(x.Name == Quoted),
                x => x.Name.Contains(".t") || x.Name.StartsWith("b\\"),
                x => x.DirectoryId != Guid.Empty
            };

            foreach (var Predicate in Predicates)
            {
                var Text = await Converter.SerializeAsync(Predicate);
                Assert.Equal(Doxs.Where(Predicate.Compile()), Doxs.AsQueryable().Where(Text));
            }

            // ToUpper has no serialized form, and the converter signals that with null.
            Assert.Null(await Converter.SerializeAsync<Dox>(x => x.Name.ToUpper() == "A"));
        }
    }
}
