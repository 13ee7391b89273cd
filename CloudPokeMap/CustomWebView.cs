/*
 * A WebView that forwards Pause and Resume to its attached renderer; until one is assigned to the
 * public field, both calls do nothing.
 */
using Xamarin.Forms;

namespace CloudPokeMap
{
    public class CustomWebView : Xamarin.Forms.WebView
    {
        public ICustomWebViewRenderer renderer;

        public void Pause()
        {
            if (renderer != null)
            {
                renderer.Pause();
            }
        }

        public void Resume()
        {
            if (renderer != null)
            {
                renderer.Resume();
            }
        }
    }
}
