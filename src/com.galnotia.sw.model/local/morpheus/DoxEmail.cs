/*
 * Model holding a list of Dox ids together with To and Subject strings.
 */
using System;
using System.Collections.Generic;

namespace com.galnotia.sw.model.local.morpheus
{
    public class DoxEmail
    {
        #region Properties

        public List<Guid> DoxIds { get; set; }

        public string To { get; set; }

        public string Subject { get; set; }

        #endregion //Properties
    }
}
