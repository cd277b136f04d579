/*
 * Base model type that gives derived classes a Guid Id.
 */
using System;

namespace com.galnotia.sw.model
{
    public class BaseClass
    {
        #region Properties

        public Guid Id { get; set; }

        #endregion //Properties
    }
}
