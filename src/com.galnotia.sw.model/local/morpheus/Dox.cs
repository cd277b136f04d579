/*
 * Adds a Name and a DirectoryId Guid to the BaseClass members.
 */
using System;

namespace com.galnotia.sw.model.local.morpheus
{
    public class Dox : BaseClass
    {
        #region Properties

        public string Name { get; set; }

        public Guid DirectoryId { get; set; }

        #endregion //Properties
    }
}
