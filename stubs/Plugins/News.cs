// Stand-in for the news-feed service: nothing is fetched; a feed's Link is empty unless the host sets it.
using System.Collections.Generic;

public static class News
{
	public class Feed
	{
		public string Link = string.Empty;
	}

	private static Dictionary<string, Feed> sFeeds = new Dictionary<string, Feed>();

	public static Feed GetFeed(string feedName)
	{
		Feed feed;
		if (!sFeeds.TryGetValue(feedName, out feed))
		{
			feed = new Feed();
			sFeeds[feedName] = feed;
		}
		return feed;
	}
}
