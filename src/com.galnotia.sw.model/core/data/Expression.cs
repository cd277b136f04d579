/*
 * Carries a query string with its ExpressionType, plus a page number and page size for paging
 * results.
 */
namespace com.galnotia.sw.model.core.data
{
    public class Expression
    {
        #region Properties

        public string ExpressionString { get; set; }

        public ExpressionType Type { get; set; }

        public int Page { get; set; }

        public int PageSize { get; set; }

        #endregion //Properties
    }
}
