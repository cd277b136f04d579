/*
 * DoxType inherits from BaseClass and adds nothing to it.
 */
namespace com.galnotia.sw.model.local.morpheus
{
    public class DoxType : BaseClass
    {
    }
}
