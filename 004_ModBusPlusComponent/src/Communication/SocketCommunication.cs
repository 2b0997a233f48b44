/*
 * Carries the same byte link over a TCP stream socket. The constructor writes the port into the
 * given IPEndPoint object itself, so the caller's endpoint changes too. Open connects to that
 * endpoint, and Close lets the same instance connect again.
 */
using System;
using System.Net;
using System.Net.Sockets;

namespace ModBusPlusComponent.Communication
{
    public class SocketCommunication : ICommunication
    {
        private Socket _socket;
        private IPEndPoint _endpoint;

        public Socket Socket => _socket;
        public SocketCommunication(IPEndPoint endPoint, int port)
        {
            _socket = new Socket(
                AddressFamily.InterNetwork,
                SocketType.Stream,
                ProtocolType.Tcp);
            _endpoint = endPoint;
            _endpoint.Port = port;
        }

        /// <summary>
        /// Connected reports the state as of the last socket operation, not a live check of the
        /// peer.
        /// </summary>
        public bool IsOpen => _socket.Connected;

        /// <summary>
        /// A socket has no buffers to drop here, so this does nothing.
        /// </summary>
        public void Clear()
        {

        }

        public void Close()
        {
            _socket.Close();
            // A closed Socket cannot connect again, so a fresh one replaces it for the next Open.
            _socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
        }

        public void Open()
        {
            _socket.Connect(_endpoint);
        }

        public byte[] Receive(int size)
        {
            var result = new byte[size];
            var received = 0;
            // A stream socket may return fewer bytes than asked. For size 8, a first read of 5
            // makes the next call ask for 3 bytes at offset 5.
            while (received < size)
            {
                var read = _socket.Receive(result, received, size - received, SocketFlags.None);
                // A zero return means the peer closed the connection, and without this check the
                // loop would never end.
                if (read <= 0)
                    throw new Exception("Received less bytes than expected");
                received += read;
            }

            return result;
        }

        public void Send(byte[] data)
        {
            _socket.Send(data);
        }
    }
}
