/*
 * Input for a Dox upload, giving its target DirectoryId.
 */
using System;

namespace com.galnotia.sw.model.local.morpheus
{
    public class DoxInput
    {
        #region Properties

        public Guid DirectoryId { get; set; }

        #endregion //Properties
    }
}
