// Stand-in for Syncfusion's SfListView: the members this app calls, and a host-side tap.
using System;
using System.Collections;
using Xamarin.Forms;

namespace Syncfusion.ListView.XForms
{
    /// <summary>
    /// Only stored here, so no row is sized; in Syncfusion's control AutoFitMode.Height fits each
    /// row's height to its content.
    /// </summary>
    public class SfListView : View
    {
        public static readonly BindableProperty ItemsSourceProperty =
            BindableProperty.Create(nameof(ItemsSource), typeof(IEnumerable), typeof(SfListView));

        public IEnumerable ItemsSource
        {
            get => (IEnumerable)GetValue(ItemsSourceProperty);
            set => SetValue(ItemsSourceProperty, value);
        }

        public DataTemplate ItemTemplate { get; set; }
        public AutoFitMode AutoFitMode { get; set; }
        public SelectionMode SelectionMode { get; set; }
        public Color SelectionBackgroundColor { get; set; }

        public event EventHandler<ItemTappedEventArgs> ItemTapped;

        /// <summary>Host side: the user taps the row of this item.</summary>
        public void Tap(object itemData) => ItemTapped?.Invoke(this, new ItemTappedEventArgs { ItemData = itemData });
    }

    public class ItemTappedEventArgs : EventArgs
    {
        public object ItemData { get; set; }
    }

    public enum AutoFitMode { None, Height }

    public enum SelectionMode { None, Single, Multiple }
}
