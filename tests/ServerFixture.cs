/*
 * Runs the server in-process for a test class and gives tests a logged-in session against it.
 * ServerFixture builds the application with an OS-chosen port and a private outbox folder, starts
 * it, then derives the connection string from the address it actually bound. xUnit creates one
 * fixture per test class and runs its InitializeAsync before the class is constructed, so
 * ConnectionString is set by the time DoxProxyTests reads it. Each test gets its own DoxProxyTests
 * instance, which logs in again and draws a new Folder guid.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

using com.galnotia.sw.client.proxy.standard.core.system;
using com.galnotia.sw.model.client.system;

using Microsoft.AspNetCore.Builder;

using Xunit;

using proxy = com.galnotia.sw.client.proxy.standard;

namespace Tests
{
    /// <summary>Starts the stand-in SW server on a free loopback port for one test class.</summary>
    public class ServerFixture : IAsyncLifetime
    {
        public WebApplication App;
        public string ConnectionString;
        /// <summary>
        /// The guid, in "N" form, gives every fixture its own outbox directory under the temp path.
        /// </summary>
        public string Outbox = Path.Combine(Path.GetTempPath(), "sw-outbox-" + Guid.NewGuid().ToString("N"));

        /// <summary>
        /// Built on each read from the first configured user, so it always carries the configured
        /// password, not one changed at run time.
        /// </summary>
        public Credential Credential => new Credential { UserName = this.App.Configuration["Users:0:UserName"], Password = this.App.Configuration["Users:0:Password"] };

        public async Task InitializeAsync()
        {
            // Port 0 lets the OS choose a free port.
            this.App = SwServer.Program.Create(new[] { "--urls", "http://127.0.0.1:0", "--Outbox", this.Outbox, "--Logging:LogLevel:Default", "Warning" });
            await this.App.StartAsync();
            // Read after StartAsync, when Urls holds the bound address with its real port.
            this.ConnectionString = "server=" + this.App.Urls.First();
        }

        public Task<Guid> LoginAsync() => new Session(this.ConnectionString).LoginAsync(this.Credential);

        public async Task DisposeAsync() => await this.App.DisposeAsync();
    }

    /// <summary>A test class that works through the Dox proxy, logged in, on a directory of its own.</summary>
    public abstract class DoxProxyTests : IClassFixture<ServerFixture>, IAsyncLifetime
    {
        protected readonly ServerFixture Server;
        protected readonly proxy.local.morpheus.Dox Proxy;
        protected readonly Guid Folder = Guid.NewGuid();
        protected Guid SessionId;

        protected DoxProxyTests(ServerFixture Server)
        {
            this.Server = Server;
            this.Proxy = new proxy.local.morpheus.Dox(Server.ConnectionString);
        }

        /// <summary>
        /// xUnit calls this after the constructor and before each test, so every test starts with a
        /// fresh session.
        /// </summary>
        public async Task InitializeAsync() => this.SessionId = await this.Server.LoginAsync();

        public Task DisposeAsync() => Task.CompletedTask;
    }
}
