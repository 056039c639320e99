/*
 * Five border styles, numbered implicitly from 0 in declared order.
 */
namespace ZenlaTix.Renderers
{
    public enum BorderStyle
    {
        Default,
        None,
        BottomLine,
        Rect,
        RoundRect
    }
}
