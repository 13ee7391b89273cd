// Stand-in for Syncfusion's SfPullToRefresh: the members this app calls, and a host-side pull.
using System;
using Xamarin.Forms;

namespace Syncfusion.SfPullToRefresh.XForms
{
    /// <summary>The pullable content is shown as the view's content.</summary>
    public class SfPullToRefresh : ContentView
    {
        public View PullableContent
        {
            get => Content;
            set => Content = value;
        }

        public bool IsRefreshing { get; set; }
        public Color ProgressBackgroundColor { get; set; }
        public double RefreshContentHeight { get; set; }
        public double RefreshContentWidth { get; set; }
        public TransitionType TransitionMode { get; set; }

        public event EventHandler Refreshing;

        /// <summary>Host side: the user pulls the content down.</summary>
        public void Pull() => Refreshing?.Invoke(this, EventArgs.Empty);
    }

    public enum TransitionType { SlideOnTop, Push }
}
