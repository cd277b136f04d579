/*
 * Enumeration with two members, SystemLinq (0) and Custom (1).
 */
namespace com.galnotia.sw.model.core.data
{
    public enum ExpressionType
    {
        SystemLinq,
        Custom
    }
}
