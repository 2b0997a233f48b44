/*
 * Carries the byte link over a serial port. Port exposes the underlying SerialPort so that its
 * settings can be changed before Open.
 */
using System.IO.Ports;

namespace ModBusPlusComponent.Communication
{
    public class SerialCommunication : ICommunication
    {
        private readonly SerialPort _serialPort;

        public SerialPort Port => _serialPort;

        public SerialCommunication()
        {
            _serialPort = new SerialPort();
        }

        public bool IsOpen => _serialPort.IsOpen;

        /// <summary>
        /// Dropping both buffers keeps leftover bytes from an earlier exchange out of the next
        /// reply.
        /// </summary>
        public void Clear()
        {
            _serialPort.DiscardInBuffer();
            _serialPort.DiscardOutBuffer();
        }

        public void Close()
        {
            _serialPort.Close();
        }

        public void Open()
        {
            _serialPort.Open();
        }

        public byte[] Receive(int size)
        {
            var result = new byte[size];

            // Reads one byte at a time until size bytes arrive. Each ReadByte blocks until data
            // comes or the port's read timeout throws.
            for (var i = 0; i < size; i++)
            {
                result[i] = (byte)_serialPort.ReadByte();
            }

            return result;
        }

        public void Send(byte[] data)
        {
            _serialPort.Write(data, 0, data.Length);
        }
    }
}
