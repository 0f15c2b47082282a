/*
 * Holds the fields of one search result and fetches the image at ImageUrl on demand. The Image
 * getter downloads the bytes on first use, decodes them, and keeps the result for later calls.
 */
using System;

namespace PelroVio.Twitter.SearchAPI
{
    public class TwitterSearchResult
    {
        /// <summary>
        /// Null until Image is first read; afterwards it holds the decoded image for the life of
        /// this object.
        /// </summary>
        private System.Drawing.Image cachedImg = null;

        private string userDisplayName;
        public string UserDisplayName
        {
            get { return this.userDisplayName; }
            set { this.userDisplayName = value; }
        }

        private string userId;
        public string UserId
        {
            get { return this.userId; }
            set { this.userId = value; }
        }

        private string tweetText;
        public string Text
        {
            get { return this.tweetText; }
            set { this.tweetText = value; }
        }

        private string imageUrl;
        public string ImageUrl
        {
            get { return this.imageUrl; }
            set { this.imageUrl = value; }
        }

        private string id;
        public string Id
        {
            get { return this.id; }
            set { this.id = value; }
        }

        private DateTime? publishDate;
        public DateTime? PublishDate
        {
            get { return this.publishDate; }
            set { this.publishDate = value; }
        }

        public System.Drawing.Image Image
        {
            get { return GetImage(); }
        }

        private System.Drawing.Image GetImage()
        {
            // Once cached, the image is never reloaded, so setting ImageUrl later does not change
            // what Image returns.
            if (this.cachedImg == null)
            {
                byte[] data;
                using (System.Net.WebClient client = new System.Net.WebClient())
                {
                    // The download is synchronous, so the first read of Image blocks the caller
                    // until the bytes arrive.
                    data = client.DownloadData(this.ImageUrl);
                }

                // The stream stays open, as the image reads from it for as long as it lives.
                System.IO.MemoryStream ms = new System.IO.MemoryStream(data);
                this.cachedImg = System.Drawing.Image.FromStream(ms);
            }

            return this.cachedImg;
        }
    }
}
