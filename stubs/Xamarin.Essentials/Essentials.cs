// Stand-in for Xamarin.Essentials' Android side: the stand-in device's launcher and release.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    public static class Launcher
    {
        /// <summary>Host side: the URI prefixes that the device's apps open (a browser takes the web).</summary>
        public static List<string> Handled { get; } = new List<string> { "http://", "https://" };

        /// <summary>Host side: what the device was asked to open.</summary>
        public static List<string> Opened { get; } = new List<string>();

        public static Task<bool> CanOpenAsync(string uri) =>
            Task.FromResult(Handled.Any(prefix => uri.StartsWith(prefix, StringComparison.OrdinalIgnoreCase)));

        public static Task OpenAsync(string uri)
        {
            Opened.Add(uri);
            return Task.CompletedTask;
        }
    }

    public static class DeviceInfo
    {
        /// <summary>The device's Android release; the host may set another.</summary>
        public static Version Version { get; set; } = new Version(13, 0);
    }
}
