/*
 * Wraps a list of Dox records in one object for a grid view.
 */
using System.Collections.Generic;

namespace com.galnotia.sw.model.local.morpheus
{
    public class DoxViewGrid
    {
        #region Properties

        public List<Dox> Doxs { get; set; }

        #endregion //Properties
    }
}
