// Stand-in for the embedded controller, which is not rebuilt here. It answers the RTU frames that
// ModBusSocket and ModBusSerial send (slave address, function, data, CRC-16 low byte first, no TCP
// header) from a table of 65536 registers held in memory: FC3 read holding registers, FC6 write
// one register, FC16 write several. Frames for another slave id or with a wrong CRC get no answer.
//
// Usage: mono ModbusDevice.exe PORT [slave=N] [ADDR=VALUE ...]   (listens on 127.0.0.1:PORT)
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;

public class ModbusDevice
{
    public readonly short[] Registers = new short[65536];
    public byte Slave = 1;

    static int Main(string[] args)
    {
        if (args.Length < 1 || !int.TryParse(args[0], out var port))
        {
            Console.Error.WriteLine("usage: ModbusDevice PORT [slave=N] [ADDR=VALUE ...]");
            return 2;
        }
        var device = new ModbusDevice();
        foreach (var arg in args)
        {
            var pair = arg.Split('=');
            if (pair.Length != 2) continue;
            if (pair[0] == "slave") device.Slave = byte.Parse(pair[1]);
            else device.Registers[ushort.Parse(pair[0])] = unchecked((short)int.Parse(pair[1]));
        }
        var listener = new TcpListener(IPAddress.Loopback, port);
        listener.Start();
        Console.WriteLine($"ModbusDevice: slave {device.Slave} on 127.0.0.1:{port}");
        while (true)
        {
            var client = listener.AcceptTcpClient();
            Console.WriteLine("connected " + client.Client.RemoteEndPoint);
            new Thread(() =>
            {
                using (client)
                {
                    device.Serve(client.GetStream());
                }
            }) { IsBackground = true }.Start();
        }
    }

    /// <summary>
    /// Answers the requests read from the stream until the peer closes it.
    /// </summary>
    public void Serve(Stream stream)
    {
        try
        {
            while (true)
            {
                var answer = Answer(ReadFrame(stream));
                if (answer != null) stream.Write(answer, 0, answer.Length);
            }
        }
        catch (EndOfStreamException)
        {
            Console.WriteLine("disconnected");
        }
        catch (IOException e)
        {
            Console.WriteLine("disconnected: " + e.Message);
        }
    }

    private static byte[] Read(Stream stream, byte[] buffer, int offset, int count)
    {
        while (count > 0)
        {
            var read = stream.Read(buffer, offset, count);
            if (read <= 0) throw new EndOfStreamException();
            offset += read;
            count -= read;
        }
        return buffer;
    }

    /// <summary>
    /// Reads one request: 8 bytes, or for FC16 9 bytes and the byte count given in byte 6.
    /// </summary>
    public static byte[] ReadFrame(Stream stream)
    {
        var head = Read(stream, new byte[7], 0, 7);
        var frame = new byte[head[1] == 0x10 ? 9 + head[6] : 8];
        Array.Copy(head, frame, 7);
        return Read(stream, frame, 7, frame.Length - 7);
    }

    /// <summary>
    /// The FC6 and FC16 answers repeat slave, function, address and value or count.
    /// </summary>
    private static byte[] Echo(byte[] frame)
    {
        var answer = new byte[8];
        Array.Copy(frame, answer, 6);
        return answer;
    }

    private static ushort Word(byte[] frame, int at) => (ushort)(frame[at] << 8 | frame[at + 1]);

    public byte[] Answer(byte[] frame)
    {
        var name = $"slave {frame[0]} FC{frame[1]} start {Word(frame, 2)}";
        if (Crc(frame, frame.Length - 2) != (frame[frame.Length - 2] | frame[frame.Length - 1] << 8))
        {
            Console.WriteLine(name + ": wrong CRC, no answer");
            return null;
        }
        if (frame[0] != Slave)
        {
            Console.WriteLine(name + ": other slave, no answer");
            return null;
        }
        ushort start = Word(frame, 2);
        byte[] answer;
        lock (Registers)
        {
            switch (frame[1])
            {
                case 0x03:
                    int count = Word(frame, 4);
                    answer = new byte[5 + 2 * count];
                    answer[2] = (byte)(2 * count);
                    for (int i = 0; i < count; i++)
                    {
                        var value = Registers[(ushort)(start + i)];
                        answer[3 + 2 * i] = (byte)(value >> 8);
                        answer[4 + 2 * i] = (byte)value;
                    }
                    Console.WriteLine($"{name} count {count}: read");
                    break;
                case 0x06:
                    Registers[start] = (short)Word(frame, 4);
                    answer = Echo(frame);
                    Console.WriteLine($"{name} value {Registers[start]}: written");
                    break;
                case 0x10:
                    int written = Word(frame, 4);
                    for (int i = 0; i < written; i++)
                    {
                        Registers[(ushort)(start + i)] = (short)Word(frame, 7 + 2 * i);
                    }
                    answer = Echo(frame);
                    Console.WriteLine($"{name} count {written}: written");
                    break;
                default:
                    Console.WriteLine(name + ": unknown function, no answer");
                    return null;
            }
        }
        answer[0] = frame[0];
        answer[1] = frame[1];
        var crc = Crc(answer, answer.Length - 2);
        answer[answer.Length - 2] = (byte)crc;
        answer[answer.Length - 1] = (byte)(crc >> 8);
        return answer;
    }

    /// <summary>
    /// Modbus CRC-16 (start 0xFFFF, reflected polynomial 0xA001) of the first length bytes.
    /// </summary>
    public static int Crc(byte[] data, int length)
    {
        int crc = 0xFFFF;
        for (int i = 0; i < length; i++)
        {
            crc ^= data[i];
            for (int bit = 0; bit < 8; bit++)
            {
                crc = (crc & 1) != 0 ? (crc >> 1) ^ 0xA001 : crc >> 1;
            }
        }
        return crc;
    }
}
