// Stand-in for the inter-module interface library Ixvera.IFace.Ceiadapteridatapath: the interface
// that the DVCPRX adapter serves to the controller's datapath, its data types, and an in-process
// connector through which the datapath side gets the server that the module registered.
using System;

namespace Ixvera.IFace.Ceiadapteridatapath
{
    public interface ICeiadapteridatapath
    {
        ICeiadapteridatapathProtocols GetProtocolsServer(string serverPeerName);
    }

    public interface ICeiadapteridatapathProtocols
    {
        IIBitmapTransferProtocolServer GetIBitmapTransferProtocolServer(IIBitmapTransferProtocolClient client);
    }

    /// <summary>
    /// What the datapath side sends to the remote peer, and its binding to that peer.
    /// </summary>
    public interface IIBitmapTransferProtocolServer
    {
        void BindTo(string otherPeer);

        void UnbindFrom(string otherPeer);

        void ValidateConnectionRequestReady(bool data);

        void BitmapInfoData(BitmapInfo data);
    }

    /// <summary>
    /// Implemented by the datapath side: what the remote peer sends, and its connection events.
    /// </summary>
    public interface IIBitmapTransferProtocolClient : IDisposable
    {
        void BoundTo(string otherPeer);

        void UnboundFrom(string otherPeer);

        void ValidateConnectionRequest(RipUnitId data);

        void BitmapRequest(BitmapId data);

        void TransferBitmapRequest(BitmapId data);

        void BitmapRequestReady(BitmapId data);
    }

    public enum BitmapType
    {
        Halftone,
        Gray,
        Rgb,
        Cmyk,
        Ycc,
        Ychannel,
    }

    public class RipUnitId
    {
        public string Id { get; set; }
    }

    public class BitmapId
    {
        public int Id { get; set; }
    }

    public class BitmapInfo
    {
        public BitmapId BitmapId { get; set; }

        public int EngineId { get; set; }

        public BitmapType Type { get; set; }

        public bool Compressed { get; set; }

        public int SizeX { get; set; }

        public int SizeY { get; set; }

        public int ResolutionX { get; set; }

        public int ResolutionY { get; set; }

        public int TransferSize { get; set; }
    }

    /// <summary>
    /// Hands the registered server to the datapath side in the same process.
    /// </summary>
    public static class CeiadapteridatapathConnector
    {
        private static ICeiadapteridatapath mServer;

        public static void RegisterServer(ICeiadapteridatapath server)
        {
            mServer = server;
        }

        public static void UnregisterServer()
        {
            mServer = null;
        }

        /// <summary>
        /// The registered server, or null while none is registered.
        /// </summary>
        public static ICeiadapteridatapath Server
        {
            get
            {
                return mServer;
            }
        }
    }
}
