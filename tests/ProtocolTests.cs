/*
 * Tests for the bitmap transfer protocol between the module's FAIC server and an in-process remote
 * peer (TestRip, or OldRip with an older interface version) over the module's UDP port. Both the
 * host's client and the rip record each callback in a Calls queue that is read in order with Next.
 * Assertions on log text go through the static Host.Log. A test binds first, then sends signals in
 * either direction and checks what arrives, what is only logged, and what happens after terminate.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Text.Json;
using CeiAdapterdatapath;
using Ixvera.Faic.Core.Logging;
using Ixvera.IFace.Ceiadapteridatapath;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The bitmap transfer protocol over FAIC. The module's peer binds to itself, where a TestRip
    /// plays the remote peer.
    /// </summary>
    public class ProtocolTests
    {
        /// <summary>
        /// The module's port in config/datapath.xml.
        /// </summary>
        private const int DvcprxPort = 47310;

        /// <summary>
        /// The rip is created before the server binds, so its interface is registered when the bind
        /// arrives. Both sides must report BoundTo, and reading those entries leaves the queues
        /// holding only later signals.
        /// </summary>
        private static TestRip BoundRip(Host host)
        {
            TestRip rip = new TestRip();
            host.Server.BindTo("DVCPRX");
            Assert.Equal("BoundTo DVCPRX", host.Client.Calls.Next());
            Assert.Equal("BoundTo DVCPRX", rip.Calls.Next());
            return rip;
        }

        [Fact]
        public void BindAndUnbindReachTheClientUntilTerminate()
        {
            using Host host = new Host();
            host.Start();
            TestRip rip = BoundRip(host);
            host.Server.UnbindFrom("DVCPRX");
            Assert.Equal("UnboundFrom DVCPRX", host.Client.Calls.Next());
            Assert.Equal("UnboundFrom DVCPRX", rip.Calls.Next());
            Assert.Contains("IBitmapTransferProtocol: Bound to peer 'DVCPRX'", Host.Log);
            Assert.Contains("IBitmapTransferProtocol: Unbound from peer 'DVCPRX'", Host.Log);

            // The remote side can bind again after an unbind, and the client sees BoundTo again.
            rip.BindTo("DVCPRX");
            Assert.Equal("BoundTo DVCPRX", host.Client.Calls.Next());
            Assert.Equal("BoundTo DVCPRX", rip.Calls.Next());
            Assert.True(host.Module.RequestTerminate());
            Assert.Equal("Dispose", host.Client.Calls.Next());
            // The log is cleared here so the assertions below only see what happens after
            // terminate.
            Host.ClearLog();
            rip.BitmapRequest(new Ixvera.Dvcprx.Faic.BitmapId { Id = 1 });
            rip.UnbindFrom("DVCPRX");
            Assert.Equal("UnboundFrom DVCPRX", rip.Calls.Next());
            Assert.Contains("IBitmapTransferProtocol: Disconnected from peer 'DVCPRX'", Host.Log);
            Assert.DoesNotContain("HandlerException", Host.Log);
            // The disposed client gets nothing: the BitmapRequest sent after terminate reaches no
            // handler, raises no handler exception and adds no call.
            Assert.Equal(0, host.Client.Calls.Count);
        }

        [Fact]
        public void SignalsCrossBothWaysWithTheirData()
        {
            using Host host = new Host();
            host.Start();
            TestRip rip = BoundRip(host);
            // All four signals are sent before any are read. The client must record them in send
            // order, each with its own id or text.
            rip.ValidateConnectionRequest(new Ixvera.Dvcprx.Faic.RipUnitId { Id = "RIP-7" });
            rip.BitmapRequest(new Ixvera.Dvcprx.Faic.BitmapId { Id = 1 });
            rip.TransferBitmapRequest(new Ixvera.Dvcprx.Faic.BitmapId { Id = 2 });
            rip.BitmapRequestReady(new Ixvera.Dvcprx.Faic.BitmapId { Id = 3 });
            Assert.Equal("ValidateConnectionRequest RIP-7", host.Client.Calls.Next());
            Assert.Equal("BitmapRequest 1", host.Client.Calls.Next());
            Assert.Equal("TransferBitmapRequest 2", host.Client.Calls.Next());
            Assert.Equal("BitmapRequestReady 3", host.Client.Calls.Next());

            // The other direction: server signals reach the rip.
            host.Server.ValidateConnectionRequestReady(false);
            Assert.Equal("ValidateConnectionRequestReady False", rip.Calls.Next());
            BitmapInfo info = new BitmapInfo { BitmapId = new BitmapId { Id = 4 }, EngineId = 2, Type = BitmapType.Ycc, Compressed = false, SizeX = 640, SizeY = 480, ResolutionX = 600, ResolutionY = 300, TransferSize = 307200 };
            host.Server.BitmapInfoData(info);
            // The rip receives the FAIC form, so the expected text is the JSON of Convert.ToFaic
            // of the same info.
            Assert.Equal("BitmapInfoData " + JsonSerializer.Serialize(CeiAdapterdatapath.Convert.ToFaic(info)), rip.Calls.Next());
        }

        [Fact]
        public void SignalsWithNobodyToTakeThemAreOnlyLogged()
        {
            using Host host = new Host();
            host.Start();
            // No rip exists, so the bind goes to a port with no IBitmapTransferProtocol
            // registered. The test waits for that log line before going on.
            host.Server.BindTo("DVCPRX");
            Host.WaitForLog("FAIC MessageForUnregisteredInterface: [transportId=udp:" + DvcprxPort + "][interfaceName=IBitmapTransferProtocol]");
            host.Server.ValidateConnectionRequestReady(true);
            // With no bound remote peer, the signal is dropped and only logged, and the client is
            // not called.
            Assert.Contains("FAIC NoRemotePeerForSignal: [localPeer=DVCPRX][signalName=validateConnectionRequestReady]", Host.Log);
            Assert.Equal(0, host.Client.Calls.Count);
        }

        [Fact]
        public void ReceivingGoesOnAfterAHandlerExceptionAndUndecodableData()
        {
            using Host host = new Host();
            host.Start();
            // With this flag set, the client throws an InvalidOperationException with the text
            // "refused" on BitmapRequest. It still records the call first, as the later Next
            // shows.
            host.Client.ThrowOnBitmapRequest = true;
            TestRip rip = BoundRip(host);
            rip.BitmapRequest(new Ixvera.Dvcprx.Faic.BitmapId { Id = 1 });
            using (UdpClient udp = new UdpClient())
            {
                // Three bytes sent straight to the module's port form a datagram that cannot be
                // decoded.
                udp.Send(new byte[] { 1, 2, 3 }, 3, new IPEndPoint(IPAddress.Loopback, DvcprxPort));
            }
            rip.BitmapRequestReady(new Ixvera.Dvcprx.Faic.BitmapId { Id = 2 });
            Assert.Equal("BitmapRequest 1", host.Client.Calls.Next());
            // The later signal still arrives, so neither the handler exception nor the bad
            // datagram stops receiving.
            Assert.Equal("BitmapRequestReady 2", host.Client.Calls.Next());
            Assert.Contains("FAIC HandlerException: [localPeer=DVCPRX][ex=System.InvalidOperationException: refused", Host.Log);
            Assert.Contains("FAIC DecodeException: [ex=Ixvera.Faic.Core.Encoding.DecodeException", Host.Log);
        }

        [Fact]
        public void VersionMismatchIsAllowedAndLoggedWithBothVersions()
        {
            using Host host = new Host();
            host.Start();
            OldRip rip = new OldRip();
            host.Server.BindTo("DVCPRX");
            Assert.Equal("BoundTo DVCPRX", host.Client.Calls.Next());
            // The rip declares "version: 5" and the module "version: 6". The bind still reaches
            // the client, and the mismatch is logged with both versions.
            Assert.Contains("FAIC VersionMismatch: [interfaceName=IBitmapTransferProtocol][remotePeer=DVCPRX][localVersion=version: 5][remoteVersion=version: 6]", Host.Log);
        }

        [Fact]
        public void LogLinesGoToTheTraceOfTheirLevel()
        {
            // The log is static and shared, so it is cleared first.
            Host.ClearLog();
            DusLogger logger = new DusLogger();
            logger.Log(Level.Error, "IBitmapTransferProtocol", "lost {0}", "peer");
            logger.Log(Level.Warning, "IBitmapTransferProtocol", "slow");
            logger.Log(Level.DebugLevel, "IBitmapTransferProtocol", "sent");
            // Error goes to TRACE1, Warning to TRACE2 and DebugLevel to TRACE3, each prefixed with
            // "FAIC", the level and the interface name, with format arguments substituted.
            Assert.Contains("DVCPRX TRACE1: FAIC Error IBitmapTransferProtocol:lost peer", Host.Log);
            Assert.Contains("DVCPRX TRACE2: FAIC Warning IBitmapTransferProtocol:slow", Host.Log);
            Assert.Contains("DVCPRX TRACE3: FAIC DebugLevel IBitmapTransferProtocol:sent", Host.Log);
        }

        /// <summary>
        /// A remote peer with an older version of the interface.
        /// </summary>
        [Ixvera.Faic.Core.Attributes.Version(InterfaceName = "IBitmapTransferProtocol", Version = "version: 5")]
        [Ixvera.Faic.Core.Attributes.Interface(Name = "IBitmapTransferProtocol")]
        private class OldRip : Ixvera.Faic.Core.Client
        {
            /// <summary>
            /// The overrides are empty, so the version test checks only the host's client and the
            /// log.
            /// </summary>
            public override void BoundTo(string otherPeer)
            {
            }

            public override void UnboundFrom(string otherPeer)
            {
            }
        }
    }
}
