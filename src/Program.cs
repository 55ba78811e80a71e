using System;
using System.ServiceModel;
using System.Threading;
using MinoTia.EVS.CTSEdit.NotificationManager;
using MinoTia.EVS.CTSEventing;

namespace MinoTia.EVS.CTSService
{
    /// <summary>
    /// Hosts the three services on the endpoints that App.config names, writes each notification
    /// to the console, and runs until stopped.
    /// </summary>
    public static class Program
    {
        public static void Main()
        {
            Notification.Changed += (kind, id, time, operation) =>
                Console.WriteLine("{0:O} {1} {2} {3}", time, kind, id, operation);

            foreach (Type service in new[] { typeof(CTSEditCodeMapping), typeof(CTSEditVocabulary), typeof(CTSMessageEdit) })
            {
                ServiceHost host = new ServiceHost(service);
                host.Open();
                foreach (var endpoint in host.Description.Endpoints)
                    Console.WriteLine("Listening: {0} ({1})", endpoint.Address, endpoint.Contract.Name);
            }
            Console.WriteLine("Started.");
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
