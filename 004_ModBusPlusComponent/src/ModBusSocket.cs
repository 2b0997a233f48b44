/*
 * Sends the same RTU frames as ModBusSerial, CRC included, over a TCP connection to IPAddress
 * instead of a serial line. Open connects with a two-second wait and ignores the serial
 * parameters. Close discards the socket and creates a fresh one, so Open can be called again. Each
 * SendFc method builds its frame, sends it, collects the fixed-size reply with GetResponse and
 * checks it with CheckResponse, reporting through Status and its bool result; only a good read
 * updates ResponseCount and resets NoAnswerCount.
 */
using System;
using System.IO.Ports;
using System.Net;
using System.Net.Sockets;

namespace ModBusPlusComponent
{
    public class ModBusSocket : IModBus
    {
        /// <summary>
        /// The endpoint used by the next Open; changing it does not affect a connection already
        /// made.
        /// </summary>
        public IPEndPoint IPAddress { get; set; }
        
        private Socket _socket;

        public ModBusSocket(IPEndPoint endPoint)
        {
            _socket = CreateSocket();
            IPAddress = endPoint;
        }

        /// <summary>
        /// Virtual, so a derived class can supply a differently configured socket; Close calls it
        /// too. A receive waits at most 5000 ms and a send 3000 ms, after which a SocketException
        /// ends the request.
        /// </summary>
        protected virtual Socket CreateSocket()
        {
            return new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp)
            {
                ReceiveTimeout = 5000,
                SendTimeout = 3000
            };
        }

        public bool IsOpen
        {
            get
            {
                return _socket.Connected;
            }
        }

        public int NoAnswerCount
        {
            get; set;
        }

        public int ResponseCount
        {
            get; set;
        }

        public string Status
        {
            get; private set;
        }

        public void Close()
        {
            _socket.Close();
            // socket resources isn't retrieved when closed, have to create a new one
            _socket = CreateSocket();
        }

        public bool Open(string portName, int baudRate, int databits, Parity parity, StopBits stopBits)
        {
            try
            {
                _socket.SetSocketOption( SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true );
                IAsyncResult connectResult = _socket.BeginConnect(IPAddress, null, null);
                // Waits up to 2000 ms; success is decided by the socket's Connected flag, not by
                // the wait's result.
                connectResult.AsyncWaitHandle.WaitOne(2000, true);
                if(_socket.Connected)
                {
                    _socket.EndConnect(connectResult);
                }
                else
                {
                    // A failed attempt still replaces the socket, so the next Open starts on a
                    // fresh one; the exception thrown next is caught below and ends up in Status.
                    Close();
                    throw new Exception($"Failed to connect to remote address {IPAddress}");
                }
                
            }
            catch (Exception e)
            {
                Status = "Ошибка соединения: " + e.Message;
                return false;
            }
            Status = "Подключено успешно";
            return true;
        }

        public  bool SendFc16(byte address, ushort start, ushort registers, short[] values)
        {
            if (!IsOpen)
            {
                Status = "Последовательный порт не открыт";
                return false;
            }
            

            // Same layout as ModBusSerial: 9 + 2n bytes for n registers, and an 8-byte echo reply.
            byte[] message = new byte[9 + 2 * registers];
            byte[] response = new byte[8];

            message[6] = (byte)(registers * 2);
            for (int i = 0; i < registers; i++)
            {
                message[7 + 2 * i] = (byte)(values[i] >> 8);
                message[8 + 2 * i] = (byte)(values[i]);
            }

            BuildMessage(address, 0x10, start, registers, ref message);

            try
            {

                _socket.Send(message, 0, message.Length, SocketFlags.None);
                GetResponse(ref response);

            }
            catch (Exception e)
            {
                Status = "Ошибка записи: " + e.Message;
                return false;
            }

            // Write replies are checked by CRC only; a device exception reply with a good CRC has
            // already thrown in GetResponse and is reported by the catch above.
            if (!CheckResponse(response))
            {
                Status = "Ошибка CRC";
                return false;
            }

            Status = "Write successful";
            return true;
        }

        public  bool SendFc6(byte address, ushort start, ushort value)
        {
            if (!IsOpen)
            {
                Status = "Сокет не открыт";
                return false;
            }

            byte[] message = new byte[8];
            byte[] response = new byte[8];

            message[4] = (byte)(value >> 8);
            message[5] = (byte)value;

            BuildMessage(address, 0x06, start, 0, ref message);

            try
            {

                _socket.Send(message, 0, message.Length, SocketFlags.None);
                GetResponse(ref response);

            }
            catch (Exception e)
            {
                Status = "Ошибка запроса: " + e.Message;
                return false;
            }

            if (CheckResponse(response))
            {
                Status = "Write successful";
                return true;
            }

            Status = "CRC error";
            return false;
        }

        public bool SendFc3(byte address, ushort start, ushort registers, ref short[] values)
        {
            if (!IsOpen)
            {
                Status = "Сокет не открыт";
                return false;
            }
            

            byte[] message = new byte[8];
            // 5 + 2n reply bytes; GetResponse shrinks this array to 5 for a device exception
            // reply, since it is passed by ref.
            byte[] response = new byte[5+2*registers];

            BuildMessage(address, 0x03, start, registers, ref message);

            try
            {

                _socket.Send(message, 0, message.Length, SocketFlags.None);
                GetResponse(ref response);

            }
            catch (Exception e)
            {
                Status = "Ошибка запроса: " + e.Message;
                return false;
            }

            if (CheckResponse(response))
            {
                // Same big-endian decoding as ModBusSerial; the loop bound follows from the reply
                // length, that is, from the requested count.
                for (int i = 0; i < (response.Length - 5) / 2; i++)
                {
                    values[i] = response[2 * i + 3];
                    values[i] <<= 8;
                    values[i] += response[2 * i + 4];
                }
                ResponseCount++;
                // A success clears the no-answer count that ModBusReadError raises on failures.
                NoAnswerCount = 0;
                Status = "Read successful";
                return true;
            }
            else
            {
                Status = "CRC error";
                return false;
            }
        }

        private  void GetResponse(ref byte[] response)
        {
            // TCP may deliver the reply in pieces, so receiving goes on until the buffer is full. A
            // receive timeout raises SocketException, which the callers catch.
            for (int read = 0; read < response.Length;)
            {
                int received = _socket.Receive(response, read, response.Length - read, SocketFlags.None);
                // Zero means the device closed the connection.
                if (received == 0) throw new SocketException((int)SocketError.ConnectionReset);
                read += received;
                // A device exception reply (function code with the high bit set) is 5 bytes:
                // address, function, exception code and CRC. With a good CRC its code is reported;
                // with a bad one the caller's CRC check fails on these 5 bytes.
                if (read >= 5 && (response[1] & 0x80) != 0)
                {
                    // Because response is passed by ref, the caller's array becomes this 5-byte
                    // one, so its CRC check sees only the exception reply.
                    Array.Resize(ref response, 5);
                    if (CheckResponse(response)) throw new Exception($"исключение устройства {response[2]}");
                }
            }
        }

        public bool Read(byte slaveId, ushort start, ushort count, ref short[] ret)
        {
            return this.SendFc3(slaveId, start, count, ref ret);
        }
        
        public bool Write(byte slaveId, ushort address, short value)
        {
            return this.SendFc6(slaveId, address, (ushort)value);
        }

        public bool Write(byte slaveId, ushort start, short[] values)
        {
            return this.SendFc16(slaveId, start, (ushort)values.Length, values);
        }

        /// <summary>
        /// Same framing as ModBusSerial.BuildMessage; function 6 passes 0 registers, so bytes 4 and
        /// 5 keep the value.
        /// </summary>
        private void BuildMessage(byte address, byte type, ushort start, ushort registers, ref byte[] message)
        {
            //Array to receive CRC bytes:  
            byte[] CRC = new byte[2];

            message[0] = address;
            message[1] = type;
            message[2] = (byte)(start >> 8);
            message[3] = (byte)start;
            if (registers > 0)
            {
                message[4] = (byte)(registers >> 8);
                message[5] = (byte)registers;
            }

            GetCRC(message, ref CRC);
            message[message.Length - 2] = CRC[0];
            message[message.Length - 1] = CRC[1];
        }

        //https://ctlsys.com/support/how_to_compute_the_modbus_rtu_message_crc/
        private void GetCRC(byte[] message, ref byte[] CRC)
        {
            //Function to calculate CRC  
            ushort CRCFull = 0xFFFF;


            // The CRC covers every byte except the last two, which are where it is stored or
            // compared.
            for (int i = 0; i < (message.Length) - 2; i++)
            {
                CRCFull = (ushort)(CRCFull ^ message[i]);

                for (int j = 0; j < 8; j++)
                {
                    ushort CRCLSB = (ushort)(CRCFull & 0x0001);
                    CRCFull = (ushort)((CRCFull >> 1) & 0x7FFF);

                    if (CRCLSB == 1)
                        CRCFull = (ushort)(CRCFull ^ 0xA001);
                }
            }
            CRC[1] = (byte)((CRCFull >> 8) & 0xFF);
            CRC[0] = (byte)(CRCFull & 0xFF);
        }

        /// <summary>
        /// True when the CRC of all but the last two bytes equals those two bytes, low byte first.
        /// </summary>
        private bool CheckResponse(byte[] response)
        {
            byte[] CRC = new byte[2];

            GetCRC(response, ref CRC);

            return CRC[0] == response[response.Length - 2] && CRC[1] == response[response.Length - 1];
        }
    }
}
