// Stand-in for the news-feed service: nothing is fetched, so no feed is found.
public static class News
{
	public class Feed
	{
		public string Link;
	}

	public static Feed GetFeed(string feedName)
	{
		return null;
	}
}
