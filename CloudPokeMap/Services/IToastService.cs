/*
 * Interface for showing a text message; the view model reports network failures through it.
 */
namespace CloudPokeMap.Services
{
    public interface IToastService
    {
        void Show(string message);
    }
}
