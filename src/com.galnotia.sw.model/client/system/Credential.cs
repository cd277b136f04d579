/*
 * Carries a user name and a password together as one sign-in credential.
 */
namespace com.galnotia.sw.model.client.system
{
    public class Credential
    {
        #region Properties

        public string UserName { get; set; }

        public string Password { get; set; }

        #endregion //Properties
    }
}
