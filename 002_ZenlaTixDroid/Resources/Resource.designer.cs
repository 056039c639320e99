namespace ZenlaTix.Droid
{
    public partial class Resource
    {
        public partial class Drawable
        {
            public const int icon = 2130837504;
        }
    }
}
