/*
 * Contract to show a waiting indicator, optionally with a message, and to hide it.
 */
namespace ZenlaTix.Interfaces
{
    public interface IWaiting
    {
        void Show();
        void Show(string msg);
        void Hide();
    }
}
