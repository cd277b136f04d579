/*
 * Exercises the document calls of the Dox proxy: file upload and replacement, per-directory grids,
 * PDF previews, full-text search, bulk index values and e-mail. Each test writes through the proxy
 * and reads back through another call, so a pass shows that the write and the read agree.
 * UploadAsync sends UTF-8 text into this.Folder, which comes from DoxProxyTests along with Proxy,
 * SessionId and Server.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;

using com.galnotia.sw.model.local.morpheus;

using Xunit;

using proxy = com.galnotia.sw.client.proxy.standard;

namespace Tests
{
    public class DoxTests : DoxProxyTests
    {
        public DoxTests(ServerFixture Server) : base(Server) { }

        private Task<Dox> UploadAsync(string FileName, string Text) =>
            this.Proxy.UploadFileAsync(this.SessionId, Encoding.UTF8.GetBytes(Text), FileName, new DoxInput { DirectoryId = this.Folder });

        [Fact]
        public async Task UploadWithAndWithoutDirectory()
        {
            var Dox = await this.UploadAsync("in.txt", "text");
            Assert.Equal("in.txt", Dox.Name);
            Assert.Equal(this.Folder, Dox.DirectoryId);
            Assert.Equal("in.txt", (await this.Proxy.GetByIdAsync(this.SessionId, Dox.Id)).Name);

            // Without a DoxInput the record still takes the file name, and DirectoryId stays
            // Guid.Empty.
            var Loose = await this.Proxy.UploadFileAsync(this.SessionId, new byte[] { 1 }, "loose.bin");
            Assert.Equal("loose.bin", Loose.Name);
            Assert.Equal(Guid.Empty, Loose.DirectoryId);
        }

        [Fact]
        public async Task UpdateFileAndDownloadOriginal()
        {
            var Dox = await this.UploadAsync("old.txt", "old");

            // The update replaces both the stored bytes and the name, so the original download
            // must show new.txt and new.
            Assert.True(await this.Proxy.UpdateFileAsync(this.SessionId, Encoding.UTF8.GetBytes("new"), "new.txt", Dox.Id));

            var File = await this.Proxy.GetFileOriginalByDoxIdAsync(this.SessionId, Dox.Id);
            Assert.Equal("new.txt", File.FileName);
            Assert.Equal("new", Encoding.UTF8.GetString(File.Data));
        }

        [Fact]
        public async Task GridHoldsTheDirectoryOnly()
        {
            var Dox = await this.UploadAsync("grid.txt", "grid");
            // This file goes to a fresh random directory, and Assert.Single below also needs
            // this.Folder to hold no other document at this point.
            await this.Proxy.UploadFileAsync(this.SessionId, new byte[] { 1 }, "elsewhere.txt", new DoxInput { DirectoryId = Guid.NewGuid() });

            var Grid = await this.Proxy.GetGridByDirectoryIdAsync(this.SessionId, this.Folder);
            Assert.Equal(Dox.Id, Assert.Single(Grid.Doxs).Id);
        }

        [Fact]
        public async Task PreviewPdfRawAndBase64()
        {
            // Plain text becomes a generated PDF with each line as a parenthesized string and (
            // and ) escaped by a backslash; the extension is swapped, so notes.txt gives
            // notes.pdf.
            var Dox = await this.UploadAsync("notes.txt", "first line\nsecond (line)");

            var Pdf = await this.Proxy.GetFilePreviewPdfByDoxIdAsync(this.SessionId, Dox.Id);
            var Text = Encoding.Latin1.GetString(Pdf.Data);
            Assert.Equal("notes.pdf", Pdf.FileName);
            Assert.StartsWith("%PDF", Text);
            Assert.Contains("(first line)", Text);
            // In the C# literal each \\ is one backslash, so the expected text is (second
            // \(line\)).
            Assert.Contains("(second \\(line\\))", Text);

            var Pdf64 = await this.Proxy.GetFilePreview64PdfByDoxIdAsync(this.SessionId, Dox.Id);
            // The base64 variant must decode to exactly the raw preview bytes.
            Assert.Equal(Pdf.Data, Convert.FromBase64String(Pdf64.Data64));

            // A file that is already a PDF must come back as its own preview, byte for byte.
            var Own = await this.Proxy.UploadFileAsync(this.SessionId, Pdf.Data, "own.pdf");
            Assert.Equal(Pdf.Data, (await this.Proxy.GetFilePreviewPdfByDoxIdAsync(this.SessionId, Own.Id)).Data);
        }

        [Fact]
        public async Task FullTextSearchListAndGrid()
        {
            var Both = await this.UploadAsync("both.txt", "Alpha and BETA");
            await this.UploadAsync("one.txt", "alpha only");

            // Matching ignores case and needs every word: both.txt holds alpha and BETA, while
            // one.txt lacks beta; an empty word list finds nothing rather than every document.
            var Words = new List<string> { "alpha", "beta" };
            Assert.Equal(Both.Id, Assert.Single(await this.Proxy.SearchFilesFullTextAsync(this.SessionId, Words)).Id);
            Assert.Equal(Both.Id, Assert.Single(await this.Proxy.SearchFilesGridFullTextAsync(this.SessionId, Words)).Id);
            Assert.Empty(await this.Proxy.SearchFilesFullTextAsync(this.SessionId, new List<string>()));
        }

        [Fact]
        public async Task IndexValuesOnSeveralDocuments()
        {
            var Doxs = new[] { await this.UploadAsync("i1.txt", "1"), await this.UploadAsync("i2.txt", "2") };
            var ItemIndexId = Guid.NewGuid();
            var Input = new DoxsIndexs { DoxIds = Doxs.Select(x => x.Id).ToList(), Indexs = new List<DoxIndex> { new DoxIndex { ItemIndexId = ItemIndexId, Value = "first" } } };

            Assert.True(await this.Proxy.UpdateRangeIndexsAsync(this.SessionId, Input));
            // Sending again with a changed value must update the records in place; the sorted
            // DoxIds compared below show that there is still exactly one record per document, not
            // two.
            Input.Indexs[0].Value = "second";
            Assert.True(await this.Proxy.UpdateRangeIndexsAsync(this.SessionId, Input));

            // A separate DoxIndex proxy reads the records, filtered to this test's fresh
            // ItemIndexId to leave out other indexes.
            var Indexs = (await new proxy.local.morpheus.DoxIndex(this.Server.ConnectionString).GetAllAsync(this.SessionId)).Where(x => x.ItemIndexId == ItemIndexId).ToList();
            Assert.Equal(Input.DoxIds.OrderBy(x => x), Indexs.Select(x => x.DoxId).OrderBy(x => x));
            Assert.All(Indexs, x => Assert.Equal("second", x.Value));
        }

        [Fact]
        public async Task EmailFiles()
        {
            var Dox = await this.UploadAsync("mail.txt", "attached text");

            // The test expects the message as one .eml file in Server.Outbox, so no other mail may
            // be there.
            Assert.True(await this.Proxy.EmailFilesAsync(this.SessionId, new DoxEmail { DoxIds = new List<Guid> { Dox.Id }, To = "someone@example.org", Subject = "Files" }));

            var Eml = System.IO.File.ReadAllText(Assert.Single(System.IO.Directory.GetFiles(this.Server.Outbox, "*.eml")));
            Assert.Contains("To: someone@example.org", Eml);
            Assert.Contains("mail.txt", Eml);
            // The attachment body is expected in base64, so the text is looked for in that form.
            Assert.Contains(Convert.ToBase64String(Encoding.UTF8.GetBytes("attached text")), Eml);
        }

        [Fact]
        public async Task UnknownDoxOrMissingRecipientFails()
        {
            var Unknown = Guid.NewGuid();
            // Every call with a never-uploaded id must fail: false for the boolean calls and null
            // for the file reads.
            Assert.False(await this.Proxy.UpdateFileAsync(this.SessionId, new byte[] { 1 }, "x.txt", Unknown));
            Assert.Null(await this.Proxy.GetFileOriginalByDoxIdAsync(this.SessionId, Unknown));
            Assert.Null(await this.Proxy.GetFilePreviewPdfByDoxIdAsync(this.SessionId, Unknown));
            // One unknown id in DoxIds fails the whole index update, even with an empty index
            // list.
            Assert.False(await this.Proxy.UpdateRangeIndexsAsync(this.SessionId, new DoxsIndexs { DoxIds = new List<Guid> { Unknown }, Indexs = new List<DoxIndex>() }));
            Assert.False(await this.Proxy.EmailFilesAsync(this.SessionId, new DoxEmail { DoxIds = new List<Guid> { Unknown }, To = "someone@example.org" }));

            var Dox = await this.UploadAsync("norecipient.txt", "x");
            // A known document still cannot be mailed without a To address.
            Assert.False(await this.Proxy.EmailFilesAsync(this.SessionId, new DoxEmail { DoxIds = new List<Guid> { Dox.Id } }));
        }
    }
}
