/*
 * Contract to show a short message given as a single text.
 */
namespace ZenlaTix.Interfaces
{
    public interface IToastService
    {
        void Show(string contentText);
    }
}
