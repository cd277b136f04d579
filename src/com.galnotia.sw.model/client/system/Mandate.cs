/*
 * Adds a Name string to the members it inherits from BaseClass.
 */
namespace com.galnotia.sw.model.client.system
{
    public class Mandate : BaseClass
    {
        #region Properties

        public string Name { get; set; }

        #endregion //Properties
    }
}
