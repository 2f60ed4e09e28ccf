/*
 * Stand-in for SQL Server, which cannot be had here: a small TDS 7.4 server on loopback that
 * hands every statement on to PostgreSQL, where the data and the procedures live. It listens on
 * 127.0.0.1:TDS_PORT (1433 by default) and reaches PostgreSQL on PG_HOST:PG_PORT
 * (127.0.0.1:5433 by default) with the login, password and database of each LOGIN7.
 * It is not the real server: it knows only what the service's SqlClient calls need.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace SqlServerStub
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
            int port = int.Parse(Setting("TDS_PORT", "1433"));
            string pgHost = Setting("PG_HOST", "127.0.0.1");
            string pgPort = Setting("PG_PORT", "5433");

            TcpListener listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            Console.WriteLine("SQL Server stand-in on 127.0.0.1:" + port + ", PostgreSQL on " + pgHost + ":" + pgPort);
            while (true)
            {
                TcpClient client = listener.AcceptTcpClient();
                Session session = new Session(client, pgHost, pgPort);
                new Thread(session.Run) { IsBackground = true }.Start();
            }
        }

        private static string Setting(string name, string fallback)
        {
            string value = Environment.GetEnvironmentVariable(name);
            return string.IsNullOrEmpty(value) ? fallback : value;
        }
    }
}
