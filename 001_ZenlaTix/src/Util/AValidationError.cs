/*
 * One failed rule: the field name and its message text.
 */
namespace ZenlaTix.Util
{
    public class AValidationError
    {
        public string Campo { get; set; }
        public string Texto { get; set; }
    }
}
