/*
 * Speaks Modbus RTU over a SerialPort, using function 3 to read holding registers, 6 to write one
 * and 16 to write several. Each SendFc method checks that the port is open, discards buffered
 * bytes, builds a frame with BuildMessage (which appends the CRC from GetCRC), writes it, reads a
 * reply of the exact expected length and then checks the CRC. Results come back as a bool with the
 * reason in Status. Only a good read increments the response counter and resets the no-answer
 * counter.
 */
using System;
using System.IO.Ports;
using System.Net.Sockets;

namespace ModBusPlusComponent
{
    /// <summary>
    /// A generic modbus interface. Sends FC16 or FC3 functions
    /// </summary>
    public class ModBusSerial : IModBus
    {

        /// <summary>
        /// These public fields back Status, NoAnswerCount and ResponseCount, so they can also be
        /// changed directly.
        /// </summary>
        public string modbusStatus;

        public int no_answ_cnt;
        public int respCount;

        private SerialPort sp = new SerialPort();

        public ModBusSerial()
        {
        }

        ~ModBusSerial()
        {
        }

        public bool IsOpen
        {
            get
            {
                return sp.IsOpen;
            }
        }


        /// <summary>
        /// The SerialPort used for every request; Open overwrites its name, baud rate, data bits,
        /// parity and stop bits.
        /// </summary>
        public System.IO.Ports.SerialPort Serial
        {
            get { return sp; }
        }

        public int NoAnswerCount { get { return no_answ_cnt; } set { no_answ_cnt = value; } }
        public int ResponseCount { get { return respCount; } set { respCount = value; } }

        public string Status { get { return modbusStatus; } }

        public bool Open(string portName, int baudRate, int databits, Parity parity, StopBits stopBits)
        {
            // A port that is already open is not reconfigured; the call fails with a status
            // message.
            if (sp.IsOpen)
            {
                modbusStatus = portName + " already opened";
                return false;
            }

            sp.PortName = portName;
            sp.BaudRate = baudRate;
            sp.DataBits = databits;
            sp.Parity = parity;
            sp.StopBits = stopBits;
            try
            {
                sp.Open();
            }
            catch (Exception e)
            {
                modbusStatus = "Ошибка открытия " + portName + ": " + e.Message;
                return false;
            }

            modbusStatus = portName + " opened successfully";
            return true;
        }

        public bool Close()
        {
            // Closing a port that is not open counts as a failure, but the explicit IModBus.Close
            // below discards that result.
            if (!sp.IsOpen)
            {
                modbusStatus = sp.PortName + " не открыт";
                return false;
            }

            try
            {
                sp.Close();
            }
            catch (Exception e)
            {
                modbusStatus = "Ошибка закрытия " + sp.PortName + ": " + e.Message;
                return false;
            }
            modbusStatus = sp.PortName + " closed successfully";
            return true;

        }

        /// <summary>
        /// Standard Modbus RTU CRC-16: start at 0xFFFF, XOR each byte in, then shift right eight
        /// times, XORing 0xA001 whenever a 1 bit falls off the bottom.
        /// </summary>
        private void GetCRC(byte[] message, ref byte[] CRC)
        {
            //Function to calculate CRC  
            ushort CRCFull = 0xFFFF;
            

            // The last two bytes are skipped because they hold the CRC, so the same routine serves
            // both to build frames and to check replies.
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
            // Stored low byte first, the order in which RTU frames carry the CRC.
            CRC[1] = (byte)((CRCFull >> 8) & 0xFF);
            CRC[0] = (byte)(CRCFull & 0xFF);
        }

        /// <summary>
        /// Fills the common header: slave address, function code, start address high byte then low,
        /// and the register count when registers is nonzero, then the CRC in the last two bytes.
        /// Data bytes must already be in place, because the CRC covers them.
        /// </summary>
        private void BuildMessage(byte address, byte type, ushort start, ushort registers, ref byte[] message)
        {
            //Array to receive CRC bytes:  
            byte[] CRC = new byte[2];

            message[0] = address;
            message[1] = type;
            message[2] = (byte)(start >> 8);
            message[3] = (byte)start;
            // Function 6 passes 0, so the value already placed in bytes 4 and 5 is not overwritten
            // by a count.
            if (registers>0)
            {
                message[4] = (byte)(registers >> 8);
                message[5] = (byte)registers;
            }

            GetCRC(message, ref CRC);
            message[message.Length - 2] = CRC[0];
            message[message.Length - 1] = CRC[1];
        }

        private bool CheckCRC(byte[] response)
        {
            byte[] CRC = new byte[2];
            GetCRC(response, ref CRC);
            return (CRC[0] == response[response.Length - 2] && CRC[1] == response[response.Length - 1]);
        }

        private bool CheckResponseCode(byte[] response, byte controlCode)
        {
            // The reply must echo the request's function code; a device exception reply sets the
            // high bit of that byte and so fails this check.
            return (response.Length>2 && response[1] == controlCode);
        }

        private void GetResponse(ref byte[] response)
        {
            // Reads exactly response.Length bytes one at a time; a timeout or port error thrown by
            // ReadByte reaches the SendFc caller, which catches it.
            for (int i = 0; i < response.Length; i++)
            {
                response[i] = (byte)sp.ReadByte();
            }
        }

        public bool SendFc16(byte address, ushort start, ushort registers, short[] values)
        {
            //Ensure port is open:  
            if (!sp.IsOpen)
            {
                modbusStatus = "Последовательный порт не открыт";
                return false;
            }
            // Dropping leftover bytes keeps a late reply to an earlier request from being read as
            // the reply to this one.
            sp.DiscardOutBuffer();
            sp.DiscardInBuffer();

            // Frame size is 7 header bytes (address, function, start, count, byte count), 2 per
            // register and 2 for the CRC, so 3 registers give 15 bytes. The reply echoes address,
            // function, start and count plus the CRC: 8 bytes.
            byte[] message = new byte[9 + 2 * registers];
            byte[] response = new byte[8];

            message[6] = (byte)(registers * 2);
            for (int i = 0; i < registers; i++)
            {
                // Each register is sent high byte first.
                message[7 + 2 * i] = (byte)(values[i] >> 8);
                message[8 + 2 * i] = (byte)(values[i]);
            }

            BuildMessage(address, 0x10, start, registers, ref message);
            
            try
            {

                sp.Write(message, 0, message.Length);
                GetResponse(ref response);

            }
            catch(Exception e)
            {
                modbusStatus = "Ошибка записи: " + e.Message;
                return false;
            }

            if (!CheckCRC(response))
            {
                modbusStatus = "Ошибка CRC";
                return false;
            }

            if (!CheckResponseCode(response, 0x10))
            {
                modbusStatus = "Проверьте уровень доступа";
                return false;
            }

            modbusStatus = "Write successful";
            return true;
        }
        
        public bool SendFc6(byte address, ushort start, ushort value)
        {
            //Ensure port is open:  
            if (!sp.IsOpen)
            {
                modbusStatus = "Последовательный порт не открыт";
                return false;
            }
            sp.DiscardOutBuffer();
            sp.DiscardInBuffer();

            // A function 6 request and its echo reply are both 8 bytes: address, function,
            // register, value and CRC.
            byte[] message = new byte[8];
            byte[] response = new byte[8];

            message[4] = (byte)(value >> 8);
            message[5] = (byte)value;

            BuildMessage(address, 0x06, start, 0, ref message);

            try
            {

                sp.Write(message, 0, message.Length);
                GetResponse(ref response);

            }
            catch (Exception e)
            {
                modbusStatus = "Ошибка записи: " + e.Message;
                return false;
            }

            if (!CheckCRC(response))
            {
                modbusStatus = "CRC error";
                return false;
            }

            if (!CheckResponseCode(response, 0x06))
            {
                modbusStatus = "Проверьте уровень доступа";
                return false;
            }

            modbusStatus = "Write successful";
            return true;
        }

        public bool SendFc3(byte address, ushort start, ushort registers, ref short[] values)
        {
            //Ensure port is open:  
            if (!sp.IsOpen)
            {
                modbusStatus = "Последовательный порт не открыт";
                return false;
            }
            sp.DiscardOutBuffer();
            sp.DiscardInBuffer();

            byte[] message = new byte[8];
            // The reply holds address, function, byte count, two bytes per register and the CRC,
            // which is 5 + 2n, so 3 registers give 11 bytes with data at indexes 3..8.
            byte[] response = new byte[5+2*registers];

            BuildMessage(address, 0x03, start, registers, ref message);
            
            try
            {

                sp.Write(message, 0, message.Length);
                GetResponse(ref response);

            }
            catch (Exception e)
            {
                modbusStatus = "Ошибка чтения: " + e.Message;
                return false;
            }

            // Reads check only the CRC; the function code byte is not compared.
            if (CheckCRC(response))
            {
                for (int i = 0; i < (response.Length - 5) / 2; i++)
                {
                    // Rebuilds each register big-endian in a short, so the bytes 0xFF 0xFF become
                    // -1.
                    values[i] = response[2 * i + 3];
                    values[i] <<= 8;
                    values[i] += response[2 * i + 4];
                }
                // Only a successful read touches the counters, and it restarts the no-answer
                // count.
                respCount++;
                no_answ_cnt = 0;
                modbusStatus = "Read successful";
                return true;
            }
            else
            {
                modbusStatus = "CRC error";
                return false;
            }
        }

        public bool Read(byte slaveId, ushort start, ushort count, ref short[] ret)
        {
            return this.SendFc3(slaveId, start, count, ref ret);
        }

        public bool Write(byte slaveId, ushort address, short value)
        {
            // The cast to ushort keeps the short's bit pattern, so -1 is sent as 0xFFFF.
            return this.SendFc6(slaveId, address, (ushort)value);
        }

        public bool Write(byte slaveId, ushort start, short[] values)
        {
            return this.SendFc16(slaveId, start, (ushort)values.Length, values);
        }

        /// <summary>
        /// Lets the bool-returning Close serve IModBus.Close, which returns nothing.
        /// </summary>
        void IModBus.Close()
        {
            this.Close();
        }
    }
}
