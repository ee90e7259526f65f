/*
 * Runs a QuickBaseServer.Server in-process on a loopback port, loaded from tables.xml in the
 * application base directory, and hands out QuickBaseClient instances aimed at it with matching
 * credentials. The constructor starts the server and Dispose stops it.
 */
using System;
using System.Net;
using System.Net.Sockets;
using Intuit.Applications.TourPresenter;

namespace TourPresenter.Tests
{
    /// <summary>
    /// The stand-in server, started in-process on a free port with the start file's tables.
    /// </summary>
    public sealed class StandIn : IDisposable
    {
        public const string Username = "tours@example.com";
        public const string Password = "secret";
        public readonly string Url;
        private readonly QuickBaseServer.Server server;

        public StandIn() : this(FreePort())
        {
        }

        public StandIn(int port)
        {
            Url = "http://127.0.0.1:" + port + "/";
            server = new QuickBaseServer.Server(port, Username, Password, System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "tables.xml"));
            server.Start();
        }

        private static int FreePort()
        {
            // Binding port 0 lets the OS pick an unused port, which is read back and released for
            // the server to bind.
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return port;
        }

        public QuickBaseClient Client()
        {
            // Each call returns a new client built from the same credentials and Url the server
            // was given.
            return new QuickBaseClient(Username, Password, Url);
        }

        public void Dispose()
        {
            server.Stop();
        }
    }
}
