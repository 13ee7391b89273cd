// Stand-in for Syncfusion's SfTabView and its licence provider: the members this app calls.
using System;
using System.Collections.Generic;
using Xamarin.Forms;

namespace Syncfusion.XForms.TabView
{
    /// <summary>Each tab item is a child of the grid, so the page's tree and BindingContext reach it.</summary>
    public class SfTabView : Grid
    {
        int selectedIndex;

        public IList<View> Items => Children;
        public bool EnableSwiping { get; set; }
        public Color TabHeaderBackgroundColor { get; set; }
        public int VisibleHeaderCount { get; set; }
        public double TabHeight { get; set; }

        public event EventHandler<SelectionChangedEventArgs> SelectionChanged;

        public int SelectedIndex
        {
            get => selectedIndex;
            set
            {
                if (selectedIndex == value)
                    return;
                selectedIndex = value;
                SelectionChanged?.Invoke(this, new SelectionChangedEventArgs { Index = value });
            }
        }
    }

    public class SfTabItem : ContentView
    {
        public string Title { get; set; }
        public Color TitleFontColor { get; set; }
        public Color SelectionColor { get; set; }
    }

    public class SelectionChangedEventArgs : EventArgs
    {
        public int Index { get; set; }
    }
}

namespace Syncfusion.Licensing
{
    /// <summary>Keeps the key but can verify none: it unlocks nothing, and the controls keep working.</summary>
    public static class SyncfusionLicenseProvider
    {
        public static string Key { get; private set; }

        public static void RegisterLicense(string key)
        {
            if (Key == null)
                Console.Error.WriteLine("Syncfusion licence: this stand-in can verify no key; the key is not accepted as valid.");
            Key = key;
        }
    }
}
