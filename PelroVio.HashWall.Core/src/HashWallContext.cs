/*
 * Holds the program's single shared state: one lazily created instance that owns the list of
 * hashtag wall streams, the messaging manager and the background operations manager. The private
 * constructor builds both managers and passes itself to each, so they reach the streams and each
 * other through it. LoadHashtagStream rebuilds the stream list from a semicolon-separated string,
 * and ActiveStreamTagNames reads the search terms back from that same list.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace PelroVio.HashWall.Core
{
    public class HashWallContext
    {
        private static HashWallContext curContext = null;

        /* Context singleton */

        public static HashWallContext Current
        {
            get
            {
                if (curContext == null)
                {
                    // The instance is built on the first read of Current, and every later read
                    // returns that same object.
                    curContext = new HashWallContext();
                }

                return curContext;
            }
        }

        /* Constructors */

        private HashWallContext()
        {
            msgMgr = new Messaging.MessagingManager(this);
            bgOps = new Operations.BackgroundOperationsManager(this);
        }

        private List<Stream.WallStream> wallStreamList = new List<Stream.WallStream>();
        private Messaging.MessagingManager msgMgr = null;
        private Operations.BackgroundOperationsManager bgOps = null;

        /* LoadHashtagStream() - Accepts a semicolon-ish separated "list" of hashtags, and loads the wall streams */

        public void LoadHashtagStream(string hashtags)
        {
            // Empty entries are kept, so "a;;b" or a trailing ";" yields a stream whose search
            // term is the empty string; "a; b" gives the terms "a" and "b" once each is trimmed.
            List<string> tags = hashtags.Split(";".ToCharArray()).ToList();

            // Existing streams are dropped, but the list object itself is kept, so any reference
            // already taken from WallStreams sees the new contents.
            WallStreams.Clear();

            foreach(string tag in tags)
            {
                WallStreams.Add(new Stream.WallStream(tag.Trim()));
            }
        }

        public List<string> ActiveStreamTagNames
        {
            get
            {
                List<string> tagNames = new List<string>();

                foreach(Stream.WallStream stream in WallStreams)
                {
                    tagNames.Add(stream.HashTagSearchTerm);
                }

                return tagNames;
            }
        }
        
        public List<Stream.WallStream> WallStreams
        {
            get
            {
                // Returns the live list rather than a copy; the background thread enumerates this
                // same list in RefreshStreams.
                return wallStreamList;
            }
        }

        public Messaging.MessagingManager Messaging
        {
            get
            {
                return msgMgr;
            }
        }

        public Operations.BackgroundOperationsManager BackgroundOperations
        {
            get
            {
                return bgOps;
            }
        }
    }
}
