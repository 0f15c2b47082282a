/*
 * Tests the search layer against the StandIn server. SearchContext.FetchNewResults first returns
 * matching posts newest first, and later calls return only posts newer than those already seen.
 * TwitterSearchQuery builds an encoded request URL, and TwitterSearchResult loads its image on
 * first use and keeps it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PelroVio.Twitter.SearchAPI;
using Xunit;

namespace HashWall.Tests
{
    [Collection("HashWall")]
    public class SearchTests
    {
        private readonly StandIn standIn;

        public SearchTests(StandIn standIn)
        {
            this.standIn = standIn;
        }

        [Fact]
        public void FetchNewResultsReadsTheFeedAndThenOnlyNewerPosts()
        {
            string first = standIn.Post("ann", "#x one");
            string second = standIn.Post("ben", "#x two");
            // This post carries another tag, so neither fetch may return it.
            standIn.Post("cat", "#y three");
            SearchContext search = new SearchContext(new TwitterSearchQuery { Hashtag = "#x" });

            List<TwitterSearchResult> results = search.FetchNewResults();

            // The results come newest first, so the second post comes before the first.
            Assert.Equal(new[] { second, first }, results.Select(r => r.Id));
            TwitterSearchResult newest = results[0];
            Assert.Equal("ben", newest.UserId);
            Assert.Equal("ben", newest.UserDisplayName);
            Assert.Equal("#x two", newest.Text);
            // The image URL points at the user's own image on the server.
            Assert.EndsWith("/images/ben.png", newest.ImageUrl);
            Assert.True(Math.Abs((DateTime.Now - newest.PublishDate.Value).TotalMinutes) < 1);

            string third = standIn.Post("dan", "#x four");
            // A second fetch on the same SearchContext returns only the post made since the first
            // fetch.
            Assert.Equal(new[] { third }, search.FetchNewResults().Select(r => r.Id));
        }

        [Fact]
        public void SearchTermIsSentEncodedAndNarrowsTheResults()
        {
            string wanted = standIn.Post("ann", "#news #big day");
            standIn.Post("ben", "#news big day");
            standIn.Post("cat", "#news #big");
            TwitterSearchQuery query = new TwitterSearchQuery { Hashtag = "#news", SearchTerm = "#big day" };

            // The term is URL-encoded, with '#' as %23 and a space as '+', while the hashtag is
            // sent with its '#' removed.
            Assert.Contains("q=%23big+day&tag=news&", query.GenerateSearchRequestUrl("atom", null));
            // Only the post containing both "#big" and "day" matches; one lacks the '#', the other
            // lacks "day".
            Assert.Equal(new[] { wanted }, new SearchContext(query).FetchNewResults().Select(r => r.Id));
            // A space inside a hashtag is encoded as '+'.
            Assert.Contains("tag=my+tag&", new TwitterSearchQuery { Hashtag = "#my tag" }.GenerateSearchRequestUrl("atom", null));
        }

        [Fact]
        public void ImageIsDownloadedOnceAndCached()
        {
            TwitterSearchResult result = new TwitterSearchResult { ImageUrl = "http://images.example/images/ann.png" };

            System.Drawing.Image image = result.Image;

            Assert.Equal(48, image.Width);
            Assert.Equal(48, image.Height);
            // A second read returns the same instance, so the image is not fetched again.
            Assert.Same(image, result.Image);
        }
    }
}
