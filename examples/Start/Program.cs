// Plays the Android host: starts MainActivity from the launcher, or with a VIEW intent for the
// https link given as the argument, and prints what the screen then shows.
using System;
using System.Linq;
using Android.Content;
using Android.Widget;
using CloudPokeMap;
using CloudPokeMap.Droid;
using Syncfusion.XForms.TabView;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

var intent = args.Length > 0
    ? new Intent(Intent.ActionView) { Data = Android.Net.Uri.Parse(args[0]) }
    : new Intent(Intent.ActionMain).AddCategory(Intent.CategoryLauncher);
var activity = new MainActivity { Intent = intent };
activity.PerformCreate(null);

var page = (MainPage)Xamarin.Forms.Application.Current.MainPage;
var tabView = page.FindByName<SfTabView>("tabView");
var tabs = tabView.Items.Cast<SfTabItem>().ToList();
Console.WriteLine("Tabs: " + string.Join(" | ", tabs.Select(tab => tab.Title)));
Console.WriteLine("Selected tab: " + tabs[tabView.SelectedIndex].Title);
Console.WriteLine("Map view: " + ((WebViewRenderer)page.FindByName<CustomWebView>("mapView").renderer).Control.Url);
foreach (var section in page.Descendants().OfType<TableView>().Single().Root)
{
    Console.WriteLine(section.Title + ":");
    foreach (var cell in section)
        Console.WriteLine("  " + (cell is SwitchCell switchCell ? $"[{(switchCell.On ? "on" : "off")}] {switchCell.Text}" : $"{((TextCell)cell).Text} {((TextCell)cell).Detail}"));
}
foreach (var toast in Toast.Shown)
    Console.WriteLine("Toast: " + toast);
