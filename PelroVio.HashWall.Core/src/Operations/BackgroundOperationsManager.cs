/*
 * Runs one low-priority background thread that repeats a pass every BackgroundSleepInterval
 * milliseconds. On each pass it lets the simulator add a message, refreshes each stream whose
 * interval has elapsed, passes the fetched messages to the messaging manager oldest first, and
 * registers the app once through the SOAP service. RefreshStream queues messages in addMsgsList
 * and AddQueuedMessages drains that queue, both on this same thread. streamTimes records when each
 * stream last refreshed successfully. Start replaces any thread that is still running, and Stop
 * only clears the flag, so the loop ends after its current sleep.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace PelroVio.HashWall.Core.Operations
{
    using System.Threading;
    using Models;
    using Stream;
    using PelroVio.AppRegistration;

    public class BackgroundOperationsManager
    {
        private bool appRegistered = false;
        /// <summary>
        /// Keyed by stream instance, so streams created again by LoadHashtagStream get new entries
        /// while the entries for dropped streams remain.
        /// </summary>
        private Dictionary<WallStream, DateTime> streamTimes = new Dictionary<WallStream, DateTime>();
        private List<WallMessage> addMsgsList = new List<WallMessage>();

        private HashWallContext context = null;

        /* Constructors */

        internal BackgroundOperationsManager(HashWallContext targetContext)
        {
            context = targetContext;
        }

        /// <summary>
        /// Milliseconds; the default of 5000 means one pass every 5 seconds, plus the time the pass
        /// itself takes.
        /// </summary>
        private int sleepInterval = 5000;

        public int BackgroundSleepInterval
        {
            get
            {
                return sleepInterval;
            }
            set
            {
                sleepInterval = value;
            }
        }

        /// <summary>
        /// Volatile so the loop sees a Stop issued from another thread.
        /// </summary>
        private volatile bool bActive = false;

        public bool Active
        {
            get
            {
                return bActive;
            }
        }

        private Thread bgThread = null;

        /* Method to start running background operations */

        public void Start()
        {
            if(bgThread != null)
            {
                if(bgThread.IsAlive)
                {
                    // Aborts a previous loop that is still running, so at most one thread remains
                    // from earlier Start calls.
                    bgThread.Abort();
                }

                bgThread = null;
            }

            bgThread = new Thread(new ThreadStart(BackgroundThread));
            bgThread.IsBackground = true;
            bgThread.Name = "BackgroundOperationsThread";
            bgThread.Priority = ThreadPriority.Lowest;

            // Set before the thread starts, so a Stop right after Start still ends the loop.
            bActive = true;
            bgThread.Start();
        }

        public void Stop()
        {
            bActive = false;
        }

        private void BackgroundThread()
        {
            while (bActive)
            {
                context.Messaging.Simulator.DoSimulationIfNecessary();

                // A failed refresh is swallowed so that queuing, registration and the next pass
                // still happen.
                try
                {
                    RefreshStreams();
                }
                catch(Exception/* ex*/)
                {
                }

                // Draining after the refresh means messages fetched on this pass appear on the
                // wall before the sleep.
                AddQueuedMessages();
                RegisterAppIfNecessary();

                // The sleep comes after the work, so the first pass runs as soon as the thread
                // starts.
                Thread.Sleep(sleepInterval);
            }

            bActive = false;
        }

        /* AddQueuedMessages() - Adds queued messages from background refresh to wall */

        private void AddQueuedMessages()
        {
            // Works on a sorted copy, so removing items from addMsgsList during the loop is
            // allowed; messages stamped 10:02 and 10:00 are added as 10:00 first, then 10:02.
            List<WallMessage> msgsList = addMsgsList.OrderBy(m => m.MessageDateTime).ToList();

            foreach(var msg in msgsList)
            {
                try
                {
                    context.Messaging.AddMessage(msg);
                    // A message is dequeued only after AddMessage returns; if that call throws,
                    // the message stays queued and is tried again on the next pass.
                    if (addMsgsList.Contains(msg)) { addMsgsList.Remove(msg); }
                    // Eight queued messages add two seconds to the pass, which also delays the
                    // next refresh.
                    Thread.Sleep(250);
                }
                catch(Exception/* ex*/)
                {
                }
            }
        }

        private void RegisterAppIfNecessary()
        {
            // Once one call has succeeded, registration is skipped; after a failed call it is
            // attempted again on every pass.
            if(appRegistered)
            {
                return;
            }

            AppWS wsReg = new AppWS();
            StringBuilder searchHashtagsBuffer = new StringBuilder();

            foreach (string tagName in context.ActiveStreamTagNames)
            {
                // Produces one line per active stream, for example "Search Hashtag: news".
                searchHashtagsBuffer.AppendLine("Search Hashtag: " + tagName);
            }

            try
            {
                wsReg.RegisterAppInstance("HashWall", searchHashtagsBuffer.ToString());
                // Set only when the call returns without throwing.
                appRegistered = true;
            }
            catch (Exception/* ex*/)
            {
            }
        }

        /* RefreshStreams() - Ensures streams are refreshed based on a defined poll frequency */

        private void RefreshStreams()
        {
            foreach (WallStream stream in context.WallStreams)
            {
                if (!streamTimes.ContainsKey(stream))
                {
                    // A newly seen stream is dated two hours back, so with the default 30-second
                    // interval it is refreshed on this same pass.
                    streamTimes[stream] = DateTime.Now.AddHours(-2);
                }

                // Example: last refreshed at 10:00:00 with a 30-second interval, the stream
                // becomes due once the clock passes 10:00:30.
                if (streamTimes[stream].AddSeconds(stream.RefreshIntervalSeconds) < DateTime.Now)
                {
                    try
                    {
                        RefreshStream(stream);
                        // Updated only on success, so a stream that keeps failing is retried on
                        // every pass rather than every interval.
                        streamTimes[stream] = DateTime.Now;
                    }
                    catch(Exception/* ex*/)
                    {
                    }
                }
            }
        }

        /* RefreshStream() - Refreshes a stream and retrieves new messages */

        private void RefreshStream(WallStream stream)
        {
            // Fetched messages are appended to the queue without any check against messages
            // already queued or shown.
            var msgs = stream.GetNewMessages();

            foreach (var msg in msgs)
            {
                addMsgsList.Add(msg);
            }
        }
    }
}
