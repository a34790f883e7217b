/*
 * Bridges a bitmap-transfer protocol between a local IPC interface and the FAIC messaging layer.
 * Pri2Module.Register creates IpcServer, which registers with the connector; GetProtocolsServer
 * then lazily builds one ProtocolsServer that initializes the FAIC singleton from a topology file,
 * and GetIBitmapTransferProtocolServer builds the single protocol server pair. Requests arriving
 * over FAIC reach IBitmapTransferProtocolFaicServer, are converted by Convert.ToIpc and forwarded
 * to the IPC client, while replies from the IPC side go through IBitmapTransferProtocolServer,
 * Convert.ToFaic and FAIC Send. The static IpcServer.locker serializes creation, binding and
 * shutdown, and shutdown runs Terminate down the chain before Dispose.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Ixvera.Proglibs.Dus;
using Ixvera.IFace.Pri2;
using Ixvera.IFace.Ceiadapteridatapath;
using Ixvera.Faic.Core.Exceptions;
using Ixvera.Faic.Core.Encoding;
using Ixvera.Faic.Core.Logging;

namespace CeiAdapterdatapath
{

    /// <summary>
    /// Translates values between the FAIC wire types in Ixvera.Dvcprx.Faic and the IPC types, with
    /// one ToIpc and one ToFaic overload per type; both directions must be kept in step when a type
    /// gains a member.
    /// </summary>
    public class Convert 
    {
        /// <summary>
        /// Maps by member name, not by integer cast, so the two enums may order their members
        /// differently; a value outside the six known members, such as (BitmapType)99, falls to
        /// default and throws System.Exception.
        /// </summary>
        public static Ixvera.IFace.Ceiadapteridatapath.BitmapType ToIpc(Ixvera.Dvcprx.Faic.BitmapType value)
        {
            switch (value)
            {
                case Ixvera.Dvcprx.Faic.BitmapType.Halftone:
                    return Ixvera.IFace.Ceiadapteridatapath.BitmapType.Halftone;
                case Ixvera.Dvcprx.Faic.BitmapType.Gray:
                    return Ixvera.IFace.Ceiadapteridatapath.BitmapType.Gray;
                case Ixvera.Dvcprx.Faic.BitmapType.Rgb:
                    return Ixvera.IFace.Ceiadapteridatapath.BitmapType.Rgb;
                case Ixvera.Dvcprx.Faic.BitmapType.Cmyk:
                    return Ixvera.IFace.Ceiadapteridatapath.BitmapType.Cmyk;
                case Ixvera.Dvcprx.Faic.BitmapType.Ycc:
                    return Ixvera.IFace.Ceiadapteridatapath.BitmapType.Ycc;
                case Ixvera.Dvcprx.Faic.BitmapType.Ychannel:
                    return Ixvera.IFace.Ceiadapteridatapath.BitmapType.Ychannel;
                default:
                    throw new System.Exception("Unknown enum value");
            }
        }

        /// <summary>
        /// Mirror of the IPC-bound mapping; adding a member to either enum needs a case here and in
        /// ToIpc, or converting that value throws.
        /// </summary>
        public static Ixvera.Dvcprx.Faic.BitmapType ToFaic(Ixvera.IFace.Ceiadapteridatapath.BitmapType value)
        {
            switch (value)
            {
                case Ixvera.IFace.Ceiadapteridatapath.BitmapType.Halftone:
                    return Ixvera.Dvcprx.Faic.BitmapType.Halftone;
                case Ixvera.IFace.Ceiadapteridatapath.BitmapType.Gray:
                    return Ixvera.Dvcprx.Faic.BitmapType.Gray;
                case Ixvera.IFace.Ceiadapteridatapath.BitmapType.Rgb:
                    return Ixvera.Dvcprx.Faic.BitmapType.Rgb;
                case Ixvera.IFace.Ceiadapteridatapath.BitmapType.Cmyk:
                    return Ixvera.Dvcprx.Faic.BitmapType.Cmyk;
                case Ixvera.IFace.Ceiadapteridatapath.BitmapType.Ycc:
                    return Ixvera.Dvcprx.Faic.BitmapType.Ycc;
                case Ixvera.IFace.Ceiadapteridatapath.BitmapType.Ychannel:
                    return Ixvera.Dvcprx.Faic.BitmapType.Ychannel;
                default:
                    throw new System.Exception("Unknown enum value");
            }
        }

        /// <summary>
        /// Wraps the same string Id in a new IPC object; a null value throws NullReferenceException
        /// when value.Id is read.
        /// </summary>
        public static Ixvera.IFace.Ceiadapteridatapath.RipUnitId ToIpc(Ixvera.Dvcprx.Faic.RipUnitId value)
        {
            return new Ixvera.IFace.Ceiadapteridatapath.RipUnitId
            {
                Id = value.Id,
            };
        }

        public static Ixvera.Dvcprx.Faic.RipUnitId ToFaic(Ixvera.IFace.Ceiadapteridatapath.RipUnitId value)
        {
            return new Ixvera.Dvcprx.Faic.RipUnitId
            {
                Id = value.Id,
            };
        }

        /// <summary>
        /// Copies the integer Id, so Id 42 on the FAIC side becomes Id 42 on the IPC side.
        /// </summary>
        public static Ixvera.IFace.Ceiadapteridatapath.BitmapId ToIpc(Ixvera.Dvcprx.Faic.BitmapId value)
        {
            return new Ixvera.IFace.Ceiadapteridatapath.BitmapId
            {
                Id = value.Id,
            };
        }

        public static Ixvera.Dvcprx.Faic.BitmapId ToFaic(Ixvera.IFace.Ceiadapteridatapath.BitmapId value)
        {
            return new Ixvera.Dvcprx.Faic.BitmapId
            {
                Id = value.Id,
            };
        }

        /// <summary>
        /// Builds a new IPC BitmapInfo: BitmapId and Type go through their own overloads, so a null
        /// BitmapId or an unknown Type throws here, and the seven plain fields are copied as they
        /// are.
        /// </summary>
        public static Ixvera.IFace.Ceiadapteridatapath.BitmapInfo ToIpc(Ixvera.Dvcprx.Faic.BitmapInfo value)
        {
            return new Ixvera.IFace.Ceiadapteridatapath.BitmapInfo
            {
                BitmapId = Convert.ToIpc(value.BitmapId),
                EngineId = value.EngineId,
                Type = Convert.ToIpc(value.Type),
                Compressed = value.Compressed,
                SizeX = value.SizeX,
                SizeY = value.SizeY,
                ResolutionX = value.ResolutionX,
                ResolutionY = value.ResolutionY,
                TransferSize = value.TransferSize,
            };
        }

        /// <summary>
        /// Used by IBitmapTransferProtocolServer.BitmapInfoData before sending; the same nested
        /// conversion as the IPC-bound overload, in the other direction.
        /// </summary>
        public static Ixvera.Dvcprx.Faic.BitmapInfo ToFaic(Ixvera.IFace.Ceiadapteridatapath.BitmapInfo value)
        {
            return new Ixvera.Dvcprx.Faic.BitmapInfo
            {
                BitmapId = Convert.ToFaic(value.BitmapId),
                EngineId = value.EngineId,
                Type = Convert.ToFaic(value.Type),
                Compressed = value.Compressed,
                SizeX = value.SizeX,
                SizeY = value.SizeY,
                ResolutionX = value.ResolutionX,
                ResolutionY = value.ResolutionY,
                TransferSize = value.TransferSize,
            };
        }
    }

    /// <summary>
    /// Module entry point that owns the single IpcServer for the module's lifetime, creating it on
    /// Register and tearing it down on Terminate.
    /// </summary>
    public class Pri2Module : Ixvera.IFace.Pri2.Module
    {

        private IpcServer ipcServer;

        protected override void Register()
        {
            try
            {
                // The IpcServer constructor registers it with the connector, so ConfirmRegister is
                // reached only after that registration returned; any throw skips confirmation and
                // goes to Dus.FatalException.
                ipcServer = new IpcServer();
                ConfirmRegister();
            }
            catch (Exception e)
            {
                Dus.FatalException(e);
            }
        }

        protected override void Terminate()
        {
            try
            {
                // Terminate runs before Dispose so the protocol chain releases its IPC client
                // while the servers still exist; Dispose then unregisters from the connector, and
                // the field is cleared before ConfirmTerminate.
                ipcServer.Terminate();
                ipcServer.Dispose();
                ipcServer = null;
                ConfirmTerminate();
            }
            catch (Exception e)
            {
                Dus.FatalException(e);
            }
        }
    }

    /// <summary>
    /// Registered with the connector as the IPC-facing entry point; hands out one shared
    /// ProtocolsServer to every caller.
    /// </summary>
    public class IpcServer : ICeiadapteridatapath, IDisposable
    {

        /// <summary>
        /// Created lazily by GetProtocolsServer and released by Dispose; null until the first
        /// request.
        /// </summary>
        private ProtocolsServer mServer = null;

        public IpcServer()
        {
            CeiadapteridatapathConnector.RegisterServer(this);
        }

        /// <summary>
        /// Shared by IpcServer and IBitmapTransferProtocolServer, so protocol-server creation,
        /// binding, unbinding and termination are serialized across all of them.
        /// </summary>
        public static readonly object locker = new object();

        public ICeiadapteridatapathProtocols GetProtocolsServer(string serverPeerName)
        {
            lock (locker)
            {
                // The first caller's peer name creates the server and triggers FAIC
                // initialization; later calls reuse that instance.
                if (mServer == null)
                {
                    mServer = new ProtocolsServer(serverPeerName);
                }
            }
            // A later call with a different name, such as 'B' after 'A', fails this assert because
            // FAIC was already initialized under the first name.
            Dus.Assert(mServer.FaicServerPeerName == serverPeerName, "Can't have two server peer names");
            return mServer;
        }

        public void Terminate()
        {
            // Only terminates; the ProtocolsServer object stays until Dispose, so when both are
            // used Terminate comes first.
            lock (locker)
            {
                if (mServer != null)
                {
                    mServer.Terminate();
                }
            }
        }

        public void Dispose()
        {
            // Unregisters before disposing so the connector stops handing out this server while
            // its ProtocolsServer is torn down.
            CeiadapteridatapathConnector.UnregisterServer();
            if (mServer != null)
            {
                mServer.Dispose();
                mServer = null;
            }
        }
    }

    /// <summary>
    /// Receives the FAIC error callbacks installed by ProtocolsServer; each one is logged and none
    /// is rethrown.
    /// </summary>
    public class ExceptionHandler : Ixvera.Faic.Core.Exceptions.IExceptionHandler
    {
        public void DecodeException(Ixvera.Faic.Core.Encoding.DecodeException ex)
        {
            Dus.SyslogMessage("FAIC DecodeException: [ex=" + ex + "]");
        }

        public void HandlerException(Ixvera.Faic.Core.Peer localPeer, Exception ex)
        {
            Dus.SyslogMessage("FAIC HandlerException: [localPeer=" + localPeer + "][ex=" + ex + "]");
        }

        public void MessageForUnregisteredInterface(string transportId, string interfaceName)
        {
            Dus.SyslogMessage("FAIC MessageForUnregisteredInterface: [transportId=" + transportId + "][interfaceName=" + interfaceName + "]");
        }

        /// <summary>
        /// Setting throwException to false means a signal sent with no bound remote peer is only
        /// logged here instead of raising in the sender.
        /// </summary>
        public void NoRemotePeerForSignal(Ixvera.Faic.Core.Peer localPeer, string signalName, out bool throwException)
        {
            Dus.SyslogMessage("FAIC NoRemotePeerForSignal: [localPeer=" + localPeer + "][signalName=" + signalName + "]");
            throwException = false;
        }

        public void TransportException(string transportId, Exception ex)
        {
            // Transport errors go to trace level 1 rather than to syslog like the other callbacks.
            Dus.Trace1("FAIC TransportException: [transportId=" + transportId + "][ex=" + ex + "]");
        }

        public void VersionMismatch(string interfaceName, string remotePeer, IEnumerable<Ixvera.Faic.Core.IVersion> localVersion, IEnumerable<Ixvera.Faic.Core.IVersion> remoteVersion, out bool connectionAllowed)
        {
            // The connection is allowed whatever the versions are; the mismatch is only recorded.
            // Each version list is joined with ', ', so local entries v1 and v2 log as 'v1, v2'.
            connectionAllowed = true;
            Dus.SyslogMessage("FAIC VersionMismatch: [interfaceName=" + interfaceName + "][remotePeer=" + remotePeer + "][localVersion=" + string.Join(", ", localVersion.Select(v => v.Version)) + "][remoteVersion=" + string.Join(", ", remoteVersion.Select(v => v.Version)) + "]");
        }
    }

    /// <summary>
    /// Logger handed to FAIC at initialization, routing its messages into Dus trace levels by
    /// severity.
    /// </summary>
    public class DusLogger : Ixvera.Faic.Core.Logging.ILogger
    {
        public void Log(Ixvera.Faic.Core.Logging.Level level, string interfaceName, string message, params Object[] parameters)
        {
            // Fatal and Error go to Trace1, Warning to Trace2, and DebugLevel plus any other level
            // to Trace3.
            switch (level)
            {
                case Ixvera.Faic.Core.Logging.Level.Fatal:
                case Ixvera.Faic.Core.Logging.Level.Error:
                    Dus.Trace1(Format(level, interfaceName, message, parameters));
                    break;

                case Ixvera.Faic.Core.Logging.Level.Warning:
                    Dus.Trace2(Format(level, interfaceName, message, parameters));
                    break;

                case Ixvera.Faic.Core.Logging.Level.DebugLevel:
                default:
                    Dus.Trace3(Format(level, interfaceName, message, parameters));
                    break;
            }
        }

        /// <summary>
        /// The message always passes through string.Format with the parameters, so literal braces
        /// in it must be doubled or Format throws FormatException. The level is left-aligned in a
        /// field at least five characters wide and longer names are not cut; with interface
        /// 'IBitmapTransferProtocol', message 'id {0}' and parameter 7 the line ends in
        /// 'IBitmapTransferProtocol:id 7'.
        /// </summary>
        private string Format(Ixvera.Faic.Core.Logging.Level level, string interfaceName, string message, params Object[] parameters)
        {
            return string.Format("FAIC {0,-5} {1}:{2}",
                                 level,
                                 interfaceName,
                                 string.Format(message, parameters));
        }
    }

    /// <summary>
    /// Owns the FAIC initialization for one peer name and the single bitmap transfer server pair.
    /// </summary>
    public class ProtocolsServer : ICeiadapteridatapathProtocols, IDisposable
    {
        /// <summary>
        /// Read by IpcServer.GetProtocolsServer to detect a second, different peer name.
        /// </summary>
        public string FaicServerPeerName;

        /// <summary>
        /// Set once by GetIBitmapTransferProtocolServer and cleared only by Dispose.
        /// </summary>
        private IBitmapTransferProtocolServer mIBitmapTransferProtocolServer = null;

        public ProtocolsServer(string serverPeerName)
        {
            FaicServerPeerName = serverPeerName;
            // Builds the topology file name from TOPOLOGY, adding '-SIL' when SIMULATE_ENGINE is
            // exactly 'SIL' (ordinal, case-sensitive). For TOPOLOGY 'plant' that gives
            // 'plant-SIL.xml' or 'plant.xml'; if TOPOLOGY is unset, null concatenates as empty and
            // the name becomes '-SIL.xml' or '.xml'.
            string envPath = Environment.GetEnvironmentVariable("TOPOLOGY");
            if (Environment.GetEnvironmentVariable("SIMULATE_ENGINE") == "SIL")
            {
                envPath += "-SIL";
            }
            envPath += ".xml";
            Dus.Trace1("Starting faic server for '" + FaicServerPeerName + "' using topology file '" + envPath + "'");
            // Set on the FAIC singleton before Initialize, so it is already in place when
            // initialization starts logging.
            Ixvera.Faic.Core.Faic.Instance.LogDebugLevel = true;
            try
            {
                // Registers this process as the named peer with the topology file and installs
                // DusLogger and ExceptionHandler as FAIC's logger and error handler; the third
                // argument is passed as null.
                Ixvera.Faic.Core.Faic.Instance.Initialize(FaicServerPeerName, envPath, null, new DusLogger(), new ExceptionHandler());
                Dus.Trace1("Done");
            }
            catch (Exception exc)
            {
                // The full exception text goes to syslog first, then Dus.Fatal reports the
                // failure.
                Dus.SyslogMessage("Exception during FAIC initialization: " + exc.ToString());
                Dus.Fatal("FAIC initialization failed");
            }
        }

        public void Terminate()
        {
            // Passes termination down to the protocol server without clearing it; the object is
            // released in Dispose.
            if (mIBitmapTransferProtocolServer != null)
            {
                mIBitmapTransferProtocolServer.Terminate();
            }
        }

        public void Dispose()
        {
            if (mIBitmapTransferProtocolServer != null)
            {
                // Clearing the field lets GetIBitmapTransferProtocolServer create a new pair
                // afterwards.
                mIBitmapTransferProtocolServer.Dispose();
                mIBitmapTransferProtocolServer = null;
            }
        }

        /// <summary>
        /// One pair per ProtocolsServer: a second call before Dispose, even after Terminate, fails
        /// the assert. IBitmapTransferProtocolServer here resolves to the local IPC-facing class,
        /// not the abstract FAIC class of the same name.
        /// </summary>
        public IIBitmapTransferProtocolServer GetIBitmapTransferProtocolServer(Ixvera.IFace.Ceiadapteridatapath.IIBitmapTransferProtocolClient client)
        {
            Dus.Assert(mIBitmapTransferProtocolServer == null, "Only one client-server pair allowed.");
            mIBitmapTransferProtocolServer = new IBitmapTransferProtocolServer(client);
            return mIBitmapTransferProtocolServer;
        }
    }

    /// <summary>
    /// FAIC-side server: FAIC invokes its overrides when signals arrive, and each one is forwarded
    /// to the IPC client after conversion.
    /// </summary>
    public class IBitmapTransferProtocolFaicServer : Ixvera.Dvcprx.Faic.IBitmapTransferProtocolServer
    {
        /// <summary>
        /// Owned from construction until Terminate, which disposes and clears it.
        /// </summary>
        private Ixvera.IFace.Ceiadapteridatapath.IIBitmapTransferProtocolClient mClient = null;

        internal IBitmapTransferProtocolFaicServer(Ixvera.IFace.Ceiadapteridatapath.IIBitmapTransferProtocolClient client)
        {
            mClient = client;
        }

        /// <summary>
        /// After this the client reference is null. BoundTo and UnboundFrom check for that and
        /// become log-only; incoming requests are dropped.
        /// </summary>
        public void Terminate()
        {
            mClient.Dispose();
            mClient = null;
        }

        override
        public void BoundTo(string otherPeer)
        {
            // The connection is traced even when the client is already gone.
            Dus.Trace1(string.Format("IBitmapTransferProtocol: Connected to peer '{0}'", otherPeer));
            if (mClient != null)
            {
                mClient.BoundTo(otherPeer);
            }
        }

        override
        public void UnboundFrom(string otherPeer)
        {
            Dus.Trace1(string.Format("IBitmapTransferProtocol: Disconnected from peer '{0}'", otherPeer));
            if (mClient != null)
            {
                mClient.UnboundFrom(otherPeer);
            }
        }

        override
        public void ValidateConnectionRequest(Ixvera.Dvcprx.Faic.RipUnitId data)
        {
            // The null-conditional call also skips the argument, so a request arriving after
            // Terminate is not even converted.
            mClient?.ValidateConnectionRequest(Convert.ToIpc(data));
        }

        override
        public void BitmapRequest(Ixvera.Dvcprx.Faic.BitmapId data)
        {
            // Same shape for each request handler: a FAIC BitmapId is converted to an IPC BitmapId
            // and passed to the client method of the same name.
            mClient?.BitmapRequest(Convert.ToIpc(data));
        }

        override
        public void TransferBitmapRequest(Ixvera.Dvcprx.Faic.BitmapId data)
        {
            mClient?.TransferBitmapRequest(Convert.ToIpc(data));
        }

        override
        public void BitmapRequestReady(Ixvera.Dvcprx.Faic.BitmapId data)
        {
            mClient?.BitmapRequestReady(Convert.ToIpc(data));
        }

    }

    /// <summary>
    /// IPC-facing server handed back to the client; its calls are passed on to the FAIC server,
    /// under the shared lock where they change bindings or lifetime.
    /// </summary>
    public class IBitmapTransferProtocolServer : Ixvera.IFace.Ceiadapteridatapath.IIBitmapTransferProtocolServer, IDisposable
    {
        private IBitmapTransferProtocolFaicServer mFaicServer;

        internal IBitmapTransferProtocolServer(Ixvera.IFace.Ceiadapteridatapath.IIBitmapTransferProtocolClient client)
        {
            // Created under the shared lock so it cannot interleave with binding, unbinding or
            // termination elsewhere; a failing construction goes to Dus.FatalException and leaves
            // mFaicServer null.
            lock (IpcServer.locker)
            {
                try
                {
                    mFaicServer = new IBitmapTransferProtocolFaicServer(client);
                }
                catch (Exception exc)
                {
                    Dus.FatalException(exc);
                }
            }
        }

        public void Dispose()
        {
        }

        /// <summary>
        /// Called from ProtocolsServer.Terminate; disposes the IPC client through the FAIC server.
        /// </summary>
        internal void Terminate()
        {
            lock (IpcServer.locker)
            {
                mFaicServer.Terminate();
            }
        }

        public void BindTo(string otherPeer)
        {
            // Traced before and after, so a bind that never returns shows as a missing second
            // line.
            Dus.Trace1(string.Format("IBitmapTransferProtocol: Binding to peer '{0}'", otherPeer));
            lock (IpcServer.locker)
            {
                try
                {
                    // BindTo comes from the FAIC server base class; a throw from it goes to
                    // Dus.FatalException.
                    mFaicServer.BindTo(otherPeer);
                }
                catch (Exception exc)
                {
                    Dus.FatalException(exc);
                }
            }
            Dus.Trace1(string.Format("IBitmapTransferProtocol: Bound to peer '{0}'", otherPeer));
        }

        public void UnbindFrom(string otherPeer)
        {
            Dus.Trace1(string.Format("IBitmapTransferProtocol: Unbinding from peer '{0}'", otherPeer));
            // Same pattern as BindTo: traced on both sides, run under the shared lock, failures
            // sent to Dus.FatalException.
            lock (IpcServer.locker)
            {
                try
                {
                    mFaicServer.UnbindFrom(otherPeer);
                }
                catch (Exception exc)
                {
                    Dus.FatalException(exc);
                }
            }
            Dus.Trace1(string.Format("IBitmapTransferProtocol: Unbound from peer '{0}'", otherPeer));
        }

        /// <summary>
        /// Sent over FAIC as the validateConnectionRequestReady signal, the counterpart by name to
        /// the incoming validateConnectionRequest; this call does not take the shared lock.
        /// </summary>
        public void ValidateConnectionRequestReady(bool data)
        {
            mFaicServer.ValidateConnectionRequestReady(data);
        }
        public void BitmapInfoData(Ixvera.IFace.Ceiadapteridatapath.BitmapInfo data)
        {
            // Converted to the FAIC type first, so an unknown Type or a null BitmapId throws
            // before anything is sent.
            mFaicServer.BitmapInfoData(Convert.ToFaic(data));
        }
    }

}

namespace Ixvera.Dvcprx.Faic
{

    /// <summary>
    /// Each property of these wire types carries its FAIC member name and FAIC type name in
    /// attributes, with the member names in lower camel case against the C# Pascal case.
    /// </summary>
    public class RipUnitId
    {
        /// <summary>
        /// Starts as an empty string, so a fresh RipUnitId never has a null Id.
        /// </summary>
        private string id_field = "";

        public RipUnitId()
        {
        }

        [Ixvera.Faic.Core.Attributes.FaicType(TypeName="String", Rank=0)]
        [Ixvera.Faic.Core.Attributes.Member(Name="id", BaseDataType=typeof(string))]
        virtual public string Id {
            get {
                return this.id_field;
            }
            set {
                this.id_field = value;
            }
        }
    }

    public class BitmapId
    {
        /// <summary>
        /// Defaults to 0 until set.
        /// </summary>
        private int id_field;

        public BitmapId()
        {
        }

        [Ixvera.Faic.Core.Attributes.FaicType(TypeName="Int", Rank=0)]
        [Ixvera.Faic.Core.Attributes.Member(Name="id", BaseDataType=typeof(int))]
        virtual public int Id {
            get {
                return this.id_field;
            }
            set {
                this.id_field = value;
            }
        }
    }

    /// <summary>
    /// A fresh instance holds a new BitmapId with Id 0, Type Cmyk, Compressed true and every int
    /// field at 0.
    /// </summary>
    public class BitmapInfo
    {
        private BitmapId bitmapId_field = new BitmapId();

        private int engineId_field;

        private BitmapType type_field = BitmapType.Cmyk;

        private bool compressed_field = true;

        private int sizeX_field;

        private int sizeY_field;

        private int resolutionX_field;

        private int resolutionY_field;

        private int transferSize_field;

        public BitmapInfo()
        {
        }

        [Ixvera.Faic.Core.Attributes.FaicType(TypeName="BitmapId", Rank=0)]
        [Ixvera.Faic.Core.Attributes.Member(Name="bitmapId", BaseDataType=typeof(BitmapId))]
        virtual public BitmapId BitmapId {
            get {
                return this.bitmapId_field;
            }
            set {
                this.bitmapId_field = value;
            }
        }

        [Ixvera.Faic.Core.Attributes.FaicType(TypeName="Int", Rank=0)]
        [Ixvera.Faic.Core.Attributes.Member(Name="engineId", BaseDataType=typeof(int))]
        virtual public int EngineId {
            get {
                return this.engineId_field;
            }
            set {
                this.engineId_field = value;
            }
        }

        [Ixvera.Faic.Core.Attributes.FaicType(TypeName="BitmapType", Rank=0)]
        [Ixvera.Faic.Core.Attributes.Member(Name="type", BaseDataType=typeof(BitmapType))]
        virtual public BitmapType Type {
            get {
                return this.type_field;
            }
            set {
                this.type_field = value;
            }
        }

        [Ixvera.Faic.Core.Attributes.FaicType(TypeName="Bool", Rank=0)]
        [Ixvera.Faic.Core.Attributes.Member(Name="compressed", BaseDataType=typeof(bool))]
        virtual public bool Compressed {
            get {
                return this.compressed_field;
            }
            set {
                this.compressed_field = value;
            }
        }

        [Ixvera.Faic.Core.Attributes.FaicType(TypeName="Int", Rank=0)]
        [Ixvera.Faic.Core.Attributes.Member(Name="sizeX", BaseDataType=typeof(int))]
        virtual public int SizeX {
            get {
                return this.sizeX_field;
            }
            set {
                this.sizeX_field = value;
            }
        }

        [Ixvera.Faic.Core.Attributes.FaicType(TypeName="Int", Rank=0)]
        [Ixvera.Faic.Core.Attributes.Member(Name="sizeY", BaseDataType=typeof(int))]
        virtual public int SizeY {
            get {
                return this.sizeY_field;
            }
            set {
                this.sizeY_field = value;
            }
        }

        [Ixvera.Faic.Core.Attributes.FaicType(TypeName="Int", Rank=0)]
        [Ixvera.Faic.Core.Attributes.Member(Name="resolutionX", BaseDataType=typeof(int))]
        virtual public int ResolutionX {
            get {
                return this.resolutionX_field;
            }
            set {
                this.resolutionX_field = value;
            }
        }

        [Ixvera.Faic.Core.Attributes.FaicType(TypeName="Int", Rank=0)]
        [Ixvera.Faic.Core.Attributes.Member(Name="resolutionY", BaseDataType=typeof(int))]
        virtual public int ResolutionY {
            get {
                return this.resolutionY_field;
            }
            set {
                this.resolutionY_field = value;
            }
        }

        [Ixvera.Faic.Core.Attributes.FaicType(TypeName="Int", Rank=0)]
        [Ixvera.Faic.Core.Attributes.Member(Name="transferSize", BaseDataType=typeof(int))]
        virtual public int TransferSize {
            get {
                return this.transferSize_field;
            }
            set {
                this.transferSize_field = value;
            }
        }
    }

    /// <summary>
    /// Client half of IBitmapTransferProtocol: it sends the four request signals and receives
    /// validateConnectionRequestReady and bitmapInfoData. It carries the same interface name and
    /// version string as the server class below.
    /// </summary>
    [Ixvera.Faic.Core.Attributes.Version(InterfaceName="IBitmapTransferProtocol", Version="version: 6")]
    [Ixvera.Faic.Core.Attributes.Interface(Name="IBitmapTransferProtocol", GeneratorVersion=1, MinimalEngineVersion=1)]
    abstract public class IBitmapTransferProtocolClient : Ixvera.Faic.Core.Client
    {
        [Ixvera.Faic.Core.Attributes.IncomingSignal(Name="validateConnectionRequestReady", HideDataLogging=false, BaseDataType=typeof(bool), Default="true")]
        [Ixvera.Faic.Core.Attributes.FaicType(TypeName="Bool", Rank=0)]
        public abstract void ValidateConnectionRequestReady(bool dataReceived);

        [Ixvera.Faic.Core.Attributes.IncomingSignal(Name="bitmapInfoData", HideDataLogging=false, BaseDataType=typeof(BitmapInfo))]
        [Ixvera.Faic.Core.Attributes.FaicType(TypeName="BitmapInfo", Rank=0)]
        public abstract void BitmapInfoData(BitmapInfo dataReceived);

        /// <summary>
        /// Each sender passes the signal name, the payload's type, the payload, false, and the FAIC
        /// type name; the signal names must match the IncomingSignal names on the server class.
        /// </summary>
        public virtual void ValidateConnectionRequest(RipUnitId dataToSend)
        {
            base.Send("validateConnectionRequest", typeof(RipUnitId), dataToSend, false, new string[] {
                        "RipUnitId"});
        }

        public virtual void BitmapRequest(BitmapId dataToSend)
        {
            base.Send("bitmapRequest", typeof(BitmapId), dataToSend, false, new string[] {
                        "BitmapId"});
        }

        public virtual void TransferBitmapRequest(BitmapId dataToSend)
        {
            base.Send("transferBitmapRequest", typeof(BitmapId), dataToSend, false, new string[] {
                        "BitmapId"});
        }

        public virtual void BitmapRequestReady(BitmapId dataToSend)
        {
            base.Send("bitmapRequestReady", typeof(BitmapId), dataToSend, false, new string[] {
                        "BitmapId"});
        }
    }

    /// <summary>
    /// Server half: receives the four requests, which IBitmapTransferProtocolFaicServer overrides,
    /// and sends the two replies used by the IPC-facing server.
    /// </summary>
    [Ixvera.Faic.Core.Attributes.Version(InterfaceName="IBitmapTransferProtocol", Version="version: 6")]
    [Ixvera.Faic.Core.Attributes.Interface(Name="IBitmapTransferProtocol", GeneratorVersion=1, MinimalEngineVersion=1)]
    abstract public class IBitmapTransferProtocolServer : Ixvera.Faic.Core.Server
    {
        [Ixvera.Faic.Core.Attributes.IncomingSignal(Name="validateConnectionRequest", HideDataLogging=false, BaseDataType=typeof(RipUnitId))]
        [Ixvera.Faic.Core.Attributes.FaicType(TypeName="RipUnitId", Rank=0)]
        abstract public void ValidateConnectionRequest(RipUnitId dataReceived);

        [Ixvera.Faic.Core.Attributes.IncomingSignal(Name="bitmapRequest", HideDataLogging=false, BaseDataType=typeof(BitmapId))]
        [Ixvera.Faic.Core.Attributes.FaicType(TypeName="BitmapId", Rank=0)]
        abstract public void BitmapRequest(BitmapId dataReceived);

        [Ixvera.Faic.Core.Attributes.IncomingSignal(Name="transferBitmapRequest", HideDataLogging=false, BaseDataType=typeof(BitmapId))]
        [Ixvera.Faic.Core.Attributes.FaicType(TypeName="BitmapId", Rank=0)]
        abstract public void TransferBitmapRequest(BitmapId dataReceived);

        [Ixvera.Faic.Core.Attributes.IncomingSignal(Name="bitmapRequestReady", HideDataLogging=false, BaseDataType=typeof(BitmapId))]
        [Ixvera.Faic.Core.Attributes.FaicType(TypeName="BitmapId", Rank=0)]
        abstract public void BitmapRequestReady(BitmapId dataReceived);

        /// <summary>
        /// The signal name matches the IncomingSignal declared on the client class, so this is what
        /// the client's ValidateConnectionRequestReady receives.
        /// </summary>
        public virtual void ValidateConnectionRequestReady(bool dataToSend)
        {
            base.Send("validateConnectionRequestReady", typeof(bool), dataToSend, false, new string[] {
                        "Bool"});
        }

        public virtual void BitmapInfoData(BitmapInfo dataToSend)
        {
            base.Send("bitmapInfoData", typeof(BitmapInfo), dataToSend, false, new string[] {
                        "BitmapInfo"});
        }
    }
}

internal struct Defines
{
    public const string ModuleName = "DVCPRX";
}

namespace Ixvera.Dvcprx.Faic
{

    /// <summary>
    /// Each member's EnumValue name equals its C# name; Convert maps it to the IPC enum by name.
    /// </summary>
    public enum BitmapType
    {
        [Ixvera.Faic.Core.Attributes.EnumValue(Name="Halftone")]
        Halftone,
        [Ixvera.Faic.Core.Attributes.EnumValue(Name="Gray")]
        Gray,
        [Ixvera.Faic.Core.Attributes.EnumValue(Name="Rgb")]
        Rgb,
        [Ixvera.Faic.Core.Attributes.EnumValue(Name="Cmyk")]
        Cmyk,
        [Ixvera.Faic.Core.Attributes.EnumValue(Name="Ycc")]
        Ycc,
        [Ixvera.Faic.Core.Attributes.EnumValue(Name="Ychannel")]
        Ychannel,
    }
}
