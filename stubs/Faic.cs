// Stand-in for the FAIC messaging framework (Ixvera.Faic.Core), which can't be had here: a small
// working replacement with only what the DVCPRX adapter and its remote peer use. The topology file
// gives each peer's UDP port on the loopback address. A Client and a Server of one interface talk
// to each other: bind requests and signals travel as XML datagrams, named by the Interface,
// IncomingSignal, Member and EnumValue attributes.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using System.Xml.Linq;
using Ixvera.Faic.Core.Attributes;
using Ixvera.Faic.Core.Encoding;
using Ixvera.Faic.Core.Exceptions;
using Ixvera.Faic.Core.Logging;

namespace Ixvera.Faic.Core
{
    /// <summary>
    /// Connects named endpoints across processes over UDP datagrams on the loopback address.
    /// Initialize has to run before any Client or Server is constructed: it reads the peers from
    /// the topology file, opens the local peer's port, starts a background receiving thread, and
    /// drops every endpoint registered before it. Each endpoint registers under its role and
    /// [Interface] name, and incoming messages are routed by the "to" and "interface" attributes. A
    /// bind request carries the endpoint's [Version] values; the receiver checks them, answers,
    /// records the sender as bound and calls BoundTo, and the requester does the same when the
    /// answer arrives. Signals are encoded by reflection over [Member] and [EnumValue] attributes,
    /// sent to each bound peer, and passed to the method whose [IncomingSignal] name matches;
    /// failures go to the exception handler.
    /// </summary>
    public interface IVersion
    {
        string Version { get; }
    }

    /// <summary>
    /// A peer of the topology.
    /// </summary>
    public class Peer
    {
        public string Name;

        public int Port;

        public override string ToString()
        {
            return Name;
        }
    }

    /// <summary>
    /// What Client and Server share: registration under the [Interface] name, the peers bound to,
    /// and Send. A Client's messages go to the Server of its interface on the other peer, and the
    /// other way round.
    /// </summary>
    public abstract class Endpoint
    {
        internal readonly string InterfaceName;

        internal readonly string Role;

        internal readonly string OtherRole;

        internal readonly HashSet<string> BoundPeers = new HashSet<string>();

        internal Endpoint(string role, string otherRole)
        {
            InterfaceName = GetType().GetCustomAttribute<InterfaceAttribute>().Name;
            Role = role;
            OtherRole = otherRole;
            Faic.Instance.Register(this);
        }

        public abstract void BoundTo(string otherPeer);

        public abstract void UnboundFrom(string otherPeer);

        /// <summary>
        /// Asks the other peer to bind; BoundTo follows when it answers. Throws for a peer that the
        /// topology does not list.
        /// </summary>
        public void BindTo(string otherPeer)
        {
            Faic.Instance.SendBinding(this, otherPeer, "bind");
        }

        public void UnbindFrom(string otherPeer)
        {
            Faic.Instance.SendBinding(this, otherPeer, "unbind");
        }

        protected void Send(string signal, Type type, object data, bool hideDataLogging, string[] typeNames)
        {
            Faic.Instance.SendSignal(this, signal, type, data, hideDataLogging);
        }
    }

    public abstract class Client : Endpoint
    {
        protected Client() : base("Client", "Server")
        {
        }
    }

    public abstract class Server : Endpoint
    {
        protected Server() : base("Server", "Client")
        {
        }
    }

    public class Faic
    {
        public static readonly Faic Instance = new Faic();

        private readonly object mLock = new object();

        private Dictionary<string, Peer> mPeers = new Dictionary<string, Peer>();

        private Dictionary<string, Endpoint> mEndpoints = new Dictionary<string, Endpoint>();

        private Peer mLocalPeer;

        private UdpClient mSocket;

        private ILogger mLogger;

        private IExceptionHandler mExceptionHandler;

        public bool LogDebugLevel { get; set; }

        /// <summary>
        /// Starts afresh as the given peer of the topology file: the registered objects are
        /// dropped, and the peer's port is opened and received on in the background. The settings
        /// argument is not used by this stand-in.
        /// </summary>
        public void Initialize(string peerName, string topologyFile, object settings, ILogger logger, IExceptionHandler exceptionHandler)
        {
            Dictionary<string, Peer> peers = XDocument.Load(topologyFile).Root.Elements("peer")
                .Select(peer => new Peer { Name = (string)peer.Attribute("name"), Port = (int)peer.Attribute("port") })
                .ToDictionary(peer => peer.Name);
            if (!peers.ContainsKey(peerName))
            {
                throw new ArgumentException("Peer '" + peerName + "' is not in topology file '" + topologyFile + "'");
            }
            UdpClient socket;
            lock (mLock)
            {
                if (mSocket != null)
                {
                    mSocket.Dispose();
                    mSocket = null;
                }
                mSocket = socket = new UdpClient(new IPEndPoint(IPAddress.Loopback, peers[peerName].Port));
                mPeers = peers;
                mLocalPeer = peers[peerName];
                mEndpoints = new Dictionary<string, Endpoint>();
                mLogger = logger;
                mExceptionHandler = exceptionHandler;
            }
            new Thread(() => Receive(socket)) { IsBackground = true }.Start();
        }

        internal void Register(Endpoint endpoint)
        {
            lock (mLock)
            {
                mEndpoints[endpoint.Role + "/" + endpoint.InterfaceName] = endpoint;
            }
        }

        internal void SendBinding(Endpoint endpoint, string otherPeer, string kind)
        {
            Transmit(otherPeer, Message(endpoint, kind, Versions(endpoint).Select(version => new XElement("version", version.Version))));
        }

        /// <summary>
        /// Sends the signal to every peer the endpoint is bound to. With none, the exception
        /// handler decides whether that throws.
        /// </summary>
        internal void SendSignal(Endpoint endpoint, string signal, Type type, object data, bool hideDataLogging)
        {
            XElement encoded = Encode("data", type, data);
            string[] peers;
            lock (endpoint.BoundPeers)
            {
                peers = endpoint.BoundPeers.ToArray();
            }
            if (peers.Length == 0)
            {
                mExceptionHandler.NoRemotePeerForSignal(mLocalPeer, signal, out bool throwException);
                if (throwException)
                {
                    throw new InvalidOperationException("No remote peer bound for signal '" + signal + "'");
                }
                return;
            }
            LogDebug(endpoint, "Sending {0} to {1}: {2}", signal, string.Join(", ", peers), Shown(encoded, hideDataLogging));
            XElement message = Message(endpoint, "signal", new XAttribute("name", signal), encoded);
            foreach (string peer in peers)
            {
                Transmit(peer, message);
            }
        }

        private XElement Message(Endpoint endpoint, string kind, params object[] content)
        {
            return new XElement(kind, new XAttribute("interface", endpoint.InterfaceName), new XAttribute("to", endpoint.OtherRole),
                                new XAttribute("from", mLocalPeer.Name), content);
        }

        private void Transmit(string peerName, XElement message)
        {
            byte[] datagram = System.Text.Encoding.UTF8.GetBytes(message.ToString(SaveOptions.DisableFormatting));
            lock (mLock)
            {
                if (!mPeers.TryGetValue(peerName, out Peer peer))
                {
                    throw new ArgumentException("Peer '" + peerName + "' is not in the topology");
                }
                mSocket.Send(datagram, datagram.Length, new IPEndPoint(IPAddress.Loopback, peer.Port));
            }
        }

        private string TransportId
        {
            get
            {
                return "udp:" + mLocalPeer.Port;
            }
        }

        /// <summary>
        /// Goes on after each message and each error, until a later Initialize closes the socket.
        /// What Dispatch does not report itself, a failed receive or answer, is a transport error.
        /// </summary>
        private void Receive(UdpClient socket)
        {
            while (true)
            {
                try
                {
                    IPEndPoint sender = null;
                    Dispatch(socket.Receive(ref sender));
                }
                catch (Exception ex)
                {
                    if (socket != mSocket)
                    {
                        return;
                    }
                    mExceptionHandler.TransportException(TransportId, ex);
                }
            }
        }

        private void Dispatch(byte[] datagram)
        {
            XElement message;
            try
            {
                message = XElement.Parse(System.Text.Encoding.UTF8.GetString(datagram));
            }
            catch (Exception ex)
            {
                mExceptionHandler.DecodeException(new DecodeException("Undecodable message", ex));
                return;
            }
            string interfaceName = (string)message.Attribute("interface");
            string from = (string)message.Attribute("from");
            Endpoint endpoint;
            lock (mLock)
            {
                mEndpoints.TryGetValue((string)message.Attribute("to") + "/" + interfaceName, out endpoint);
            }
            if (endpoint == null)
            {
                mExceptionHandler.MessageForUnregisteredInterface(TransportId, interfaceName);
            }
            else if (message.Name == "signal")
            {
                ReceiveSignal(endpoint, from, message);
            }
            else
            {
                ReceiveBinding(endpoint, from, message);
            }
        }

        private void ReceiveSignal(Endpoint endpoint, string from, XElement message)
        {
            string signal = (string)message.Attribute("name");
            MethodInfo method = endpoint.GetType().GetMethods().FirstOrDefault(candidate => candidate.GetCustomAttribute<IncomingSignalAttribute>()?.Name == signal);
            IncomingSignalAttribute incoming = method?.GetCustomAttribute<IncomingSignalAttribute>();
            object data;
            try
            {
                data = Decode(message.Element("data"), incoming.BaseDataType);
            }
            catch (Exception ex)
            {
                mExceptionHandler.DecodeException(new DecodeException("Undecodable signal '" + signal + "' from '" + from + "'", ex));
                return;
            }
            LogDebug(endpoint, "Received {0} from {1}: {2}", signal, from, Shown(message.Element("data"), incoming.HideDataLogging));
            Handle(() => method.Invoke(endpoint, new[] { data }));
        }

        /// <summary>
        /// A request is answered first, so that the requester is bound before anything that this
        /// side's BoundTo sends reaches it.
        /// </summary>
        private void ReceiveBinding(Endpoint endpoint, string from, XElement message)
        {
            bool bind = message.Name == "bind";
            if (message.Attribute("answer") == null)
            {
                if (bind && !VersionAccepted(endpoint, from, message))
                {
                    return;
                }
                Transmit(from, Message(endpoint, message.Name.LocalName, new XAttribute("answer", true)));
            }
            lock (endpoint.BoundPeers)
            {
                if (bind)
                {
                    endpoint.BoundPeers.Add(from);
                }
                else
                {
                    endpoint.BoundPeers.Remove(from);
                }
            }
            Handle(() => { if (bind) endpoint.BoundTo(from); else endpoint.UnboundFrom(from); });
        }

        private bool VersionAccepted(Endpoint endpoint, string from, XElement message)
        {
            IVersion[] local = Versions(endpoint);
            IVersion[] remote = message.Elements("version").Select(version => new VersionAttribute { InterfaceName = endpoint.InterfaceName, Version = version.Value }).ToArray();
            bool allowed = local.Select(version => version.Version).SequenceEqual(remote.Select(version => version.Version));
            if (!allowed)
            {
                mExceptionHandler.VersionMismatch(endpoint.InterfaceName, from, local, remote, out allowed);
            }
            if (!allowed)
            {
                mLogger.Log(Level.Error, endpoint.InterfaceName, "Binding from {0} refused: version mismatch", from);
            }
            return allowed;
        }

        private void Handle(Action handler)
        {
            try
            {
                handler();
            }
            catch (Exception ex)
            {
                mExceptionHandler.HandlerException(mLocalPeer, ex is TargetInvocationException ? ex.InnerException : ex);
            }
        }

        private void LogDebug(Endpoint endpoint, string message, params object[] parameters)
        {
            if (LogDebugLevel)
            {
                mLogger.Log(Level.DebugLevel, endpoint.InterfaceName, message, parameters);
            }
        }

        private static string Shown(XElement data, bool hideDataLogging)
        {
            return hideDataLogging ? "(hidden)" : data.ToString(SaveOptions.DisableFormatting);
        }

        private static IVersion[] Versions(Endpoint endpoint)
        {
            return endpoint.GetType().GetCustomAttributes<VersionAttribute>().ToArray();
        }

        private static IEnumerable<(PropertyInfo Property, MemberAttribute Member)> Members(Type type)
        {
            return type.GetProperties().Select(property => (property, property.GetCustomAttribute<MemberAttribute>())).Where(pair => pair.Item2 != null);
        }

        private static XElement Encode(string name, Type type, object value)
        {
            if (type.IsEnum)
            {
                return new XElement(name, type.GetField(value.ToString()).GetCustomAttribute<EnumValueAttribute>().Name);
            }
            if (type == typeof(string) || type.IsPrimitive)
            {
                return new XElement(name, value);
            }
            return new XElement(name, Members(type).Select(pair => Encode(pair.Member.Name, pair.Member.BaseDataType, pair.Property.GetValue(value))));
        }

        private static object Decode(XElement element, Type type)
        {
            if (type.IsEnum)
            {
                return type.GetFields(BindingFlags.Public | BindingFlags.Static)
                    .Single(field => field.GetCustomAttribute<EnumValueAttribute>().Name == element.Value).GetValue(null);
            }
            if (type == typeof(string) || type.IsPrimitive)
            {
                return System.Convert.ChangeType(element.Value, type, CultureInfo.InvariantCulture);
            }
            object value = Activator.CreateInstance(type);
            foreach ((PropertyInfo property, MemberAttribute member) in Members(type))
            {
                property.SetValue(value, Decode(element.Element(member.Name), member.BaseDataType));
            }
            return value;
        }
    }
}

namespace Ixvera.Faic.Core.Attributes
{
    public class InterfaceAttribute : Attribute
    {
        public string Name { get; set; }

        public int GeneratorVersion { get; set; }

        public int MinimalEngineVersion { get; set; }
    }

    public class VersionAttribute : Attribute, IVersion
    {
        public string InterfaceName { get; set; }

        public string Version { get; set; }
    }

    public class IncomingSignalAttribute : Attribute
    {
        public string Name { get; set; }

        public bool HideDataLogging { get; set; }

        public Type BaseDataType { get; set; }

        public string Default { get; set; }
    }

    public class FaicTypeAttribute : Attribute
    {
        public string TypeName { get; set; }

        public int Rank { get; set; }
    }

    public class MemberAttribute : Attribute
    {
        public string Name { get; set; }

        public Type BaseDataType { get; set; }
    }

    public class EnumValueAttribute : Attribute
    {
        public string Name { get; set; }
    }
}

namespace Ixvera.Faic.Core.Encoding
{
    public class DecodeException : Exception
    {
        public DecodeException(string message, Exception cause) : base(message, cause)
        {
        }
    }
}

namespace Ixvera.Faic.Core.Exceptions
{
    /// <summary>
    /// Told of what goes wrong in the framework; the framework goes on after each call.
    /// </summary>
    public interface IExceptionHandler
    {
        void DecodeException(DecodeException ex);

        void HandlerException(Peer localPeer, Exception ex);

        void MessageForUnregisteredInterface(string transportId, string interfaceName);

        void NoRemotePeerForSignal(Peer localPeer, string signalName, out bool throwException);

        void TransportException(string transportId, Exception ex);

        void VersionMismatch(string interfaceName, string remotePeer, IEnumerable<IVersion> localVersion, IEnumerable<IVersion> remoteVersion, out bool connectionAllowed);
    }
}

namespace Ixvera.Faic.Core.Logging
{
    public enum Level
    {
        Fatal,
        Error,
        Warning,
        DebugLevel,
    }

    public interface ILogger
    {
        void Log(Level level, string interfaceName, string message, params object[] parameters);
    }
}
