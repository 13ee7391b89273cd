using Android.App;
using CloudPokeMap.Droid;
using CloudPokeMap.Services;

[assembly: Xamarin.Forms.Dependency(typeof(ApplicationService))]
namespace CloudPokeMap.Droid
{
    /// <summary>
    /// Ends the running activity, the one that initialised Forms.
    /// </summary>
    public class ApplicationService : IApplicationService
    {
        public void Exit()
        {
            ((Activity)Xamarin.Forms.Forms.Context).Finish();
        }
    }
}
