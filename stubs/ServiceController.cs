// Stand-in for System.ServiceProcess.ServiceController (Windows service control), whose
// WaitForStatus Mono does not implement. Only the MySQL service is asked for: it counts as
// Running once the database server on this machine accepts connections on its port.
using System;
using System.Diagnostics;
using System.Net.Sockets;
using System.Threading;

namespace System.ServiceProcess
{
    public enum ServiceControllerStatus
    {
        Stopped = 1,
        StartPending = 2,
        StopPending = 3,
        Running = 4,
        ContinuePending = 5,
        PausePending = 6,
        Paused = 7
    }

    public class ServiceController : IDisposable
    {
        /// <summary>
        /// Where the service listens; the MySQL service's port on this machine.
        /// </summary>
        public static string Host = "localhost";
        public static int Port = 3306;

        public ServiceController(string name)
        {
            ServiceName = name;
        }

        public string ServiceName { get; }

        public ServiceControllerStatus Status
        {
            get { return Accepts() ? ServiceControllerStatus.Running : ServiceControllerStatus.Stopped; }
        }

        public void WaitForStatus(ServiceControllerStatus desiredStatus, TimeSpan timeout)
        {
            Stopwatch watch = Stopwatch.StartNew();
            while (Status != desiredStatus)
            {
                if (watch.Elapsed > timeout)
                    throw new TimeoutException("Service " + ServiceName + " did not reach " + desiredStatus);
                Thread.Sleep(250);
            }
        }

        /// <summary>
        /// Holds no handle: each status check opens and closes its own connection.
        /// </summary>
        public void Dispose() { }

        private static bool Accepts()
        {
            try
            {
                using (TcpClient client = new TcpClient())
                {
                    client.Connect(Host, Port);
                    return true;
                }
            }
            catch (SocketException)
            {
                return false;
            }
        }
    }
}
