/*
 * Tests for the module running inside a Host. Creating a Host puts an IpcServer in the connector's
 * static Server slot, and Start brings up the FAIC protocols server named DVCPRX. RequestTerminate
 * takes the server back and disposes the client. Each test disposes its host through using and
 * checks the outcome through the connector, the client's recorded Calls and the shared Host.Log.
 */
using System;
using System.IO;
using System.Text.Json;
using CeiAdapterdatapath;
using Ixvera.IFace.Ceiadapteridatapath;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The module in its host: registration, termination, the servers it starts, and Convert.
    /// </summary>
    public class ModuleTests
    {
        [Fact]
        public void RegisterHandsTheServerToTheConnectorAndTerminateTakesItBack()
        {
            using Host host = new Host();
            // Construction alone, before Start, already registers the IpcServer with the
            // connector.
            Assert.IsType<IpcServer>(CeiadapteridatapathConnector.Server);
            host.Start();
            Assert.True(host.Module.RequestTerminate());
            // After terminate the connector's slot is empty again, and the client's first recorded
            // call is Dispose.
            Assert.Null(CeiadapteridatapathConnector.Server);
            Assert.Equal("Dispose", host.Client.Calls.Next());
        }

        [Fact]
        public void ProtocolsServerStartsOnceWithTheSimulationTopology()
        {
            using Host host = new Host("SIL");
            host.Start();
            // The "SIL" argument picks the topology file with the "-SIL.xml" suffix on
            // Host.Topology.
            Assert.Contains("Starting faic server for 'DVCPRX' using topology file '" + Host.Topology + "-SIL.xml'", Host.Log);
            Assert.Contains("DVCPRX TRACE1: Done", Host.Log);
            // Asking again under the same peer name returns the running instance, but asking under
            // another name is rejected, so one server serves one peer name.
            Assert.Same(host.Protocols, CeiadapteridatapathConnector.Server.GetProtocolsServer("DVCPRX"));
            Exception e = Assert.ThrowsAny<Exception>(() => CeiadapteridatapathConnector.Server.GetProtocolsServer("RIP"));
            Assert.Contains("Can't have two server peer names", e.Message);
        }

        [Fact]
        public void MissingTopologyFileIsFatal()
        {
            using Host host = new Host();
            // TOPOLOGY is redirected after construction but before Start, so the missing file
            // shows up as Start's exception and as a log line.
            Environment.SetEnvironmentVariable("TOPOLOGY", Path.Combine(AppContext.BaseDirectory, "missing"));
            Exception e = Assert.ThrowsAny<Exception>(() => host.Start());
            Assert.Contains("FAIC initialization failed", e.Message);
            Assert.Contains("Exception during FAIC initialization", Host.Log);
        }

        [Fact]
        public void SecondClientServerPairTripsTheAssert()
        {
            using Host host = new Host();
            host.Start();
            // The started protocols server already has the host's client, so pairing a second
            // DatapathClient with it must fail.
            Exception e = Assert.ThrowsAny<Exception>(() => host.Protocols.GetIBitmapTransferProtocolServer(new DatapathClient()));
            Assert.Contains("Only one client-server pair allowed.", e.Message);
        }

        [Fact]
        public void BitmapInfoSurvivesARoundTripWithEveryTypeAndAnUnmappedTypeThrows()
        {
            // Each enum value is tried, so a BitmapType that Convert cannot map fails here, and
            // comparing the JSON of the original and the round trip checks every field at once.
            foreach (BitmapType type in Enum.GetValues<BitmapType>())
            {
                BitmapInfo info = new BitmapInfo { BitmapId = new BitmapId { Id = 7 }, EngineId = 2, Type = type, Compressed = true, SizeX = 3, SizeY = 4, ResolutionX = 5, ResolutionY = 6, TransferSize = 8 };
                Ixvera.Dvcprx.Faic.BitmapInfo converted = CeiAdapterdatapath.Convert.ToFaic(info);
                Assert.Equal(type.ToString(), converted.Type.ToString());
                Assert.Equal(JsonSerializer.Serialize(info), JsonSerializer.Serialize(CeiAdapterdatapath.Convert.ToIpc(converted)));
            }
            // A cast value outside the listed members must make ToFaic throw rather than pass
            // through.
            Assert.ThrowsAny<Exception>(() => CeiAdapterdatapath.Convert.ToFaic((BitmapType)99));
        }
    }
}
