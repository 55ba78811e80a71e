/*
 * Starts the built host program as a separate mono process, waits until it prints "Started.", and
 * then talks to several services over HTTP through WCF channels whose addresses come from the
 * test's own service configuration. Null arguments are sent to five operations to check that each
 * contract answers with its typed fault. One value set is then inserted, and the test checks the
 * stored row and the notification line the host prints for it. The process is killed in a finally
 * block, so a failed assertion does not leave the host running.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Diagnostics;
using System.IO;
using System.ServiceModel;
using System.ServiceModel.Configuration;
using System.Threading;
using MinoTia.EVS.CTSEdit;
using MinoTia.EVS.CTSMAPI;
using Xunit;

namespace Backend.Tests
{
    /// <summary>The start: the host program opens the services, and a WCF client reaches each of them.</summary>
    public class HostTests : TestDatabase
    {
        /// <summary>
        /// Builds a channel from the config's services section. The address is the named service's
        /// first base address with the endpoint suffix appended, so "" means the base address
        /// itself and "/ValueSet" means one endpoint below it. The binding is a plain
        /// BasicHttpBinding.
        /// </summary>
        private static T Client<T>(string service, string endpoint)
        {
            ServicesSection services = (ServicesSection)ConfigurationManager.GetSection("system.serviceModel/services");
            string address = services.Services[service].Host.BaseAddresses[0].BaseAddress + endpoint;
            return new ChannelFactory<T>(new BasicHttpBinding(), new EndpointAddress(address)).CreateChannel();
        }

        [Fact]
        public void HostServesEveryContractAndPrintsNotifications()
        {
            // Output lines arrive through OutputDataReceived on another thread. That is why each
            // add takes a lock on this list.
            List<string> output = new List<string>();
            ProcessStartInfo start = new ProcessStartInfo("mono", Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Backend.exe"))
            {
                UseShellExecute = false,
                RedirectStandardOutput = true
            };
            using (Process host = Process.Start(start))
            {
                host.OutputDataReceived += (sender, e) => { lock (output) output.Add(e.Data); };
                host.BeginOutputReadLine();
                try
                {
                    Stopwatch waited = Stopwatch.StartNew();
                    // Polls every 100 ms and stops when the start line appears, 60 s pass or the
                    // process exits. The Assert below fails in the last two cases.
                    while (!output.Contains("Started.") && waited.Elapsed < TimeSpan.FromSeconds(60) && !host.HasExited)
                        Thread.Sleep(100);
                    Assert.Contains("Started.", output);

                    ICTSMapping mapping = Client<ICTSMapping>("MinoTia.EVS.CTSService.CTSEditCodeMapping", "");
                    // A null map gets UnexpectedError, while the other null calls get
                    // NullMethodeParameterOrNoValueStored. MappingTests.InsertMapChecksItsInput
                    // expects the same split.
                    Assert.Throws<FaultException<UnexpectedError>>(() => mapping.InsertMap(null));
                    Assert.Throws<FaultException<NullMethodeParameterOrNoValueStored>>(() => mapping.DeleteMap(null, false));
                    Assert.Throws<FaultException<NullMethodeParameterOrNoValueStored>>(
                        () => Client<ICTSEditVocabulary>("MinoTia.EVS.CTSService.CTSEditVocabulary", "").DeleteCodeSystem(null));
                    Assert.Throws<FaultException<NullMethodeParameterOrNoValueStored>>(
                        () => Client<IMessageEdit>("MinoTia.EVS.CTSService.CTSMessageEdit", "/MessageEdit").InsertVocabularyDomain_ValueSet(null, null, null));
                    Assert.Throws<FaultException<NullMethodeParameterOrNoValueStored>>(
                        () => Client<IEditVocabularyDomain>("MinoTia.EVS.CTSService.CTSMessageEdit", "/VocabularyDomain").Insert(null, null, null));

                    // Sends one value set with one-element lists for code system, flag, expression
                    // and description. The stored row must then read "VS1|CS1".
                    Client<IEditValueSet>("MinoTia.EVS.CTSService.CTSMessageEdit", "/ValueSet").InsertValueSet(
                        new List<ValueSetDescriptor> { new ValueSetDescriptor { ValueSet_id = new Identifier { V = "VS1" } } },
                        new List<string> { "CS1" }, new List<bool> { true }, new List<string> { null }, new List<string> { "d" });
                    Assert.Equal(new[] { "VS1|CS1" }, Query("SELECT value_set_id, based_on_code_system_id FROM value_set"));
                    // The notification comes through the host's output stream rather than the
                    // call's reply. The test therefore waits up to 10 s for a line ending in
                    // "ValueSet VS1 create".
                    waited.Restart();
                    while (!output.Exists(line => line != null && line.EndsWith("ValueSet VS1 create")) && waited.Elapsed < TimeSpan.FromSeconds(10))
                        Thread.Sleep(100);
                    Assert.Contains(output, line => line != null && line.EndsWith("ValueSet VS1 create"));
                }
                finally
                {
                    // Ends the host whatever the outcome. Without this, a failing run would keep
                    // the process and its HTTP ports alive.
                    host.Kill();
                }
            }
        }
    }
}
