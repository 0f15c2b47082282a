/*
 * Builds the search request URL from a free-text term and a hashtag, optionally limited to entries
 * after a given result.
 */
using System;
using System.Web;

namespace PelroVio.Twitter.SearchAPI
{
    public class TwitterSearchQuery
    {
        private string searchTerm;

        public string SearchTerm
        {
            get { return searchTerm; }
            set { searchTerm = value; }
        }

        private string hashtag;

        public string Hashtag
        {
            get { return hashtag; }
            set { hashtag = value; }
        }

        public string GenerateSearchRequestUrl(string format, TwitterSearchResult sinceResult)
        {
            string searchTerm = !string.IsNullOrEmpty(this.SearchTerm) ? this.SearchTerm : "";
            string hashtag = !string.IsNullOrEmpty(this.Hashtag) ? this.Hashtag : "";
            // With no sinceResult the since_id parameter is sent empty; null terms likewise become
            // empty strings.
            string sinceId = sinceResult != null ? sinceResult.Id : "";
            //hashtags should NOT have the # sign.
            if (hashtag.Contains("#"))
            {
                hashtag = hashtag.Replace("#", "");
            }
            // Each part is URL-encoded separately, so a term like a b becomes a+b.
            searchTerm = Encode(searchTerm);
            hashtag = Encode(hashtag);
            sinceId = Encode(sinceId);
            // format is placed in the path unencoded; SearchContext passes atom.
            return string.Format("http://search.twitter.com/search.{0}?lang=en&q={1}&tag={2}&since_id={3}", format, searchTerm, hashtag, sinceId);
        }

        private string Encode(string input)
        {
            return HttpUtility.UrlEncode(input);
        }
    }
}
