/*
 * Checks the shared context's synchronous parts: how LoadHashtagStream splits a tag list, how
 * MessagingManager's add and remove raise their events, and what the simulator's
 * GenerateRandomMessage yields. Handlers are attached before the calls and detached in finally, so
 * no test's delegates stay on the shared Messaging.
 */
using System;
using System.Collections.Generic;
using PelroVio.HashWall.Core;
using PelroVio.HashWall.Core.Messaging;
using PelroVio.HashWall.Core.Models;
using Xunit;

namespace HashWall.Tests
{
    [Collection("HashWall")]
    public class ContextTests
    {
        [Fact]
        public void LoadHashtagStreamTrimsEachTagAndReplacesThePreviousLoad()
        {
            // "#a; b" is split at ';' and each part trimmed, so " b" becomes "b"; the leading '#'
            // is kept exactly as given.
            HashWallContext.Current.LoadHashtagStream("#a; b");
            Assert.Equal(new List<string> { "#a", "b" }, HashWallContext.Current.ActiveStreamTagNames);

            // The second load replaces the first, leaving only "c".
            HashWallContext.Current.LoadHashtagStream("c");
            Assert.Equal(new List<string> { "c" }, HashWallContext.Current.ActiveStreamTagNames);
        }

        [Fact]
        public void AddAndRemoveMessageRaiseTheirEvents()
        {
            MessagingManager messaging = HashWallContext.Current.Messaging;
            List<WallMessage> added = new List<WallMessage>();
            List<WallMessage> removed = new List<WallMessage>();
            MessagingManager.WallMessageDelegate onAdded = m => added.Add(m);
            MessagingManager.WallMessageDelegate onRemoved = m => removed.Add(m);
            WallMessage message = new WallMessage();

            messaging.WallMessageAdded += onAdded;
            messaging.WallMessageRemoved += onRemoved;
            try
            {
                messaging.AddMessage(message);
                Assert.Contains(message, messaging.AllMessages);
                Assert.Equal(new[] { message }, added);

                // Removal takes the message out of AllMessages and raises WallMessageRemoved with
                // that same instance.
                messaging.RemoveMessage(message);
                Assert.DoesNotContain(message, messaging.AllMessages);
                Assert.Equal(new[] { message }, removed);

                // A message that was never added is removed without raising the event, so removed
                // still holds one entry.
                messaging.RemoveMessage(new WallMessage());
                Assert.Single(removed);
            }
            finally
            {
                messaging.WallMessageAdded -= onAdded;
                messaging.WallMessageRemoved -= onRemoved;
            }
        }

        [Fact]
        public void GenerateRandomMessageAddsOneMessageFromItsLists()
        {
            MessagingManager messaging = HashWallContext.Current.Messaging;
            List<WallMessage> added = new List<WallMessage>();
            MessagingManager.WallMessageDelegate onAdded = m => added.Add(m);

            messaging.WallMessageAdded += onAdded;
            try
            {
                // The call is made directly, with no background loop, so the event fires before
                // the handler is detached.
                messaging.Simulator.GenerateRandomMessage();
            }
            finally
            {
                messaging.WallMessageAdded -= onAdded;
            }

            WallMessage message = Assert.Single(added);
            Assert.Contains(message, messaging.AllMessages);
            // The name and text must each come from the simulator's fixed lists.
            Assert.Contains(message.UserDisplayName, new[] { "Bob", "Joe", "Jim", "Sarah", "Tracy", "Vonda", "Robyn", "Dave", "Mike" });
            Assert.Contains(message.Text, new[] { "Hello", "This is a test", "I'm on a plane", "I'm in the airport" });
            Assert.False(string.IsNullOrEmpty(message.MessageId));
            // The message is stamped with the current local time.
            Assert.True((DateTime.Now - message.MessageDateTime).TotalMinutes < 1);
        }
    }
}
