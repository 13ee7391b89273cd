using System;
using System.Xml.Linq;
using System.Threading.Tasks;
using System.Net.Http;
using Xamarin.Forms;
using CloudPokeMap.Services;
using System.Collections.ObjectModel;

namespace CloudPokeMap
{
    internal class RssModel
    {
        public string Description { get; set; }

        public string Link { get; set; }

        public string Updated { get; set; }

        public string Title { get; set; }

        public string Thumbnail { get; set; }

        public string Created { get; set; }
    }

    /// <summary>
    /// Each refresh refills the same collection so bound lists see the changes.
    /// </summary>
    internal class MainPageViewModel
    {
        public ObservableCollection<RssModel> Items { get; set; }
        public MainPageViewModel()
        {
            Items = new ObservableCollection<RssModel>();
        }
        /// <summary>
        /// Any failure while fetching, parsing or reading an entry ends in one toast; entries added
        /// before the failure stay in Items.
        /// </summary>
        public async Task Update()
        {
            try
            {
                await GetRssFeed();
            }
            catch (Exception)
            {
                DependencyService.Get<IToastService>().Show("Network Error.");
            }
        }

        /// <summary>
        /// Replaces the listed entries once the feed has been fetched and parsed.
        /// </summary>
        public async Task GetRssFeed()
        {
            var rssUri = Environment.GetEnvironmentVariable("RSS_URL") ?? "https://9db.jp/pokemongo/rss";

            //Parse our Xml into something usable
            var xml = await GetXml(rssUri);
            var xElement = XElement.Parse(xml);
            Items.Clear();

            //Parse with Linq to objects and store in our Rss object
            foreach (var descendant in xElement.Element("channel").Elements("item"))
            {
                var rss = new RssModel();
                rss.Title = descendant.Element("title").Value;
                rss.Link = descendant.Element("link").Value;
                rss.Description = descendant.Element("description").Value;
                // The thumbnail comes from the guid element.
                rss.Thumbnail = descendant.Element("guid").Value;
                // Parsed with the current culture, then shortened; 22 Jul 2016 14:05 becomes "7/22
                // 14:05".
                rss.Created = DateTime.Parse(descendant.Element("pubDate").Value).ToString("M/d H:mm");
                Items.Add(rss);
            }
        }
        //Simple helper to get our Rss in a string
        async Task<string> GetXml(string url)
        {
            // A non-success status does not throw here; its body is returned and then fails to
            // parse.
            using (HttpClient client = new HttpClient())
                return await (await client.GetAsync(url)).Content.ReadAsStringAsync();
        }
    }
}
