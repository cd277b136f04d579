/*
 * Client for the Dox endpoints. It adds file upload and replacement, grid and file retrieval,
 * full-text search, bulk index updates and emailing to the inherited CRUD calls. Each method
 * builds an absolute URL from the base address, the session GUID, AppUrl and an operation suffix,
 * then passes it to a BaseProxy helper: multipart POST for files, GET for reads, JSON POST for the
 * rest. Failures come back as null or false rather than as exceptions.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;

using Newtonsoft.Json;

namespace com.galnotia.sw.client.proxy.standard.local.morpheus
{
    public class Dox : BaseProxy<model.local.morpheus.Dox>
    {
        public Dox(string ConnectionString) : base(ConnectionString) { }

        /// <summary>
        /// Route segment placed after the session GUID in every URL this proxy builds, including
        /// the inherited CRUD ones.
        /// </summary>
        public override string AppUrl
        {
            get
            {
                return "sw/local/morpheus/dox";
            }
        }

        #region PUBLIC INTERFACE

        /// <summary>
        /// Sends the file as multipart form data and returns the Dox deserialized from the response
        /// body. The result is null when Data is null or empty, DataFileName is blank, the request
        /// fails or the body does not parse.
        /// </summary>
        public async Task<model.local.morpheus.Dox> UploadFileAsync(Guid SessionId, byte[] Data, string DataFileName, model.local.morpheus.DoxInput DoxInput = null)
        {
            try
            {
                // Yields {BaseUrl}/{session GUID}/sw/local/morpheus/dox/upload/file. The Uri
                // constructor throws if BaseUrl is not absolute, and the catch turns that into
                // null.
                var Url = new Uri(string.Format("{0}/{1}/{2}/upload/file", this.BaseUrl, SessionId.ToString(STRING_GUID_FORMAT), this.AppUrl)).AbsoluteUri;

                // Without DoxInput only the FileName and File parts are sent. With it, a third
                // part named DoxInput carries the object serialized as JSON.
                if (DoxInput == null)
                    return await this.DoHttpPostFileAsync<model.local.morpheus.Dox>(Url, Data, DataFileName).ConfigureAwait(false);

                return await this.DoHttpPostFileAsync<model.local.morpheus.Dox>(Url, Data, DataFileName, DoxInput, "DoxInput").ConfigureAwait(false);
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Replaces the content of an existing Dox. Returns true only on 200 OK, and false for
        /// empty data, a blank file name or any failure.
        /// </summary>
        public async Task<bool> UpdateFileAsync(Guid SessionId, byte[] Data, string DataFileName, Guid DoxId)
        {
            try
            {
                // DoxId goes through string.Format, whose default Guid formatting is the same
                // hyphenated D form used for the session id.
                var Url = new Uri(string.Format("{0}/{1}/{2}/update/file/{3}", this.BaseUrl, SessionId.ToString(STRING_GUID_FORMAT), this.AppUrl, DoxId)).AbsoluteUri;
                return await this.DoHttpPostFileBooleanAsync(Url, Data, DataFileName);
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// GET read: any status other than 200 OK yields null instead of a grid.
        /// </summary>
        public async Task<model.local.morpheus.DoxViewGrid> GetGridByDirectoryIdAsync(Guid SessionId, Guid DirectoryId)
        {
            try
            {
                var Url = new Uri(string.Format("{0}/{1}/{2}/get/grid/{3}", this.BaseUrl, SessionId.ToString(STRING_GUID_FORMAT), this.AppUrl, DirectoryId)).AbsoluteUri;

                return await this.DoHttpGetAsync<model.local.morpheus.DoxViewGrid>(Url);
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Returns the stored file as a DoxFile, or null on a non-200 status or an error. The two
        /// preview methods below differ only in the path suffix.
        /// </summary>
        public async Task<model.local.morpheus.DoxFile> GetFileOriginalByDoxIdAsync(Guid SessionId, Guid DoxId)
        {
            try
            {
                var Url = new Uri(string.Format("{0}/{1}/{2}/get/file/original/{3}", this.BaseUrl, SessionId.ToString(STRING_GUID_FORMAT), this.AppUrl, DoxId)).AbsoluteUri;

                return await this.DoHttpGetAsync<model.local.morpheus.DoxFile>(Url);
            }
            catch (Exception)
            {
                return null;
            }
        }

        public async Task<model.local.morpheus.DoxFile> GetFilePreviewPdfByDoxIdAsync(Guid SessionId, Guid DoxId)
        {
            try
            {
                var Url = new Uri(string.Format("{0}/{1}/{2}/get/file/preview/pdf/{3}", this.BaseUrl, SessionId.ToString(STRING_GUID_FORMAT), this.AppUrl, DoxId)).AbsoluteUri;

                return await this.DoHttpGetAsync<model.local.morpheus.DoxFile>(Url);
            }
            catch (Exception)
            {
                return null;
            }
        }

        public async Task<model.local.morpheus.DoxFile> GetFilePreview64PdfByDoxIdAsync(Guid SessionId, Guid DoxId)
        {
            try
            {
                var Url = new Uri(string.Format("{0}/{1}/{2}/get/file/preview64/pdf/{3}", this.BaseUrl, SessionId.ToString(STRING_GUID_FORMAT), this.AppUrl, DoxId)).AbsoluteUri;

                return await this.DoHttpGetAsync<model.local.morpheus.DoxFile>(Url);
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Posts the search terms as a JSON array. The response is deserialized whatever its
        /// status, so a body that does not parse as a list yields null.
        /// </summary>
        public async Task<List<model.local.morpheus.Dox>> SearchFilesFullTextAsync(Guid SessionId, List<string> FullTexts)
        {
            try
            {
                var Url = new Uri(string.Format("{0}/{1}/{2}/search/files/fulltexts", this.BaseUrl, SessionId.ToString(STRING_GUID_FORMAT), this.AppUrl)).AbsoluteUri;

                return await this.DoHttpPostGenericAsync<List<model.local.morpheus.Dox>>(Url, FullTexts);
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Same request body as SearchFilesFullTextAsync, sent to the grid variant of the search
        /// route.
        /// </summary>
        public async Task<List<model.local.morpheus.Dox>> SearchFilesGridFullTextAsync(Guid SessionId, List<string> FullTexts)
        {
            try
            {
                var Url = new Uri(string.Format("{0}/{1}/{2}/search/files/grid/fulltexts", this.BaseUrl, SessionId.ToString(STRING_GUID_FORMAT), this.AppUrl)).AbsoluteUri;

                return await this.DoHttpPostGenericAsync<List<model.local.morpheus.Dox>>(Url, FullTexts);
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Posts DoxsIndexs as JSON, or an empty body when it is null. Returns true only on 200 OK.
        /// </summary>
        public async Task<bool> UpdateRangeIndexsAsync(Guid SessionId, model.local.morpheus.DoxsIndexs DoxsIndexs)
        {
            try
            {
                var Url = new Uri(string.Format("{0}/{1}/{2}/update/range/indexs", this.BaseUrl, SessionId.ToString(STRING_GUID_FORMAT), this.AppUrl)).AbsoluteUri;
                return await this.DoHttpPostBooleanAsync(Url, DoxsIndexs);
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Posts DoxEmail as JSON and reports success only as a 200 OK response.
        /// </summary>
        public async Task<bool> EmailFilesAsync(Guid SessionId, model.local.morpheus.DoxEmail DoxEmail)
        {
            try
            {
                var Url = new Uri(string.Format("{0}/{1}/{2}/email/files", this.BaseUrl, SessionId.ToString(STRING_GUID_FORMAT), this.AppUrl)).AbsoluteUri;
                return await this.DoHttpPostBooleanAsync(Url, DoxEmail);
            }
            catch (Exception)
            {
                return false;
            }
        }
        #endregion
    }
}
