// Stand-in for the socket library ALAZ.SystemEx.NetEx.SocketsEx used by RssClientWPF: a TCP server
// host (SocketServer with named listeners) that hands each connection to a BaseSocketService and
// raises its On* members. Messages are raw TCP reads: each BeginReceive delivers one chunk of the
// bytes that arrived, with no delimiter, compression or encryption. Sends on one connection go out in
// order; OnSent is raised once a buffer is fully written.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;

namespace ALAZ.SystemEx.NetEx.SocketsEx
{
    public enum HostType
    {
        Server
    }

    public class ConnectionEventArgs : EventArgs
    {
        public ConnectionEventArgs(ISocketConnection connection)
        {
            Connection = connection;
        }

        public ISocketConnection Connection { get; }
    }

    public class MessageEventArgs : ConnectionEventArgs
    {
        public MessageEventArgs(ISocketConnection connection, byte[] buffer, bool sentByServer)
            : base(connection)
        {
            Buffer = buffer;
            SentByServer = sentByServer;
        }

        public byte[] Buffer { get; }

        // True only for messages the host sends on its own; every BeginSend of the service is false.
        public bool SentByServer { get; }
    }

    public class ExceptionEventArgs : ConnectionEventArgs
    {
        public ExceptionEventArgs(ISocketConnection connection, Exception exception)
            : base(connection)
        {
            Exception = exception;
        }

        public Exception Exception { get; }
    }

    /// <summary>Receives the events of the host's connections; override the ones needed.</summary>
    public abstract class BaseSocketService
    {
        public virtual void OnConnected(ConnectionEventArgs e) { }

        public virtual void OnSent(MessageEventArgs e) { }

        public virtual void OnReceived(MessageEventArgs e) { }

        public virtual void OnDisconnected(ConnectionEventArgs e) { }

        public virtual void OnException(ExceptionEventArgs e) { }
    }

    public interface ISocketConnection
    {
        long ConnectionId { get; }

        SocketServer Host { get; }

        SocketListener Creator { get; }

        void BeginSend(byte[] buffer);

        void BeginReceive();

        void BeginDisconnect();
    }

    /// <summary>A named listening end point of a SocketServer; the creator of its connections.</summary>
    public class SocketListener
    {
        internal SocketListener(string name, IPEndPoint localEndPoint)
        {
            Name = name;
            Listener = new TcpListener(localEndPoint);
        }

        public string Name { get; }

        internal TcpListener Listener { get; }
    }

    public class SocketServer
    {
        private readonly List<SocketListener> _listeners = new List<SocketListener>();
        private readonly ConcurrentDictionary<long, SocketConnection> _connections = new ConcurrentDictionary<long, SocketConnection>();
        private long _lastConnectionId;
        private volatile bool _running;

        public SocketServer(BaseSocketService socketService)
        {
            SocketService = socketService;
        }

        public HostType HostType => HostType.Server;

        internal BaseSocketService SocketService { get; }

        public void AddListener(string name, IPEndPoint localEndPoint)
        {
            _listeners.Add(new SocketListener(name, localEndPoint));
        }

        public void Start()
        {
            _running = true;
            foreach (SocketListener listener in _listeners)
            {
                listener.Listener.Start();
                Task.Run(() => AcceptLoop(listener));
            }
        }

        /// <summary>Stops listening and disconnects every open connection.</summary>
        public void Stop()
        {
            _running = false;
            foreach (SocketListener listener in _listeners)
            {
                listener.Listener.Stop();
            }
            foreach (SocketConnection connection in _connections.Values)
            {
                connection.BeginDisconnect();
            }
        }

        internal void Remove(SocketConnection connection)
        {
            _connections.TryRemove(connection.ConnectionId, out _);
        }

        private async Task AcceptLoop(SocketListener listener)
        {
            while (_running)
            {
                Socket socket;
                try
                {
                    socket = await listener.Listener.AcceptSocketAsync();
                }
                catch (Exception) when (!_running)
                {
                    return;
                }
                catch (SocketException)
                {
                    continue;
                }

                socket.NoDelay = true;
                var connection = new SocketConnection(this, listener, socket, Interlocked.Increment(ref _lastConnectionId));
                _connections[connection.ConnectionId] = connection;
                connection.Raise(s => s.OnConnected(new ConnectionEventArgs(connection)));
            }
        }
    }

    internal sealed class SocketConnection : ISocketConnection
    {
        // The most bytes one OnReceived delivers.
        private const int MessageBufferSize = 65536;

        private readonly Socket _socket;
        private readonly byte[] _receiveBuffer;
        private readonly Queue<byte[]> _sendQueue = new Queue<byte[]>();
        private bool _sending;
        private int _receiving;
        private int _disconnected;

        public SocketConnection(SocketServer host, SocketListener creator, Socket socket, long connectionId)
        {
            Host = host;
            Creator = creator;
            _socket = socket;
            ConnectionId = connectionId;
            _receiveBuffer = new byte[MessageBufferSize];
        }

        public long ConnectionId { get; }

        public SocketServer Host { get; }

        public SocketListener Creator { get; }

        public void BeginSend(byte[] buffer)
        {
            lock (_sendQueue)
            {
                if (_disconnected != 0)
                {
                    return;
                }
                _sendQueue.Enqueue(buffer);
                if (_sending)
                {
                    return;
                }
                _sending = true;
            }
            SendNext();
        }

        // One read at a time: a call while a read is pending adds nothing.
        public void BeginReceive()
        {
            if (_disconnected != 0 || Interlocked.Exchange(ref _receiving, 1) == 1)
            {
                return;
            }
            try
            {
                _socket.BeginReceive(_receiveBuffer, 0, _receiveBuffer.Length, SocketFlags.None, ReceiveCallback, null);
            }
            catch (Exception ex)
            {
                Volatile.Write(ref _receiving, 0);
                Fail(ex);
            }
        }

        public void BeginDisconnect()
        {
            if (Interlocked.Exchange(ref _disconnected, 1) == 1)
            {
                return;
            }
            try
            {
                _socket.Shutdown(SocketShutdown.Both);
            }
            catch (SocketException)
            {
            }
            _socket.Close();
            Host.Remove(this);
            Task.Run(() => Raise(s => s.OnDisconnected(new ConnectionEventArgs(this))));
        }

        // Calls the service; an exception it throws is reported through OnException.
        internal void Raise(Action<BaseSocketService> handler)
        {
            try
            {
                handler(Host.SocketService);
            }
            catch (Exception ex)
            {
                Fail(ex);
            }
        }

        private void ReceiveCallback(IAsyncResult ar)
        {
            int count;
            try
            {
                count = _socket.EndReceive(ar);
            }
            catch (Exception ex)
            {
                Volatile.Write(ref _receiving, 0);
                Fail(ex);
                return;
            }
            Volatile.Write(ref _receiving, 0);

            if (count == 0)
            {
                BeginDisconnect();
                return;
            }

            var message = new byte[count];
            Buffer.BlockCopy(_receiveBuffer, 0, message, 0, count);
            Raise(s => s.OnReceived(new MessageEventArgs(this, message, false)));
        }

        private void SendNext()
        {
            byte[] buffer;
            lock (_sendQueue)
            {
                if (_sendQueue.Count == 0 || _disconnected != 0)
                {
                    _sending = false;
                    return;
                }
                buffer = _sendQueue.Dequeue();
            }
            Send(buffer, 0);
        }

        private void Send(byte[] buffer, int offset)
        {
            try
            {
                _socket.BeginSend(buffer, offset, buffer.Length - offset, SocketFlags.None, ar => SendCallback(ar, buffer, offset), null);
            }
            catch (Exception ex)
            {
                Fail(ex);
            }
        }

        private void SendCallback(IAsyncResult ar, byte[] buffer, int offset)
        {
            try
            {
                offset += _socket.EndSend(ar);
            }
            catch (Exception ex)
            {
                Fail(ex);
                return;
            }

            if (offset < buffer.Length)
            {
                Send(buffer, offset);
                return;
            }
            Raise(s => s.OnSent(new MessageEventArgs(this, buffer, false)));
            SendNext();
        }

        // Errors after the connection was closed are the closing itself and are not reported.
        private void Fail(Exception ex)
        {
            if (_disconnected != 0)
            {
                return;
            }
            try
            {
                Host.SocketService.OnException(new ExceptionEventArgs(this, ex));
            }
            catch (Exception)
            {
            }
        }
    }
}
