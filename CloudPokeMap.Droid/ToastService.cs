/*
 * Shows a message as a short Android toast on the application context, registered so
 * Xamarin.Forms' DependencyService can supply it for IToastService.
 */
using Android.Widget;
using CloudPokeMap.Droid;
using CloudPokeMap.Services;

[assembly: Xamarin.Forms.Dependency(typeof(ToastService))]
namespace CloudPokeMap.Droid
{
    public class ToastService : IToastService
    {
        public void Show(string message)
        {
            Toast.MakeText(Android.App.Application.Context, message, ToastLength.Short).Show();
        }
    }
}
