/*
 * Keeps the list of wall messages and raises an event each time one is added or removed. It also
 * provides a simulator that makes fake messages and hands them to AddMessage, just as fetched
 * messages are handed in. The manager is created by the context and creates its own
 * MessageSimulator with a reference back to itself. The background loop calls
 * DoSimulationIfNecessary on every pass, and StartSimulation and StopSimulation only set the flag
 * that call checks.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace PelroVio.HashWall.Core.Messaging
{
    using Models;
    using Simulation;

    public class MessagingManager
    {
        public delegate void WallMessageDelegate(WallMessage message);

        public event WallMessageDelegate WallMessageAdded;
        public event WallMessageDelegate WallMessageRemoved;

        /* Default constructor, initializes messaging components */

        internal MessagingManager(HashWallContext targetContext)
        {
            context = targetContext;
            sim = new MessageSimulator(this);
        }

        private HashWallContext context = null;

        public MessageSimulator Simulator
        {
            get
            {
                return sim;
            }
        }

        private MessageSimulator sim = null;
        private List<WallMessage> wallMsgList = new List<WallMessage>();

        public List<WallMessage> AllMessages
        {
            get
            {
                return wallMsgList;
            }
        }

        public void AddMessage(WallMessage message)
        {
            // The message is stored before the event is raised, so it stays in the list even when
            // the event fails.
            wallMsgList.Add(message);

            try
            {
                // With no subscriber the event field is null and the call throws
                // NullReferenceException; that exception, like any exception thrown by a handler,
                // is swallowed here.
                WallMessageAdded(message);
            }
            catch(Exception/* ex*/)
            {

            }
        }

        public void RemoveMessage(WallMessage message)
        {
            // Guarantees that WallMessageRemoved is raised only for a message that was in the
            // list; Contains compares messages with Equals.
            if (!wallMsgList.Contains(message))
            {
                return;
            }

            // Only the first matching entry is removed, so a message added twice is still listed
            // once after this call.
            wallMsgList.Remove(message);

            try
            {
                WallMessageRemoved(message);
            }
            catch (Exception/* ex*/)
            {

            }
        }
    }

}

namespace PelroVio.HashWall.Core.Simulation
{
    using Models;

    public class MessageSimulator
    {
        private Messaging.MessagingManager mMgr = null;

        internal MessageSimulator(Messaging.MessagingManager manager)
        {
            mMgr = manager;
        }

        private bool simulationActive = false;

        public bool Active
        {
            get
            {
                return simulationActive;
            }
        }

        public void StartSimulation()
        {
            simulationActive = true;
        }

        public void StopSimulation()
        {
            simulationActive = false;
        }

        /// <summary>
        /// Runs on the background thread once per pass, so an active simulation adds at most one
        /// message per sleep interval.
        /// </summary>
        internal void DoSimulationIfNecessary()
        {
            if(simulationActive)
            {
                GenerateRandomMessage();
            }
        }


        public void GenerateRandomMessage()
        {
            string[] firstNames = new string[]
            {
                "Bob",
                "Joe",
                "Jim",
                "Sarah",
                "Tracy",
                "Vonda",
                "Robyn",
                "Dave",
                "Mike"
            };

            string[] messageTexts = new string[]
            {
                "Hello",
                "This is a test",
                "I'm on a plane",
                "I'm in the airport"
            };

            // The seed is the current second, from 0 to 59, so two calls within the same second
            // choose the same name and text indices.
            var r = new Random(DateTime.Now.Second);
            var msg = new WallMessage();

            msg.UserDisplayName = firstNames[r.Next(firstNames.Length)];
            msg.Text = messageTexts[r.Next(messageTexts.Length)];
            msg.MessageDateTime = DateTime.Now;
            msg.MessageId = Guid.NewGuid().ToString();

            var di = new System.IO.DirectoryInfo(@"C:\Temp");
            // When the folder does not exist the array is empty, and the message is sent without a
            // user image.
            var fis = di.Exists ? di.GetFiles("*.jpg") : new System.IO.FileInfo[0];

            if(fis.Length > 0)
            {
                var fi = fis[r.Next(fis.Length)];
                msg.UserImage = System.Drawing.Image.FromFile(fi.FullName);
            }

            // Handlers of WallMessageAdded run on whichever thread calls this method, which is the
            // background thread when the call comes through DoSimulationIfNecessary.
            mMgr.AddMessage(msg);
        }
    }
}
