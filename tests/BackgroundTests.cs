/*
 * Tests the shared context's background loop against the StandIn fixture's server. Posts are
 * placed in the feed, a handler keeps only the messages a test cares about, and StandIn.WaitFor
 * polls until the expected state appears. Every wall test starts through StartWall and ends
 * through StopWall in a finally block. That way the loop is stopped and the handler detached
 * before another test uses the same HashWallContext.Current. A last test calls AppWS directly and
 * reads its registrations back from the server.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using PelroVio.HashWall.Core;
using PelroVio.HashWall.Core.Messaging;
using PelroVio.HashWall.Core.Models;
using PelroVio.HashWall.Core.PelroVio.AppRegistration;
using PelroVio.HashWall.Core.Stream;
using Xunit;

namespace HashWall.Tests
{
    /// <summary>
    /// Sharing the "HashWall" collection gives this class the one StandIn fixture and keeps it from
    /// running alongside the other classes in that collection.
    /// </summary>
    [Collection("HashWall")]
    public class BackgroundTests
    {
        // The app registers once per process, so every background test loads the same streams and
        // the one registration reads the same whichever test runs first.
        private const string WallTags = "#wa;#wb";
        /// <summary>
        /// The value is in milliseconds; it is both the loop's sleep between passes and the unit
        /// for the tests' waits.
        /// </summary>
        private const int SleepInterval = 300;

        private readonly StandIn standIn;

        /// <summary>
        /// xUnit passes in the collection's single StandIn instance.
        /// </summary>
        public BackgroundTests(StandIn standIn)
        {
            this.standIn = standIn;
        }

        /* StartWall() - Loads the streams, listens to the wall and starts background operations */

        private HashWallContext StartWall(MessagingManager.WallMessageDelegate onAdded)
        {
            HashWallContext context = HashWallContext.Current;
            // A new load replaces whatever streams an earlier test loaded.
            context.LoadHashtagStream(WallTags);

            foreach (WallStream stream in context.WallStreams)
            {
                // A one-second refresh lets new posts show up well inside the tests' wait limits.
                stream.RefreshIntervalSeconds = 1;
            }

            context.Messaging.WallMessageAdded += onAdded;
            // The interval is set before Start so the loop uses it from its first sleep.
            context.BackgroundOperations.BackgroundSleepInterval = SleepInterval;
            context.BackgroundOperations.Start();
            return context;
        }

        /* StopWall() - Stops the simulation and background operations and waits out the last pass */

        private void StopWall(HashWallContext context, MessagingManager.WallMessageDelegate onAdded)
        {
            context.Messaging.Simulator.StopSimulation();
            context.BackgroundOperations.Stop();
            // Three intervals, or 900 ms, give a pass that was running at Stop time a chance to
            // end before the handler is detached.
            Thread.Sleep(3 * SleepInterval);
            context.Messaging.WallMessageAdded -= onAdded;
        }

        [Fact]
        public void BackgroundOperationsDeliverPostsOldestFirstAndRegisterOnce()
        {
            // A second apart, since the feed's times are in whole seconds.
            List<string> ids = new List<string> { standIn.Post("ann", "#wa first") };
            Thread.Sleep(1100);
            ids.Add(standIn.Post("ben", "#wb second"));
            Thread.Sleep(1100);
            ids.Add(standIn.Post("cat", "#wa third"));
            List<WallMessage> delivered = new List<WallMessage>();
            // Filtering by id ignores messages from other tests' posts or the simulator.
            MessagingManager.WallMessageDelegate onAdded = m =>
            {
                if (ids.Contains(m.MessageId))
                {
                    delivered.Add(m);
                }
            };

            HashWallContext context = StartWall(onAdded);
            try
            {
                Assert.True(StandIn.WaitFor(() => delivered.Count == 3, 15000));
                // Registration happens in the background, so the test polls until the server holds
                // at least one.
                Assert.True(StandIn.WaitFor(() => standIn.Registrations("HashWall").Count > 0, 5000));

                // After stopping, a further post is made and the test sleeps 2000 ms, longer than
                // the 1 s refresh; a loop that was still running would deliver it.
                context.BackgroundOperations.Stop();
                Thread.Sleep(3 * SleepInterval);
                ids.Add(standIn.Post("dan", "#wa after stop"));
                Thread.Sleep(2000);
            }
            finally
            {
                StopWall(context, onAdded);
            }

            // Only the first three ids may appear, in posting order; the post made after Stop must
            // be absent.
            Assert.Equal(ids.Take(3), delivered.Select(m => m.MessageId));
            Assert.All(delivered, m => Assert.Equal(48, m.UserImage.Width));
            // Single requires exactly one registration, even though the background loop ran many
            // passes.
            string info = Assert.Single(standIn.Registrations("HashWall"));
            // The registration info holds one "Search Hashtag:" line per loaded tag, in load
            // order.
            Assert.Equal(new[] { "Search Hashtag: #wa", "Search Hashtag: #wb" },
                info.Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries));
        }

        [Fact]
        public void RestartRunsOneLoop()
        {
            int simulated = 0;
            // Only messages whose id parses as a Guid are counted, which this test takes to be the
            // simulated ones.
            MessagingManager.WallMessageDelegate onAdded = m =>
            {
                Guid guid;
                if (Guid.TryParse(m.MessageId, out guid))
                {
                    // The handler runs on the background thread, so the count is incremented
                    // atomically.
                    Interlocked.Increment(ref simulated);
                }
            };

            HashWallContext.Current.Messaging.Simulator.StartSimulation();
            HashWallContext context = StartWall(onAdded);
            try
            {
                // Past the first, slow pass, so the old loop is asleep when it is restarted.
                Assert.True(StandIn.WaitFor(() => simulated >= 2, 10000));
                context.BackgroundOperations.Stop();
                // Stop followed at once by Start must leave a single loop, not the old one plus a
                // new one.
                context.BackgroundOperations.Start();

                int before = simulated;
                Thread.Sleep(10 * SleepInterval);
                // One loop sleeps between passes, so it makes at most 11 messages in 10 intervals.
                Assert.InRange(simulated - before, 1, 11);
            }
            finally
            {
                StopWall(context, onAdded);
            }

            // After StopWall the count must stay the same for three more intervals, showing no
            // loop survived the restart.
            int stopped = simulated;
            Thread.Sleep(3 * SleepInterval);
            Assert.Equal(stopped, simulated);
        }

        [Fact]
        public void AppWSRegistersSynchronouslyAndAsynchronously()
        {
            // AppWS is used on its own here, outside the context.
            AppWS service = new AppWS();
            Exception error = null;
            ManualResetEvent completed = new ManualResetEvent(false);
            // The completion event records any error and signals the wait handle; it is attached
            // before the async call so the event is not missed.
            service.RegisterAppInstanceCompleted += (sender, e) => { error = e.Error; completed.Set(); };

            service.RegisterAppInstance("DirectApp", "direct info");
            service.RegisterAppInstanceAsync("AsyncApp", "async info");

            Assert.True(completed.WaitOne(10000));
            Assert.Null(error);
            // Each app name must hold exactly one registration with its own info, whether it was
            // sent synchronously or asynchronously.
            Assert.Equal(new[] { "direct info" }, standIn.Registrations("DirectApp"));
            Assert.Equal(new[] { "async info" }, standIn.Registrations("AsyncApp"));
        }
    }
}
