/*
 * Report only inherits from BaseClass and declares nothing further.
 */
namespace com.galnotia.sw.model.local.hannibal
{
    public class Report : BaseClass
    {
    }
}
