/*
 * Runs a console wall for the semicolon-separated hashtags given as the first argument. It loads
 * them into the shared HashWallContext, hands every message that Messaging raises to PrintMessage,
 * and can optionally run the simulator. Background operations run until Enter is pressed.
 */
using System;
using PelroVio.HashWall.Core;
using PelroVio.HashWall.Core.Models;

namespace PelroVio.HashWall.Example
{
    /// <summary>
    /// Does the wall display's part: loads the streams and prints each message the wall receives.
    /// </summary>
    class Program
    {
        static int Main(string[] args)
        {
            // With no arguments it prints usage and exits with code 1, before the context is
            // touched.
            if (args.Length == 0)
            {
                Console.WriteLine("usage: mono Example.exe \"#tag1;#tag2\" [--simulate]");
                return 1;
            }

            HashWallContext context = HashWallContext.Current;
            context.LoadHashtagStream(args[0]);
            // The handler is attached before the simulator and background operations start, so
            // their messages reach PrintMessage.
            context.Messaging.WallMessageAdded += PrintMessage;

            // Only an exact second argument of --simulate turns on the simulator; any other extra
            // argument is ignored.
            if (args.Length > 1 && args[1] == "--simulate")
            {
                context.Messaging.Simulator.StartSimulation();
            }

            context.BackgroundOperations.Start();
            Console.WriteLine("Showing {0}; press Enter to stop.", args[0]);
            Console.ReadLine();
            context.BackgroundOperations.Stop();
            return 0;
        }

        /* PrintMessage() - Writes one wall message on one line */

        static void PrintMessage(WallMessage message)
        {
            // UserImage may be null, which gives no suffix; a 48 by 48 image gives " [48x48]".
            string imageSize = message.UserImage != null
                ? string.Format(" [{0}x{1}]", message.UserImage.Width, message.UserImage.Height)
                : string.Empty;

            // The time uses the 24-hour HH:mm:ss form, followed by name, text and the optional
            // size.
            Console.WriteLine("{0:HH:mm:ss} {1}: {2}{3}", message.MessageDateTime, message.UserDisplayName, message.Text, imageSize);
        }
    }
}
