/*
 * Checks the Session client against the running server: pinging with an application token, logging
 * in and out, changing a password and back, and listing and registering mandates. Every test in
 * this class shares one ServerFixture. Changes made here to the server's state, such as a new
 * password, therefore stay visible to later tests in the class.
 */
using System;
using System.Linq;
using System.Threading.Tasks;

using com.galnotia.sw.client.proxy.standard.core.system;
using com.galnotia.sw.model.client.system;

using Xunit;

namespace Tests
{
    public class SessionTests : IClassFixture<ServerFixture>
    {
        private readonly ServerFixture Server;
        private readonly Session Session;

        public SessionTests(ServerFixture Server)
        {
            this.Server = Server;
            this.Session = new Session(Server.ConnectionString);
        }

        [Fact]
        public async Task PingKnowsTheApplicationToken()
        {
            // The first token in the server's configuration is accepted, while a random guid is
            // not.
            Assert.True(await this.Session.PingAsync(Guid.Parse(this.Server.App.Configuration["ApplicationTokens:0"])));
            Assert.False(await this.Session.PingAsync(Guid.NewGuid()));
        }

        [Fact]
        public async Task LoginAndLogout()
        {
            // A bad password gives Guid.Empty rather than an exception.
            Assert.Equal(Guid.Empty, await this.Session.LoginAsync(new Credential { UserName = this.Server.Credential.UserName, Password = "wrong" }));

            var SessionId = await this.Session.LoginAsync(this.Server.Credential);
            var Proxy = new com.galnotia.sw.client.proxy.standard.local.morpheus.Dox(this.Server.ConnectionString);
            // While the session is live, a proxy call returns a value.
            Assert.NotNull(await Proxy.GetAllAsync(SessionId));

            Assert.True(await this.Session.LogoutAsync(SessionId));
            // Logout reports true only once for a given session.
            Assert.False(await this.Session.LogoutAsync(SessionId));
            // After logout the same session id gets null or false from the proxy and the session
            // calls alike.
            Assert.Null(await Proxy.GetAllAsync(SessionId));
            Assert.False(await Proxy.AddAsync(SessionId, new com.galnotia.sw.model.local.morpheus.Dox()));
            Assert.Null(await this.Session.GetMandateAsync(SessionId));
        }

        [Fact]
        public async Task ChangePassword()
        {
            var Credential = this.Server.Credential;
            // The new password mixes characters that have special meaning in URLs.
            var Next = "n?x#/1 %";
            var SessionId = await this.Session.LoginAsync(Credential);

            Assert.False(await this.Session.ChangePasswordAsync(SessionId, "wrong", Next));
            Assert.True(await this.Session.ChangePasswordAsync(SessionId, Credential.Password, Next));
            // The old password stops working as soon as the change succeeds.
            Assert.Equal(Guid.Empty, await this.Session.LoginAsync(Credential));
            Assert.NotEqual(Guid.Empty, await this.Session.LoginAsync(new Credential { UserName = Credential.UserName, Password = Next }));

            // Restores the configured password, since other tests in this class still log in with
            // the credential from configuration.
            Assert.True(await this.Session.ChangePasswordAsync(SessionId, Next, Credential.Password));
        }

        [Fact]
        public async Task ListAndRegisterMandate()
        {
            var SessionId = await this.Server.LoginAsync();

            var Mandates = await this.Session.GetMandateAsync(SessionId);
            // The configured first user is expected to hold exactly two mandates.
            Assert.Equal(2, Mandates.Count);
            Assert.False(string.IsNullOrEmpty(Mandates.First().Name));

            Assert.True(await this.Session.RegisterMandateAsync(SessionId, Mandates.First().Id));
            // A mandate id the server does not know is rejected.
            Assert.False(await this.Session.RegisterMandateAsync(SessionId, Guid.NewGuid()));
        }
    }
}
