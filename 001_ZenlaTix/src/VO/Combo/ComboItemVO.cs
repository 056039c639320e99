/*
 * A Value with the DisplayText shown for it.
 */
namespace ZenlaTix.VO.Combo
{
    public class ComboItemVO
    {
        public string Value { get; set; }
        public string DisplayText { get; set; }
    }
}
