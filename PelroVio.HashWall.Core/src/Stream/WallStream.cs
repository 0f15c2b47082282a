using System;
using System.Collections.Generic;

namespace PelroVio.HashWall.Core.Stream
{
    using Models;
    using global::PelroVio.Twitter.SearchAPI;

    /// <summary>
    /// One hashtag search whose new results become wall messages.
    /// </summary>
    public class WallStream
    {
        private SearchContext searchContext = null;

        /// <summary>
        /// Constructor to initialize a default streams instance
        /// </summary>
        public WallStream(string hashTagTerm)
        {
            // The term is passed to the search exactly as given, already trimmed by
            // LoadHashtagStream.
            hashTag = hashTagTerm;

            TwitterSearchQuery searchQuery = new TwitterSearchQuery();
            searchQuery.Hashtag = hashTagTerm;
            searchContext = new SearchContext(searchQuery);
        }

        private string hashTag = string.Empty;
        /// <summary>
        /// Search Term used when for this stream, typically a hashtag - value cannot be changed after stream creation
        /// </summary>
        public string HashTagSearchTerm
        {
            get { return hashTag; }
        }

        private int iSecondsRefreshInterval = 30;
        /// <summary>
        /// Actual refresh interval of a background thread to retrieve any new messages or updates or deletions in this stream
        /// </summary>
        public int RefreshIntervalSeconds
        {
            get { return iSecondsRefreshInterval; }
            set { iSecondsRefreshInterval = value; }
        }

        public List<WallMessage> GetNewMessages()
        {
            List<WallMessage> msgs = new List<WallMessage>();

            var results = this.searchContext.FetchNewResults();

            foreach(TwitterSearchResult result in results)
            {
                WallMessage msg = new WallMessage();

                // Value throws if the result has no publish date, which fails the whole fetch for
                // this stream.
                msg.MessageDateTime = result.PublishDate.Value;
                msg.MessageId = result.Id;
                msg.Text = result.Text;
                msg.UserDisplayName = result.UserDisplayName;

                try
                {
                    // A failing image fetch leaves UserImage null but keeps the message.
                    msg.UserImage = result.Image;
                }
                catch(Exception/* ex*/)
                {

                }

                // Inserting at the front reverses the result order; delivery order is set later by
                // sorting on MessageDateTime.
                msgs.Insert(0, msg);
            }

            return msgs;
        }
    }
}
