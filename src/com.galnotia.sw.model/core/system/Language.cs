/*
 * Declares Language as a BaseClass subclass with no members of its own.
 */
namespace com.galnotia.sw.model.core.system
{
    public class Language : BaseClass
    {
    }
}
