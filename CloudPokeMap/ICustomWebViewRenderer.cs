/*
 * Interface with two parameterless calls, Pause and Resume, for implementations to provide.
 */
namespace CloudPokeMap
{
    public interface ICustomWebViewRenderer
    {
        void Pause();
        void Resume();
    }
}
