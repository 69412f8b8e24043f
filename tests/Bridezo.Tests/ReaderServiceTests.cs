/*
 * Tests ReaderService and ReaderItem against the sample data that the shared ServerFixture serves.
 * xUnit builds a new instance of this class for each test, so each test signs in again and stores
 * a fresh Auth before its ReaderService is created. The expected lists fix both content and order:
 * the tests expect items newest first by default, oldest first when r=o is passed, and only items
 * at or after an ot time given in Unix seconds.
 */
using System;
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using Bridezo.Google;
using Bridezo.Google.Reader;
using Xunit;

namespace Bridezo.Tests
{
    /// <summary>
    /// ReaderService and ReaderItem against the stand-in's sample data.
    /// </summary>
    public class ReaderServiceTests : IClassFixture<ServerFixture>
    {
        private readonly ReaderService service;

        public ReaderServiceTests(ServerFixture fixture)
        {
            // SaveAuth has to run before the service is built, so that the settings store already
            // holds an Auth for this test.
            fixture.SaveAuth();
            service = new ReaderService(ServerFixture.Email);
        }

        /// <summary>
        /// Utc(1, 10) gives 10:00 on day 1 of a fixed month with a zero offset, so it compares
        /// directly with the parsed PublishDate.
        /// </summary>
        private static DateTimeOffset Utc(int day, int hour)
        {
            return new DateTimeOffset(2026, 12, day, hour, 0, 0, TimeSpan.Zero);
        }

        [Fact]
        public void GetTagsGivesLabelNamesOnly()
        {
            Assert.Equal(new[] { "Tech", "News" }, service.GetTags());
        }

        [Fact]
        public void GetSubscriptionsReadsUrlTitleAndCategories()
        {
            Subscription news = service.GetSubscriptions().First();
            Assert.Equal("http://news.example.com/rss", news.Url);
            Assert.Equal("Example News", news.Title);
            Assert.Equal(new[] { "Tech", "News" }, news.Categories);
        }

        [Fact]
        public void GetFeedContentReadsEveryField()
        {
            // Last() takes the oldest item, since feed content comes back newest first.
            ReaderItem first = service.GetFeedContent("http://news.example.com/rss").Last();
            Assert.Equal("First", first.Title);
            Assert.Contains("/files/a.png", first.Summary);
            Assert.Equal("Ann", first.Author);
            Assert.Equal(Utc(1, 10), first.PublishDate);
            Assert.Equal(new[] { "Tech", "News" }, first.Tags);
            Assert.Equal("Example News", first.Feed.Title);
            Assert.Equal(new Uri("http://news.example.com/rss"), first.Feed.Url);
        }

        [Fact]
        public void GetTagItemsSinceStampOldestFirst()
        {
            // Midnight of day 2, as Unix seconds in a string, leaves out the item published on day
            // 1 and keeps the later ones.
            string since = Utc(2, 0).ToUnixTimeSeconds().ToString();
            var items = service.GetTagItems("Tech", new GoogleParameter("ot", since), new GoogleParameter("r", "o"));
            Assert.Equal(new[] { "Second", "Blog two", "Third" }, items.Select(i => i.Title));
        }

        [Fact]
        public void GetAllTagItemsNewestFirst()
        {
            // Items from both feeds come back interleaved by time, newest first.
            Assert.Equal(new[] { "n3", "b2", "n2", "n1", "b1" }, service.GetAllTagItems().Select(i => i.Id));
        }

        [Fact]
        public void GetPopTopicItemsByLanguageAndCount()
        {
            // A count of 2 keeps only the two newest EN items, while r=o on the CN call returns
            // its items oldest first.
            Assert.Equal(new[] { "n3", "n2" }, service.GetPopTopicItems("EN", 2).Select(i => i.Id));
            Assert.Equal(new[] { "b1", "b2" }, service.GetPopTopicItems("CN", new GoogleParameter("r", "o")).Select(i => i.Id));
        }

        [Fact]
        public void ReaderItemSurvivesXmlSerializerRoundTrip()
        {
            ReaderItem item = service.GetFeedContent("http://news.example.com/rss").Last();
            // Each field is compared on its own below, so the check does not depend on how
            // ReaderItem defines equality.
            XmlSerializer xs = new XmlSerializer(typeof(ReaderItem));
            StringWriter xml = new StringWriter();
            xs.Serialize(xml, item);
            ReaderItem back = (ReaderItem)xs.Deserialize(new StringReader(xml.ToString()));
            Assert.Equal(item.Id, back.Id);
            Assert.Equal(item.Title, back.Title);
            Assert.Equal(item.Summary, back.Summary);
            Assert.Equal(item.Author, back.Author);
            Assert.Equal(item.PublishDate, back.PublishDate);
            Assert.Equal(item.Tags, back.Tags);
            Assert.Equal(item.Feed.Title, back.Feed.Title);
            Assert.Equal(item.Feed.Url, back.Feed.Url);
        }
    }
}
