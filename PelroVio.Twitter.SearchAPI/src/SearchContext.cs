/*
 * Keeps a running list of search results for one query and pulls updates as an Atom feed.
 * FetchNewResults passes the front held entry to the query as the since marker, maps each feed
 * item to a TwitterSearchResult, and stores unseen ones at the front in feed order.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.ServiceModel.Syndication;

namespace PelroVio.Twitter.SearchAPI
{
    public class SearchContext
    {
        TwitterSearchQuery query = null;
        List<TwitterSearchResult> allResults = new List<TwitterSearchResult>();

        public SearchContext(TwitterSearchQuery sq)
        {
            this.query = sq;
        }

        public TwitterSearchQuery Query
        {
            get { return this.query; }
        }

        public List<TwitterSearchResult> FetchNewResults()
        {
            List<TwitterSearchResult> newResults = new List<TwitterSearchResult>();

            TwitterSearchResult lastResult = this.GetLastResult();
            string searchUrl = Query.GenerateSearchRequestUrl("atom", lastResult);

            SyndicationFeed feed;
            using (XmlReader xmlReader = XmlReader.Create(searchUrl))
            {
                feed = SyndicationFeed.Load(xmlReader);
            }

            foreach (SyndicationItem item in feed.Items)
            {
                TwitterSearchResult r = new TwitterSearchResult();
                r.Text = item.Title.Text;
                r.UserDisplayName = item.Authors[0].Name;
                // Takes the text after the last slash of the author Uri, so a Uri ending in /abc
                // gives abc.
                r.UserId = item.Authors[0].Uri.Substring(item.Authors[0].Uri.LastIndexOf("/") + 1);
                r.Id = item.Id.Substring(item.Id.LastIndexOf(":") + 1);
                r.ImageUrl = GetImageUrlFromResult(item);
                // PublishDate is a DateTimeOffset; it is turned into a string and parsed back into
                // a DateTime.
                r.PublishDate = DateTime.Parse(item.PublishDate.ToString());

                newResults.Add(r);
            }

            int i = 0;

            // The method returns every parsed entry, including any already held, but only those
            // whose Id is not yet in allResults are stored. With allResults [C] and new [A, B], A
            // goes in at 0 and B at 1, giving [A, B, C].
            foreach (TwitterSearchResult nr in newResults)
            {
                bool found = false;

                foreach (TwitterSearchResult tsr in allResults)
                {
                    if (nr.Id == tsr.Id)
                    {
                        found = true;
                        break;
                    }
                }

                if (!found)
                {
                    allResults.Insert(i, nr);
                    i++;
                }
            }
            return newResults;
        }

        private string GetImageUrlFromResult(SyndicationItem item)
        {
            // The first link marked image wins; with none, the URL is empty.
            foreach (SyndicationLink link in item.Links)
            {
                if (link.RelationshipType == "image")
                {
                    return link.Uri.ToString();
                }
            }

            return string.Empty;
        }

        private TwitterSearchResult GetLastResult()
        {
            if (this.allResults.Count == 0)
            {
                return null;
            }

            return this.allResults[0];
        }
    }
}
