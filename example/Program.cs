// The start: one console program in two roles. "rip" plays the remote RIP unit; "adapter" plays
// the Pri2 host with the DVCPRX module in it, and the controller's datapath side that uses the
// module. See README.md for the commands.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Ixvera.IFace.Ceiadapteridatapath;

namespace Example
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            if (args.Length > 1 && args[0] == "rip")
            {
                return Rip.Run(args.Skip(1).Select(int.Parse).ToArray());
            }
            if (args.Length > 1 && args[0] == "adapter")
            {
                return Datapath.Run(args.Skip(1).Select(Datapath.Parse).ToList());
            }
            Console.Error.WriteLine("usage: rip <bitmap id>... | adapter <id>:<type>:<width>x<height>:<dpi x>x<dpi y>...");
            return 2;
        }
    }

    /// <summary>
    /// The remote RIP unit: once the adapter binds, it validates its unit id, requests each
    /// bitmap, and asks for the transfer of each one described to it. It ends when unbound.
    /// </summary>
    internal class Rip : Ixvera.Dvcprx.Faic.IBitmapTransferProtocolClient
    {
        private readonly int[] mBitmapIds;

        private readonly ManualResetEventSlim mUnbound = new ManualResetEventSlim();

        private Rip(int[] bitmapIds)
        {
            mBitmapIds = bitmapIds;
        }

        public static int Run(int[] bitmapIds)
        {
            string topology = Environment.GetEnvironmentVariable("TOPOLOGY") + (Environment.GetEnvironmentVariable("SIMULATE_ENGINE") == "SIL" ? "-SIL" : "") + ".xml";
            Ixvera.Faic.Core.Faic.Instance.Initialize("RIP", topology, null, new CeiAdapterdatapath.DusLogger(), new CeiAdapterdatapath.ExceptionHandler());
            Rip rip = new Rip(bitmapIds);
            Console.WriteLine("rip: waiting on '" + topology + "'");
            rip.mUnbound.Wait();
            return 0;
        }

        public override void BoundTo(string otherPeer)
        {
            Console.WriteLine("rip: bound to " + otherPeer);
            ValidateConnectionRequest(new Ixvera.Dvcprx.Faic.RipUnitId { Id = "RIP-1" });
        }

        public override void UnboundFrom(string otherPeer)
        {
            Console.WriteLine("rip: unbound from " + otherPeer);
            mUnbound.Set();
        }

        public override void ValidateConnectionRequestReady(bool dataReceived)
        {
            Console.WriteLine("rip: connection valid: " + dataReceived);
            foreach (int id in mBitmapIds)
            {
                BitmapRequest(new Ixvera.Dvcprx.Faic.BitmapId { Id = id });
            }
        }

        public override void BitmapInfoData(Ixvera.Dvcprx.Faic.BitmapInfo dataReceived)
        {
            Console.WriteLine(string.Format("rip: bitmap {0}: {1} {2}x{3} at {4}x{5} dpi, engine {6}, compressed {7}, {8} bytes",
                dataReceived.BitmapId.Id, dataReceived.Type, dataReceived.SizeX, dataReceived.SizeY, dataReceived.ResolutionX,
                dataReceived.ResolutionY, dataReceived.EngineId, dataReceived.Compressed, dataReceived.TransferSize));
            TransferBitmapRequest(dataReceived.BitmapId);
            BitmapRequestReady(dataReceived.BitmapId);
        }
    }

    /// <summary>
    /// The datapath side in the Pri2 host: registers the module, serves the RIP's requests from
    /// its bitmap descriptions through it, and once each bitmap is ready unbinds and terminates it.
    /// </summary>
    internal class Datapath : IIBitmapTransferProtocolClient
    {
        private readonly Dictionary<int, BitmapInfo> mBitmaps;

        private readonly HashSet<int> mReady = new HashSet<int>();

        private readonly ManualResetEventSlim mBound = new ManualResetEventSlim();

        private readonly ManualResetEventSlim mAllReady = new ManualResetEventSlim();

        private readonly ManualResetEventSlim mUnbound = new ManualResetEventSlim();

        private IIBitmapTransferProtocolServer mServer;

        private Datapath(List<BitmapInfo> bitmaps)
        {
            mBitmaps = bitmaps.ToDictionary(bitmap => bitmap.BitmapId.Id);
        }

        /// <summary>
        /// A description such as 1:Cmyk:4960x7016:600x600 (id, type, size, resolution); one byte a pixel.
        /// </summary>
        public static BitmapInfo Parse(string description)
        {
            string[] part = description.Split(':', 'x');
            return new BitmapInfo
            {
                BitmapId = new BitmapId { Id = int.Parse(part[0]) },
                EngineId = 1,
                Type = Enum.Parse<BitmapType>(part[1]),
                Compressed = false,
                SizeX = int.Parse(part[2]),
                SizeY = int.Parse(part[3]),
                ResolutionX = int.Parse(part[4]),
                ResolutionY = int.Parse(part[5]),
                TransferSize = int.Parse(part[2]) * int.Parse(part[3]),
            };
        }

        public static int Run(List<BitmapInfo> bitmaps)
        {
            CeiAdapterdatapath.Pri2Module module = new CeiAdapterdatapath.Pri2Module();
            if (!module.RequestRegister())
            {
                return 1;
            }
            Datapath datapath = new Datapath(bitmaps);
            datapath.mServer = CeiadapteridatapathConnector.Server.GetProtocolsServer("DVCPRX").GetIBitmapTransferProtocolServer(datapath);
            // The RIP may not be listening yet; a bind request that nobody received is asked again.
            do
            {
                datapath.mServer.BindTo("RIP");
            }
            while (!datapath.mBound.Wait(1000));
            datapath.mAllReady.Wait();
            datapath.mServer.UnbindFrom("RIP");
            datapath.mUnbound.Wait();
            return module.RequestTerminate() ? 0 : 1;
        }

        public void BoundTo(string otherPeer)
        {
            Console.WriteLine("datapath: bound to " + otherPeer);
            mBound.Set();
        }

        public void UnboundFrom(string otherPeer)
        {
            Console.WriteLine("datapath: unbound from " + otherPeer);
            mUnbound.Set();
        }

        public void ValidateConnectionRequest(RipUnitId data)
        {
            Console.WriteLine("datapath: validate connection of RIP unit " + data.Id);
            mServer.ValidateConnectionRequestReady(true);
        }

        public void BitmapRequest(BitmapId data)
        {
            Console.WriteLine("datapath: bitmap " + data.Id + " requested");
            mServer.BitmapInfoData(mBitmaps[data.Id]);
        }

        public void TransferBitmapRequest(BitmapId data)
        {
            Console.WriteLine("datapath: transfer of bitmap " + data.Id + " requested");
        }

        public void BitmapRequestReady(BitmapId data)
        {
            Console.WriteLine("datapath: bitmap " + data.Id + " ready");
            lock (mReady)
            {
                mReady.Add(data.Id);
                if (mBitmaps.Keys.All(mReady.Contains))
                {
                    mAllReady.Set();
                }
            }
        }

        public void Dispose()
        {
            Console.WriteLine("datapath: client released by the module");
        }
    }
}
