// Logs in to an SW server, uploads FILE into a new directory, finds it again, searches WORD,
// saves the PDF preview beside FILE and logs out:
// dotnet run --project example -- "server=http://127.0.0.1:5080" USER PASSWORD FILE WORD
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

using com.galnotia.sw.client.proxy.standard.core.system;
using com.galnotia.sw.model.client.system;

using Morpheus = com.galnotia.sw.model.local.morpheus;
using MorpheusProxy = com.galnotia.sw.client.proxy.standard.local.morpheus;

namespace example
{
    public static class Program
    {
        public static async Task<int> Main(string[] Args)
        {
            // Positions 0 to 4 hold the connection string, user name, password, file path and
            // search word; with fewer than five arguments this line throws before any request is
            // sent.
            string ConnectionString = Args[0], FilePath = Args[3], Word = Args[4];
            var Session = new Session(ConnectionString);

            var SessionId = await Session.LoginAsync(new Credential { UserName = Args[1], Password = Args[2] });
            // An empty Guid is taken as a failed login, and the program exits with code 1 without
            // calling any other service.
            if (SessionId == Guid.Empty)
            {
                Console.WriteLine("Login failed.");
                return 1;
            }
            Console.WriteLine("Logged in: session {0}", SessionId);

            // First() throws if the session has no mandate; the first mandate is registered for
            // the session before any directory or Dox call is made.
            var Mandate = (await Session.GetMandateAsync(SessionId)).First();
            Console.WriteLine("Mandate {0} registered: {1}", Mandate.Name, await Session.RegisterMandateAsync(SessionId, Mandate.Id));

            // The directory id is created on the client, and the same id is used as DirectoryId
            // for the upload, the grid query and the lookup below.
            var Folder = new Morpheus.Directory { Id = Guid.NewGuid() };
            Console.WriteLine("Directory {0} added: {1}", Folder.Id, await new MorpheusProxy.Directory(ConnectionString).AddAsync(SessionId, Folder));

            var Doxs = new MorpheusProxy.Dox(ConnectionString);
            var FileName = Path.GetFileName(FilePath);
            var Dox = await Doxs.UploadFileAsync(SessionId, File.ReadAllBytes(FilePath), FileName, new Morpheus.DoxInput { DirectoryId = Folder.Id });
            Console.WriteLine("Uploaded: {0} ({1})", Dox.Name, Dox.Id);

            var Grid = await Doxs.GetGridByDirectoryIdAsync(SessionId, Folder.Id);
            Console.WriteLine("Grid: {0}", string.Join(", ", Grid.Doxs.Select(x => x.Name)));

            // Looks the upload up again by its file name inside the new directory; FileName and
            // Folder.Id are captured local values, not members of x.
            var Found = await Doxs.GetOneAsync(SessionId, x => x.Name == FileName && x.DirectoryId == Folder.Id);
            Console.WriteLine("Found: {0} ({1})", Found.Name, Found.Id);

            var Hits = await Doxs.SearchFilesFullTextAsync(SessionId, new List<string> { Word });
            Console.WriteLine("Search \"{0}\": {1}", Word, string.Join(", ", Hits.Select(x => x.Name)));

            var Preview = await Doxs.GetFilePreviewPdfByDoxIdAsync(SessionId, Dox.Id);
            // The preview is written into the folder that holds FILE, under the name the server
            // returns, so an existing file with that name is overwritten.
            var PreviewPath = Path.Combine(Path.GetDirectoryName(Path.GetFullPath(FilePath)), Preview.FileName);
            File.WriteAllBytes(PreviewPath, Preview.Data);
            Console.WriteLine("Preview: {0}", PreviewPath);

            Console.WriteLine("Logged out: {0}", await Session.LogoutAsync(SessionId));
            return 0;
        }
    }
}
