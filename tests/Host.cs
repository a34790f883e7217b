using System;
using System.Collections.Concurrent;
using System.IO;
using System.Text.Json;
using System.Threading;
using CeiAdapterdatapath;
using Ixvera.IFace.Ceiadapteridatapath;
using Xunit;

// One FAIC instance and one connector per process: the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    /// <summary>
    /// Calls in the order they came, for a test to take one at a time.
    /// </summary>
    internal class Calls
    {
        private readonly BlockingCollection<string> mCalls = new BlockingCollection<string>();

        public int Count => mCalls.Count;

        public void Add(string call)
        {
            mCalls.Add(call);
        }

        public string Next()
        {
            Assert.True(mCalls.TryTake(out string call, 5000), "no call within 5 s");
            return call;
        }
    }

    /// <summary>
    /// The datapath side's client: records what the module forwards to it.
    /// </summary>
    internal class DatapathClient : IIBitmapTransferProtocolClient
    {
        public readonly Calls Calls = new Calls();

        public bool ThrowOnBitmapRequest;

        public void BoundTo(string otherPeer) => Calls.Add("BoundTo " + otherPeer);

        public void UnboundFrom(string otherPeer) => Calls.Add("UnboundFrom " + otherPeer);

        public void ValidateConnectionRequest(RipUnitId data) => Calls.Add("ValidateConnectionRequest " + data.Id);

        public void TransferBitmapRequest(BitmapId data) => Calls.Add("TransferBitmapRequest " + data.Id);

        public void BitmapRequestReady(BitmapId data) => Calls.Add("BitmapRequestReady " + data.Id);

        public void Dispose() => Calls.Add("Dispose");

        public void BitmapRequest(BitmapId data)
        {
            Calls.Add("BitmapRequest " + data.Id);
            if (ThrowOnBitmapRequest)
            {
                throw new InvalidOperationException("refused");
            }
        }
    }

    /// <summary>
    /// The remote peer: records what reaches it.
    /// </summary>
    internal class TestRip : Ixvera.Dvcprx.Faic.IBitmapTransferProtocolClient
    {
        public readonly Calls Calls = new Calls();

        public override void BoundTo(string otherPeer) => Calls.Add("BoundTo " + otherPeer);

        public override void UnboundFrom(string otherPeer) => Calls.Add("UnboundFrom " + otherPeer);

        public override void ValidateConnectionRequestReady(bool dataReceived) => Calls.Add("ValidateConnectionRequestReady " + dataReceived);

        public override void BitmapInfoData(Ixvera.Dvcprx.Faic.BitmapInfo dataReceived) => Calls.Add("BitmapInfoData " + JsonSerializer.Serialize(dataReceived));
    }

    /// <summary>
    /// Plays the Pri2 host, which registers the module, and the datapath side, and captures what
    /// the module writes. TOPOLOGY names the shipped topology, copied beside the tests.
    /// </summary>
    internal sealed class Host : IDisposable
    {
        public static readonly string Topology = Path.Combine(AppContext.BaseDirectory, "datapath");

        private static readonly StringWriter Output = new StringWriter();

        private static readonly TextWriter Writer = TextWriter.Synchronized(Output);

        public readonly Pri2Module Module = new Pri2Module();

        public readonly DatapathClient Client = new DatapathClient();

        public ICeiadapteridatapathProtocols Protocols;

        public IIBitmapTransferProtocolServer Server;

        static Host()
        {
            Console.SetOut(Writer);
            Console.SetError(Writer);
        }

        public Host(string simulateEngine = null)
        {
            Environment.SetEnvironmentVariable("TOPOLOGY", Topology);
            Environment.SetEnvironmentVariable("SIMULATE_ENGINE", simulateEngine);
            ClearLog();
            Assert.True(Module.RequestRegister());
        }

        public static string Log
        {
            get
            {
                lock (Writer)
                {
                    return Output.ToString();
                }
            }
        }

        public static void ClearLog()
        {
            lock (Writer)
            {
                Output.GetStringBuilder().Clear();
            }
        }

        /// <summary>
        /// Waits for a line that the receiving thread writes.
        /// </summary>
        public static void WaitForLog(string text)
        {
            for (int i = 0; i < 100 && !Log.Contains(text); i++)
            {
                Thread.Sleep(50);
            }
            Assert.Contains(text, Log);
        }

        /// <summary>
        /// The datapath side's start: the protocols server under the module's peer name, then the
        /// bitmap transfer server for its client.
        /// </summary>
        public void Start()
        {
            Protocols = CeiadapteridatapathConnector.Server.GetProtocolsServer("DVCPRX");
            Server = Protocols.GetIBitmapTransferProtocolServer(Client);
        }

        public void Dispose()
        {
            if (CeiadapteridatapathConnector.Server != null)
            {
                Module.RequestTerminate();
            }
        }
    }
}
