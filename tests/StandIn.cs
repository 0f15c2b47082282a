using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Xml.Linq;
using Xunit;

namespace HashWall.Tests
{
    /// <summary>
    /// Every test touches the one HashWallContext of the process, so all run in this one collection,
    /// one at a time, beside one stand-in of stubs/.
    /// </summary>
    [CollectionDefinition("HashWall")]
    public class HashWallCollection : ICollectionFixture<StandIn>
    {
    }

    /// <summary>
    /// Starts stubs/standin.py on a free loopback port and sends every web call of the process to it.
    /// </summary>
    public sealed class StandIn : IDisposable
    {
        private Process standInProcess;
        private string address;

        public StandIn()
        {
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();

            ProcessStartInfo startInfo = new ProcessStartInfo("python3", "standin.py " + port);
            startInfo.UseShellExecute = false;
            startInfo.WorkingDirectory = AppDomain.CurrentDomain.BaseDirectory;
            standInProcess = Process.Start(startInfo);

            WaitFor(() => Listens(port), 10000);
            address = "http://127.0.0.1:" + port;
            WebRequest.DefaultWebProxy = new WebProxy(address);
        }

        /* Post() - Stores a post in the stand-in and returns its id */

        public string Post(string user, string text)
        {
            NameValueCollection form = new NameValueCollection();
            form["user"] = user;
            form["text"] = text;

            return Encoding.UTF8.GetString(new WebClient().UploadValues(address + "/post", form));
        }

        /* Registrations() - The info of each registration the stand-in holds for an app name */

        public List<string> Registrations(string appName)
        {
            return XDocument.Load(address + "/AppWS.asmx").Root.Elements("registration")
                .Where(r => (string)r.Attribute("appName") == appName)
                .Select(r => r.Value)
                .ToList();
        }

        /* Listens() - Whether the stand-in accepts connections yet */

        private static bool Listens(int port)
        {
            try
            {
                new TcpClient("127.0.0.1", port).Close();
                return true;
            }
            catch (SocketException)
            {
                return false;
            }
        }

        /* WaitFor() - Polls a condition until it holds or the time runs out */

        public static bool WaitFor(Func<bool> condition, int milliseconds)
        {
            DateTime end = DateTime.Now.AddMilliseconds(milliseconds);

            while (!condition())
            {
                if (DateTime.Now > end)
                {
                    return false;
                }

                Thread.Sleep(50);
            }

            return true;
        }

        public void Dispose()
        {
            standInProcess.Kill();
            WebRequest.DefaultWebProxy = null;
        }
    }
}
