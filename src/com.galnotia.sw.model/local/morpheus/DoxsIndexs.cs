/*
 * Model pairing a list of Dox ids with a list of DoxIndex entries.
 */
using System;
using System.Collections.Generic;

namespace com.galnotia.sw.model.local.morpheus
{
    public class DoxsIndexs
    {
        #region Properties

        public List<Guid> DoxIds { get; set; }

        public List<DoxIndex> Indexs { get; set; }

        #endregion //Properties
    }
}
