// Stand-in for the SW application server: the session, entity and document paths that the proxies
// call, with all data held in memory. It is not the SW server and keeps nothing between starts.
using System.Collections.Concurrent;
using System.Linq.Dynamic.Core;
using System.Net.Mail;
using System.Text;
using System.Text.Json;
using Microsoft.AspNetCore.Http.Features;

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

            SessionUrls.MapGet("changepassword/{sid}/{current}/{next}", (Guid sid, HttpContext Context) =>
            {
                // The route keeps an escaped '/' as %2F, so both passwords are read from the raw path.
                var Parts = Context.Features.Get<IHttpRequestFeature>().RawTarget.Split('?')[0].Split('/').Select(Uri.UnescapeDataString).ToArray();
                var current = Parts[^2];
                var next = Parts[^1];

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

            MapDocuments(Secure.MapGroup("sw/local/morpheus/dox"), Doxs, Indexs, Settings);

            return App;
        }

        private static void MapDocuments(RouteGroupBuilder Urls, OrderedDictionary<Guid, Dox> Doxs, OrderedDictionary<Guid, DoxIndex> Indexs, IConfiguration Settings)
        {
            var Files = new Dictionary<Guid, byte[]>();

            IResult WithFile(Guid DoxId, Func<Dox, byte[], IResult> Then)
            {
                lock (Doxs)
                    return Doxs.TryGetValue(DoxId, out var Dox) && Files.TryGetValue(DoxId, out var Data) ? Then(Dox, Data) : Results.NotFound();
            }

            async Task<(string FileName, byte[] Data)> ReadFileAsync(HttpRequest Request)
            {
                var Form = await Request.ReadFormAsync();
                using var Stream = new MemoryStream();
                await Form.Files["File"].CopyToAsync(Stream);
                return (Form["FileName"], Stream.ToArray());
            }

            byte[] Preview(byte[] Data) => Data.AsSpan().StartsWith("%PDF"u8) ? Data : WritePdf(Encoding.UTF8.GetString(Data).Split('\n'));

            IResult Search(List<string> Texts)
            {
                if (Texts.Count == 0)
                    return Results.Ok(new List<Dox>());

                lock (Doxs)
                    return Results.Ok(Doxs.Values.Where(x => Files.TryGetValue(x.Id, out var Data) && Encoding.UTF8.GetString(Data) is var Content
                        && Texts.All(Text => Content.Contains(Text, StringComparison.OrdinalIgnoreCase))).ToList());
            }

            Urls.MapPost("upload/file", async (HttpRequest Request) =>
            {
                var File = await ReadFileAsync(Request);
                var Form = await Request.ReadFormAsync();
                var Input = Form.ContainsKey("DoxInput") ? JsonSerializer.Deserialize<DoxInput>(Form["DoxInput"], JsonSerializerOptions.Web) : new DoxInput();
                var Dox = new Dox { Id = Guid.NewGuid(), Name = File.FileName, DirectoryId = Input.DirectoryId };

                lock (Doxs)
                {
                    Doxs[Dox.Id] = Dox;
                    Files[Dox.Id] = File.Data;
                }
                return Results.Ok(Dox);
            });

            Urls.MapPost("update/file/{doxId:guid}", async (Guid doxId, HttpRequest Request) =>
            {
                var File = await ReadFileAsync(Request);

                lock (Doxs)
                {
                    if (!Doxs.TryGetValue(doxId, out var Dox))
                        return Results.NotFound();

                    Dox.Name = File.FileName;
                    Files[doxId] = File.Data;
                    return Results.Ok();
                }
            });

            Urls.MapGet("get/grid/{directoryId:guid}", (Guid directoryId) =>
            {
                lock (Doxs)
                    return Results.Ok(new DoxViewGrid { Doxs = Doxs.Values.Where(x => x.DirectoryId == directoryId).ToList() });
            });

            Urls.MapGet("get/file/original/{doxId:guid}", (Guid doxId) => WithFile(doxId, (Dox, Data) =>
                Results.Ok(new DoxFile { FileName = Dox.Name, Data = Data })));

            Urls.MapGet("get/file/preview/pdf/{doxId:guid}", (Guid doxId) => WithFile(doxId, (Dox, Data) =>
                Results.Ok(new DoxFile { FileName = Path.ChangeExtension(Dox.Name, ".pdf"), Data = Preview(Data) })));

            Urls.MapGet("get/file/preview64/pdf/{doxId:guid}", (Guid doxId) => WithFile(doxId, (Dox, Data) =>
                Results.Ok(new DoxFile { FileName = Path.ChangeExtension(Dox.Name, ".pdf"), Data64 = Convert.ToBase64String(Preview(Data)) })));

            Urls.MapPost("search/files/fulltexts", Search);
            Urls.MapPost("search/files/grid/fulltexts", Search);

            Urls.MapPost("update/range/indexs", (DoxsIndexs Input) =>
            {
                lock (Doxs)
                {
                    if (Input.DoxIds.Any(x => !Doxs.ContainsKey(x)))
                        return Results.NotFound();
                }

                lock (Indexs)
                {
                    foreach (var DoxId in Input.DoxIds)
                    {
                        foreach (var Index in Input.Indexs)
                        {
                            var Found = Indexs.Values.FirstOrDefault(x => x.DoxId == DoxId && x.ItemIndexId == Index.ItemIndexId);
                            if (Found != null)
                                Found.Value = Index.Value;
                            else
                            {
                                var Added = new DoxIndex { Id = Guid.NewGuid(), DoxId = DoxId, ItemIndexId = Index.ItemIndexId, Value = Index.Value };
                                Indexs[Added.Id] = Added;
                            }
                        }
                    }
                }
                return Results.Ok();
            });

            Urls.MapPost("email/files", (DoxEmail Email) =>
            {
                if (string.IsNullOrWhiteSpace(Email.To) || Email.DoxIds == null || Email.DoxIds.Count == 0)
                    return Results.BadRequest();

                using var Message = new MailMessage(Settings["MailFrom"], Email.To) { Subject = Email.Subject ?? "" };
                lock (Doxs)
                {
                    if (Email.DoxIds.Any(x => !Doxs.ContainsKey(x) || !Files.ContainsKey(x)))
                        return Results.NotFound();

                    Email.DoxIds.ForEach(x => Message.Attachments.Add(new Attachment(new MemoryStream(Files[x]), Doxs[x].Name)));
                }

                var Outbox = System.IO.Directory.CreateDirectory(Settings["Outbox"]).FullName;
                using var Smtp = new SmtpClient { DeliveryMethod = SmtpDeliveryMethod.SpecifiedPickupDirectory, PickupDirectoryLocation = Outbox };
                Smtp.Send(Message);
                return Results.Ok();
            });
        }

        /// <summary>A one-page PDF of the given lines in the built-in Helvetica font (Latin-1 text).</summary>
        private static byte[] WritePdf(IEnumerable<string> Lines)
        {
            var Content = new StringBuilder("BT /F1 11 Tf 14 TL 50 800 Td\n");
            foreach (var Line in Lines)
                Content.Append('(').Append(Line.TrimEnd('\r').Replace("\\", "\\\\").Replace("(", "\\(").Replace(")", "\\)")).Append(") '\n");
            Content.Append("ET");

            var Objects = new[]
            {
                "<< /Type /Catalog /Pages 2 0 R >>",
                "<< /Type /Pages /Kids [3 0 R] /Count 1 >>",
                "<< /Type /Page /Parent 2 0 R /MediaBox [0 0 595 842] /Resources << /Font << /F1 4 0 R >> >> /Contents 5 0 R >>",
                "<< /Type /Font /Subtype /Type1 /BaseFont /Helvetica /Encoding /WinAnsiEncoding >>",
                string.Format("<< /Length {0} >>\nstream\n{1}\nendstream", Content.Length, Content)
            };

            // Latin-1 writes one byte a character, so lengths and offsets are counted in characters.
            var Pdf = new StringBuilder("%PDF-1.4\n");
            var Offsets = new List<int>();
            for (int i = 0; i < Objects.Length; i++)
            {
                Offsets.Add(Pdf.Length);
                Pdf.AppendFormat("{0} 0 obj\n{1}\nendobj\n", i + 1, Objects[i]);
            }

            var Xref = Pdf.Length;
            Pdf.AppendFormat("xref\n0 {0}\n0000000000 65535 f \n", Objects.Length + 1);
            Offsets.ForEach(x => Pdf.AppendFormat("{0:D10} 00000 n \n", x));
            Pdf.AppendFormat("trailer\n<< /Size {0} /Root 1 0 R >>\nstartxref\n{1}\n%%EOF\n", Objects.Length + 1, Xref);

            return Encoding.Latin1.GetBytes(Pdf.ToString());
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
