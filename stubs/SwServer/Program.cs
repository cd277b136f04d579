// Stand-in for the SW application server: the session, entity and document paths that the proxies
// call, with all data held in memory. It is not the SW server and keeps nothing between starts.
using System.Collections.Concurrent;
using System.Linq.Dynamic.Core;
using System.Net.Mail;
using System.Text;
using System.Text.Json;

using com.galnotia.sw.model;
using com.galnotia.sw.model.client.system;
using com.galnotia.sw.model.core.data;
using com.galnotia.sw.model.core.system;
using com.galnotia.sw.model.local.hannibal;
using com.galnotia.sw.model.local.morpheus;

using Directory = com.galnotia.sw.model.local.morpheus.Directory;

namespace SwServer
{
    public static class Program
    {
        #region Classes

        private class Live
        {
            public string UserName;
            public Guid MandateId;
        }

        #endregion //Classes

        #region Methods

        public static void Main(string[] Args) => Create(Args).Run();

        public static WebApplication Create(string[] Args)
        {
            var App = WebApplication.CreateBuilder(new WebApplicationOptions { Args = Args, ContentRootPath = AppContext.BaseDirectory }).Build();
            var Settings = App.Configuration;

            var Passwords = Settings.GetSection("Users").GetChildren().ToDictionary(x => x["UserName"], x => x["Password"]);
            var Tokens = Settings.GetSection("ApplicationTokens").Get<List<Guid>>() ?? new List<Guid>();
            var Mandates = Settings.GetSection("Mandates").Get<List<Mandate>>() ?? new List<Mandate>();
            var Sessions = new ConcurrentDictionary<Guid, Live>();

            #region Session

            var SessionUrls = App.MapGroup("/sw/core/system/session");

            SessionUrls.MapGet("ping/{token}", (Guid token) => Tokens.Contains(token) ? Results.Ok() : Results.Unauthorized());

            SessionUrls.MapPost("login", (Credential Credential) =>
            {
                lock (Passwords)
                {
                    if (Credential.UserName == null || !Passwords.TryGetValue(Credential.UserName, out var Password) || Password != Credential.Password)
                        return Results.Unauthorized();
                }

                var SessionId = Guid.NewGuid();
                Sessions[SessionId] = new Live { UserName = Credential.UserName };
                return Results.Ok(SessionId);
            });

            SessionUrls.MapPost("logout/{sid}", (Guid sid) => Sessions.TryRemove(sid, out _) ? Results.Ok() : Results.Unauthorized());

            SessionUrls.MapGet("changepassword/{sid}/{current}/{next}", (Guid sid, string current, string next) =>
            {
                lock (Passwords)
                {
                    if (!Sessions.TryGetValue(sid, out var Session) || Passwords[Session.UserName] != current)
                        return Results.Unauthorized();

                    Passwords[Session.UserName] = next;
                    return Results.Ok();
                }
            });

            SessionUrls.MapPost("register/mandate/{sid}/{mandateId}", (Guid sid, Guid mandateId) =>
            {
                if (!Sessions.TryGetValue(sid, out var Session))
                    return Results.Unauthorized();

                if (!Mandates.Any(x => x.Id == mandateId))
                    return Results.NotFound();

                Session.MandateId = mandateId;
                return Results.Ok();
            });

            SessionUrls.MapGet("get/mandate/{sid}", (Guid sid) => Sessions.ContainsKey(sid) ? Results.Ok(Mandates) : Results.Unauthorized());

            #endregion //Session

            #region Entities

            var Secure = App.MapGroup("/{sid:guid}").AddEndpointFilter(async (Context, Next) =>
                Guid.TryParse(Context.HttpContext.Request.RouteValues["sid"]?.ToString(), out var SessionId) && Sessions.ContainsKey(SessionId)
                    ? await Next(Context)
                    : Results.Unauthorized());

            MapStore<Language>(Secure, "sw/core/system/language");
            MapStore<ItemIndex>(Secure, "sw/core/system/itemindex");
            MapStore<Report>(Secure, "sw/local/hannibal/report");
            MapStore<Directory>(Secure, "sw/local/morpheus/directory");
            MapStore<DoxAttribute>(Secure, "sw/local/morpheus/doxattribute");
            MapStore<DoxQueued>(Secure, "sw/local/morpheus/doxqueued");
            MapStore<DoxType>(Secure, "sw/local/morpheus/doxtype");
            var Indexs = MapStore<DoxIndex>(Secure, "sw/local/morpheus/doxindex");
            var Doxs = MapStore<Dox>(Secure, "sw/local/morpheus/dox");

            #endregion //Entities

            return App;
        }

        private static OrderedDictionary<Guid, T> MapStore<T>(RouteGroupBuilder Secure, string AppUrl) where T : BaseClass
        {
            var Store = new OrderedDictionary<Guid, T>();
            var Urls = Secure.MapGroup(AppUrl);

            IResult Locked(Func<IResult> Action)
            {
                lock (Store)
                    return Action();
            }

            IResult Query(Expression Expression, Func<IQueryable<T>, IResult> Then) => Locked(() =>
            {
                IQueryable<T> Matches;
                try
                {
                    Matches = Store.Values.AsQueryable().Where(Expression.ExpressionString);
                }
                catch (Exception)
                {
                    return Results.BadRequest();
                }
                return Then(Matches);
            });

            IResult Update(List<T> Entitys) => Locked(() =>
            {
                if (Entitys.Any(x => !Store.ContainsKey(x.Id)))
                    return Results.NotFound();

                Entitys.ForEach(x => Store[x.Id] = x);
                return Results.Ok();
            });

            IResult Add(List<T> Entitys) => Locked(() =>
            {
                foreach (var Entity in Entitys)
                {
                    if (Entity.Id == Guid.Empty)
                        Entity.Id = Guid.NewGuid();
                    Store[Entity.Id] = Entity;
                }
                return Results.Ok();
            });

            Urls.MapGet("get/all", () => Locked(() => Results.Ok(Store.Values.ToList())));
            Urls.MapGet("get/{id:guid}", (Guid id) => Locked(() => Store.TryGetValue(id, out var Entity) ? Results.Ok(Entity) : Results.NotFound()));
            Urls.MapPost("get", (Expression Expression) => Query(Expression, Matches =>
                Results.Ok((Expression.PageSize > 0 ? Matches.Skip(Expression.Page * Expression.PageSize).Take(Expression.PageSize) : Matches).ToList())));
            Urls.MapPost("get/one", (Expression Expression) => Query(Expression, Matches =>
                Matches.FirstOrDefault() is T Entity ? Results.Ok(Entity) : Results.NotFound()));
            Urls.MapPost("get/query", (Expression Expression) => Query(Expression, Matches => Results.Ok(Matches.ToList())));
            Urls.MapPost("add", (T Entity) => Add(new List<T> { Entity }));
            Urls.MapPost("add/range", (List<T> Entitys) => Add(Entitys));
            Urls.MapPost("update", (T Entity) => Update(new List<T> { Entity }));
            Urls.MapPost("update/range", (List<T> Entitys) => Update(Entitys));
            Urls.MapPost("remove", (Expression Expression) => Query(Expression, Matches =>
            {
                Matches.ToList().ForEach(x => Store.Remove(x.Id));
                return Results.Ok();
            }));
            Urls.MapPost("remove/{id:guid}", (Guid id) => Locked(() => Store.Remove(id) ? Results.Ok() : Results.NotFound()));
            Urls.MapPost("remove/range", (List<T> Entitys) => Locked(() =>
            {
                Entitys.ForEach(x => Store.Remove(x.Id));
                return Results.Ok();
            }));
            Urls.MapPost("remove/all", () => Locked(() =>
            {
                Store.Clear();
                return Results.Ok();
            }));

            return Store;
        }

        #endregion //Methods
    }
}
