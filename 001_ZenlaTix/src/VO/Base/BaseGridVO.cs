/*
 * Paged request; e.g. MaxResultCount 20 with SkipCount 0 asks for the first 20 matches of Filter.
 */
namespace ZenlaTix.VO.Base
{
    public class BaseGridVO : RequestVO
    {
        public string Filter { get; set; }
        public int MaxResultCount { get; set; }
        public int SkipCount { get; set; }
        public string Sorting { get; set; }
    }
}
