/*
 * Runs the generic entity calls of the proxies against the server: add, read by id, read all,
 * query, update and remove, mostly on Dox records. Queries come in two forms: a LINQ predicate
 * that the proxy turns into text, or a ready Expression string. Results come back as typed lists,
 * single items or an untyped JArray. AddDoxsAsync stores plain Dox records with fresh ids in
 * this.Folder through AddRangeAsync, with no file content.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

using com.galnotia.sw.client.proxy.standard;

using Newtonsoft.Json.Linq;

using Xunit;

using model = com.galnotia.sw.model;
using proxy = com.galnotia.sw.client.proxy.standard;
using Expression = com.galnotia.sw.model.core.data.Expression;

namespace Tests
{
    public class EntityTests : DoxProxyTests
    {
        public EntityTests(ServerFixture Server) : base(Server) { }

        private async Task<List<model.local.morpheus.Dox>> AddDoxsAsync(params string[] Names)
        {
            var Doxs = Names.Select(x => new model.local.morpheus.Dox { Id = Guid.NewGuid(), Name = x, DirectoryId = this.Folder }).ToList();
            Assert.True(await this.Proxy.AddRangeAsync(this.SessionId, Doxs));
            return Doxs;
        }

        /// <summary>
        /// Generic round trip for any BaseProxy: the added id must appear in GetAll and come back
        /// from GetById, while a random id must give null.
        /// </summary>
        private async Task AddsAndReadsBack<T>(BaseProxy<T> Proxy) where T : model.BaseClass, new()
        {
            var Entity = new T { Id = Guid.NewGuid() };
            Assert.True(await Proxy.AddAsync(this.SessionId, Entity));
            Assert.Contains(await Proxy.GetAllAsync(this.SessionId), x => x.Id == Entity.Id);
            Assert.Equal(Entity.Id, (await Proxy.GetByIdAsync(this.SessionId, Entity.Id)).Id);
            Assert.Null(await Proxy.GetByIdAsync(this.SessionId, Guid.NewGuid()));
        }

        [Fact]
        public async Task ReadAllAndByIdOnEachProxy()
        {
            var ConnectionString = this.Server.ConnectionString;
            // Every entity proxy gets the same round trip, each built from the shared connection
            // string.
            await this.AddsAndReadsBack(new proxy.core.system.Language(ConnectionString));
            await this.AddsAndReadsBack(new proxy.core.system.ItemIndex(ConnectionString));
            await this.AddsAndReadsBack(new proxy.local.hannibal.Report(ConnectionString));
            await this.AddsAndReadsBack(new proxy.local.morpheus.Directory(ConnectionString));
            await this.AddsAndReadsBack(new proxy.local.morpheus.DoxAttribute(ConnectionString));
            await this.AddsAndReadsBack(new proxy.local.morpheus.DoxIndex(ConnectionString));
            await this.AddsAndReadsBack(new proxy.local.morpheus.DoxQueued(ConnectionString));
            await this.AddsAndReadsBack(new proxy.local.morpheus.DoxType(ConnectionString));
            await this.AddsAndReadsBack(new proxy.local.morpheus.Dox(ConnectionString));
        }

        [Fact]
        public async Task QueryByLinqPredicate()
        {
            await this.AddDoxsAsync("p1.txt", "p2.txt", "p3.txt", "other.txt");
            var Folder = this.Folder;

            // Pages are zero-based and sized by the last argument: page 0 of size 2 holds p1 and
            // p2, and page 1 holds only p3, in the order they were added.
            var First = await this.Proxy.GetAsync(this.SessionId, x => x.DirectoryId == Folder && x.Name.StartsWith("p"), 0, 2);
            var Second = await this.Proxy.GetAsync(this.SessionId, x => x.DirectoryId == Folder && x.Name.StartsWith("p"), 1, 2);
            Assert.Equal(new[] { "p1.txt", "p2.txt" }, First.Select(x => x.Name));
            Assert.Equal("p3.txt", Assert.Single(Second).Name);

            Assert.Equal("other.txt", (await this.Proxy.GetOneAsync(this.SessionId, x => x.DirectoryId == Folder && !x.Name.StartsWith("p"))).Name);
            // GetQueryAsync returns untyped JSON, read here as a JArray; Contains("p") matches the
            // three p names but not other.txt.
            Assert.Equal(3, ((JArray)await this.Proxy.GetQueryAsync(this.SessionId, x => x.DirectoryId == Folder && x.Name.Contains("p"))).Count);

            Assert.Null(await this.Proxy.GetOneAsync(this.SessionId, x => x.Name == "missing"));
            // ToUpper has no serialized form, so GetAsync gives null.
            Assert.Null(await this.Proxy.GetAsync(this.SessionId, x => x.Name.ToUpper() == "P1.TXT", 0, 0));
        }

        [Fact]
        public async Task QueryByCustomExpression()
        {
            await this.AddDoxsAsync("c1.txt", "c2.txt");
            // The Guid is compared with a quoted string inside the query text.
            var Where = string.Format("DirectoryId == \"{0}\" && Name == \"c2.txt\"", this.Folder);

            Assert.Equal("c2.txt", Assert.Single(await this.Proxy.GetAsync(this.SessionId, new Expression { ExpressionString = Where })).Name);
            Assert.Equal("c2.txt", (await this.Proxy.GetOneAsync(this.SessionId, new Expression { ExpressionString = Where })).Name);
            Assert.Single((JArray)await this.Proxy.GetQueryAsync(this.SessionId, new Expression { ExpressionString = Where }));

            // Text that cannot be parsed makes GetAsync return null rather than throw.
            Assert.Null(await this.Proxy.GetAsync(this.SessionId, new Expression { ExpressionString = "Name ==" }));
        }

        [Fact]
        public async Task AddOneAndRange()
        {
            var Range = await this.AddDoxsAsync("r1.txt", "r2.txt");
            Assert.True(await this.Proxy.AddAsync(this.SessionId, new model.local.morpheus.Dox { Name = "one.txt", DirectoryId = this.Folder }));

            var Folder = this.Folder;
            var Added = await this.Proxy.GetAsync(this.SessionId, x => x.DirectoryId == Folder, 0, 0);
            // Page size 0 returns every match, in insertion order: the range's two first, then the
            // single add.
            Assert.Equal(new[] { "r1.txt", "r2.txt", "one.txt" }, Added.Select(x => x.Name));
            Assert.Equal(Range[0].Id, Added[0].Id);
            // The single Dox was sent without an Id, so a non-empty one must have been assigned.
            Assert.NotEqual(Guid.Empty, Added[2].Id);
        }

        [Fact]
        public async Task UpdateOneAndRange()
        {
            var Doxs = await this.AddDoxsAsync("u1.txt", "u2.txt");

            Doxs[0].Name = "one.txt";
            Assert.True(await this.Proxy.UpdateAsync(this.SessionId, Doxs[0]));
            // The range update builds on the first one: Doxs[0] is already one.txt locally, so it
            // becomes range-one.txt.
            Doxs.ForEach(x => x.Name = "range-" + x.Name);
            Assert.True(await this.Proxy.UpdateRangeAsync(this.SessionId, Doxs));
            Assert.Equal("range-one.txt", (await this.Proxy.GetByIdAsync(this.SessionId, Doxs[0].Id)).Name);
            Assert.Equal("range-u2.txt", (await this.Proxy.GetByIdAsync(this.SessionId, Doxs[1].Id)).Name);

            // Updating an id that is not stored fails instead of adding it.
            Assert.False(await this.Proxy.UpdateAsync(this.SessionId, new model.local.morpheus.Dox { Id = Guid.NewGuid() }));
        }

        [Fact]
        public async Task RemoveInEachWay()
        {
            var Doxs = await this.AddDoxsAsync("x1.txt", "x2.txt", "x3.txt", "x4.txt", "x5.txt", "x6.txt");
            var Folder = this.Folder;
            async Task<IEnumerable<string>> NamesLeft() => (await this.Proxy.GetAsync(this.SessionId, x => x.DirectoryId == Folder, 0, 0)).Select(x => x.Name);

            // This string has no folder condition, so it would also remove any x1.txt stored
            // elsewhere.
            Assert.True(await this.Proxy.RemoveAsync(this.SessionId, new Expression { ExpressionString = "Name == \"x1.txt\"" }));
            Assert.True(await this.Proxy.RemoveAsync(this.SessionId, x => x.DirectoryId == Folder && x.Name == "x2.txt"));
            Assert.True(await this.Proxy.RemoveByIdAsync(this.SessionId, Doxs[2].Id));
            // Skip(3).Take(2) removes x4 and x5, leaving only x6 of the six.
            Assert.True(await this.Proxy.RemoveRangeAsync(this.SessionId, Doxs.Skip(3).Take(2)));
            Assert.Equal(new[] { "x6.txt" }, await NamesLeft());

            // x3 is already gone, so removing it again by id reports false.
            Assert.False(await this.Proxy.RemoveByIdAsync(this.SessionId, Doxs[2].Id));

            // RemoveAll clears every Dox record, not only this folder's, as the empty GetAll then
            // confirms.
            Assert.True(await this.Proxy.RemoveAllAsync(this.SessionId));
            Assert.Empty(await this.Proxy.GetAllAsync(this.SessionId));
        }
    }
}
