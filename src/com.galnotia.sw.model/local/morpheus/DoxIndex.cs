/*
 * Ties one Dox to one ItemIndex by Guid and holds the string Value for that pair.
 */
using System;

namespace com.galnotia.sw.model.local.morpheus
{
    public class DoxIndex : BaseClass
    {
        #region Properties

        public Guid DoxId { get; set; }

        public Guid ItemIndexId { get; set; }

        public string Value { get; set; }

        #endregion //Properties
    }
}
