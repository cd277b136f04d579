/*
 * DoxAttribute inherits from BaseClass and declares no further members.
 */
namespace com.galnotia.sw.model.local.morpheus
{
    public class DoxAttribute : BaseClass
    {
    }
}
