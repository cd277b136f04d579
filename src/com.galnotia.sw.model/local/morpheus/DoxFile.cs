/*
 * Model pairing a file name with content as bytes and as Data64 text.
 */
namespace com.galnotia.sw.model.local.morpheus
{
    public class DoxFile
    {
        #region Properties

        public string FileName { get; set; }

        public byte[] Data { get; set; }

        public string Data64 { get; set; }

        #endregion //Properties
    }
}
