/*
 * Tests the Modbus library against two kinds of device: a TestDevice on loopback TCP, reached
 * directly or through a PtyBridge serial line, and a TableRegisters behind a ModBusEmulator.
 * ModBusClientTests cover the IModBus clients and the raw transports, including frame CRCs and
 * replies that are wrong or that arrive in pieces. ModBusPlusTests cover address-set reads, the
 * receivers that group addresses into requests, each write mode, and error counting. The last two
 * classes cover BitAddress parsing and the LinqExtensions helpers. Each ModBusPlusTests instance
 * builds a fresh TableRegisters and ModBusPlus, so its counters start at zero in every test.
 */
using System;
using System.Collections.Generic;
using System.IO.Ports;
using System.Linq;
using LinqExtensions;
using ModBusPlusComponent;
using ModBusPlusComponent.Communication;
using ModBusPlusComponent.Exceptions;
using ModBusPlusComponent.RangeReceivers;
using Xunit;
using static ModBusPlusComponent.ModBusPlus;

namespace ModbusPoll.Tests
{
    /// <summary>
    /// Registers the tests hand to ModBusEmulator; Fail makes every call throw.
    /// </summary>
    class TableRegisters : IRegistersEmulator
    {
        /// <summary>
        /// Addresses never written read back as 0.
        /// </summary>
        public readonly Dictionary<int, short> Values = new Dictionary<int, short>();
        /// <summary>
        /// Lengthens every Read reply by this many values, giving a reply longer than the request.
        /// </summary>
        public int Extra;
        /// <summary>
        /// Makes both Read and Write throw with the message device failed, which callers report as
        /// their status or exception message.
        /// </summary>
        public bool Fail;

        public IEnumerable<short> Read(ushort start, ushort count)
        {
            if (Fail) throw new Exception("device failed");
            // Builds count + Extra values from start. With start 4, count 2 and only address 4 set
            // to 44, the reply is 44, 0.
            return Enumerable.Range(start, count + Extra).Select(a => Values.TryGetValue(a, out var v) ? v : (short)0).ToList();
        }

        public void Write(ushort address, short value)
        {
            if (Fail) throw new Exception("device failed");
            Values[address] = value;
        }
    }

    public class ModBusClientTests
    {
        /// <summary>
        /// Shared by the TCP and serial tests. Both devices hold 300 at address 10 and -1 at 11, so
        /// the read must return signed values. The writes to 12, 13 and 14 are checked on the
        /// device itself.
        /// </summary>
        private static void ReadAndWrite(IModBus mb, TestDevice device)
        {
            var values = new short[2];
            Assert.True(mb.Read(1, 10, 2, ref values), mb.Status);
            Assert.Equal(new short[] { 300, -1 }, values);
            Assert.Equal("Read successful", mb.Status);
            // A single read on a freshly opened client leaves ResponseCount at 1.
            Assert.Equal(1, mb.ResponseCount);
            Assert.True(mb.Write(1, 12, (short)7), mb.Status);
            Assert.True(mb.Write(1, 13, new short[] { 8, -2 }), mb.Status);
            Assert.Equal(new short[] { 7, 8, -2 }, new[] { device[12], device[13], device[14] });
        }

        [Fact]
        public void ModBusSocket_reads_and_writes_the_device_over_TCP()
        {
            using var device = new TestDevice((10, 300), (11, -1));
            var mb = new ModBusSocket(device.EndPoint);
            // The endpoint comes from the constructor, and Open is given an empty port name and a
            // zero baud rate.
            Assert.True(mb.Open("", 0, 8, Parity.None, StopBits.One), mb.Status);
            ReadAndWrite(mb, device);
            mb.Close();
            Assert.False(mb.IsOpen);
        }

        [Fact]
        public void ModBusSerial_reads_and_writes_the_device_over_a_serial_line()
        {
            using var device = new TestDevice((10, 300), (11, -1));
            using var pty = new PtyBridge(device.Port);
            var mb = new ModBusSerial();
            // SerialPort's default read timeout is infinite, so 2000 ms bounds each read on the
            // bridged line.
            mb.Serial.ReadTimeout = 2000;
            Assert.True(mb.Open(pty.Path, 9600, 8, Parity.None, StopBits.One), mb.Status);
            ReadAndWrite(mb, device);
            Assert.True(mb.Close());
            // A path that does not exist makes Open return false and leaves an error status with
            // the prefix checked below.
            Assert.False(mb.Open("/nonexistent/tty", 9600, 8, Parity.None, StopBits.One));
            Assert.StartsWith("Ошибка открытия", mb.Status);
        }

        [Fact]
        public void Frames_carry_the_modbus_CRC_and_a_reply_with_a_wrong_CRC_fails()
        {
            using var device = new TestDevice();
            var mb = new ModBusSocket(device.EndPoint);
            mb.Open("", 0, 8, Parity.None, StopBits.One);
            var values = new short[10];
            Assert.True(mb.Read(1, 0, 10, ref values));
            Assert.True(mb.Write(1, 1, (short)3));
            Assert.True(mb.Write(1, 2, new short[] { 1, 2 }));
            // The well-known FC3 example frame: slave 1, start 0, count 10.
            Assert.Equal(new byte[] { 1, 3, 0, 0, 0, 10, 0xC5, 0xCD }, device.Frames[0]);
            // Each frame ends with its CRC, low byte first, so those two bytes read as
            // little-endian must equal Crc over the bytes before them.
            Assert.All(device.Frames, f => Assert.Equal(ModbusDevice.Crc(f, f.Length - 2), f[f.Length - 2] | f[f.Length - 1] << 8));
            // The two-register write frame is 13 bytes: slave, function, start (2), count (2),
            // byte count, four data bytes and the CRC (2).
            Assert.Equal(13, device.Frames[2].Length);

            // Raw replaces every answer. These bytes do not end in their CRC, so the read fails
            // with status CRC error.
            device.Raw = new byte[] { 1, 3, 2, 0, 5, 0, 0 };
            Assert.False(mb.Read(1, 0, 1, ref values));
            Assert.Equal("CRC error", mb.Status);
            // A write echo whose last two bytes do not match its CRC fails too.
            device.Raw = new byte[] { 1, 6, 0, 1, 0, 3, 0, 0 };
            Assert.False(mb.Write(1, 1, (short)3));

            // A reply may arrive in pieces.
            device.Raw = null;
            // Split 3 sends three bytes, pauses 50 ms and then sends the rest, so the client must
            // assemble the reply from more than one receive.
            device.Split = 3;
            Assert.True(mb.Read(1, 0, 10, ref values), mb.Status);
        }

        [Fact]
        public void ModBusEmulator_answers_from_the_registers_its_caller_hands_in()
        {
            var registers = new TableRegisters();
            registers.Values[4] = 44;
            // The emulator reaches registers only through the IRegistersEmulator passed in, so the
            // test checks registers.Values directly.
            var mb = new ModBusEmulator(registers);
            var values = new short[2];
            Assert.True(mb.Read(1, 4, 2, ref values));
            Assert.Equal(new short[] { 44, 0 }, values);
            // A two-value write from 5 stores 55 at 5 and 66 at 6.
            Assert.True(mb.Write(1, 5, new short[] { 55, 66 }));
            Assert.Equal(66, registers.Values[6]);

            // With Extra 1, a two-register read gets three values and is rejected with the status
            // below.
            registers.Extra = 1;
            Assert.False(mb.Read(1, 4, 2, ref values));
            Assert.Equal("Number of returned values exceed requested amount", mb.Status);
            // An exception from the registers becomes the status text, and the call returns false.
            registers.Fail = true;
            Assert.False(mb.Write(1, 5, (short)1));
            Assert.Equal("device failed", mb.Status);
        }

        [Fact]
        public void Transports_send_and_receive_bytes_over_TCP_and_a_serial_line()
        {
            using var device = new TestDevice((3, 0x1234));
            // An FC3 request for one register at address 3. Its CRC covers the first six bytes and
            // is stored low byte first.
            var request = new byte[] { 1, 3, 0, 3, 0, 1, 0, 0 };
            var crc = ModbusDevice.Crc(request, 6);
            request[6] = (byte)crc;
            request[7] = (byte)(crc >> 8);

            var socket = new SocketCommunication(new System.Net.IPEndPoint(System.Net.IPAddress.Loopback, 1), device.Port);
            // The transport connects again after Close.
            for (int i = 0; i < 2; i++)
            {
                socket.Open();
                socket.Send(request);
                // Receive asks for 7 bytes: slave, function, byte count, register 3's two bytes
                // and the CRC; only the first five are compared.
                Assert.Equal(new byte[] { 1, 3, 2, 0x12, 0x34 }, socket.Receive(7).Take(5));
                socket.Close();
            }

            using var pty = new PtyBridge(device.Port);
            var serial = new SerialCommunication();
            serial.Port.PortName = pty.Path;
            serial.Port.ReadTimeout = 2000;
            serial.Open();
            serial.Clear();
            serial.Send(request);
            Assert.Equal(new byte[] { 1, 3, 2, 0x12, 0x34 }, serial.Receive(7).Take(5));
            serial.Close();
            // Close leaves IsOpen false.
            Assert.False(serial.IsOpen);
        }
    }

    public class ModBusPlusTests
    {
        private readonly TableRegisters _registers = new TableRegisters();
        private readonly ModBusPlus _mb;

        public ModBusPlusTests()
        {
            // ModBusPlus talks to _registers through an emulator, so each test sets values in the
            // table and reads them back with no device.
            _mb = new ModBusPlus(new ModBusEmulator(_registers));
        }

        [Fact]
        public void Reads_the_address_set_and_writes_one_bit_keeping_the_others()
        {
            // Register 1 is 0b1001. Writing 1 to bit 2 gives 0b1101, and the other bits stay as
            // they were.
            _registers.Values[1] = 0b1001;
            // Read(1) with only a slave number reads exactly the added addresses, returning each
            // one as a dictionary key.
            _mb.AddAddresses(new[] { 0, 1, 2 });
            Assert.Equal(new Dictionary<int, int> { [0] = 0, [1] = 9, [2] = 0 }, _mb.Read(1));
            Assert.Equal(0b1101, _mb.Write(1, new WriteSingleEventArgs { Address = new BitAddress("1.2"), Mode = WriteMode.SingleBit, Value = 1 }));
            Assert.Equal(0b1101, _registers.Values[1]);
        }

        [Fact]
        public void The_receiver_reads_one_range_several_ranges_or_one_range_per_call()
        {
            // The expectations below show that a resolver built with 20 reads any address span of
            // up to 20 as one range. For 19, 5 and 7 that is the single range 5..19, 15 addresses
            // in one request.
            var resolver = new ReceiverResolver(20);
            // An empty set returns nothing and sends no request, since RequestCount is only 1
            // after the next read.
            Assert.Empty(resolver.Resolve(new int[0]).Receive(_mb, 1));
            Assert.Equal(Enumerable.Range(5, 15), resolver.Resolve(new[] { 19, 5, 7 }).Receive(_mb, 1).Keys);
            Assert.Equal(1, _mb.RequestCount);

            // 0 to 20 spans 21 addresses, more than 20, so those two stay separate. 100 to 119
            // spans exactly 20 and shares a range. The four ranges hold 23 addresses and cost four
            // requests, bringing the total to 5.
            var multi = Assert.IsType<MultiRangeReceiver>(resolver.Resolve(new[] { 0, 20, 100, 119, 50 }));
            Assert.Equal(new[] { "{ 0, 0 }", "{ 100, 119 }", "{ 20, 20 }", "{ 50, 50 }" }, multi.Ranges.Select(r => r.ToString()));
            Assert.Equal(23, multi.Receive(_mb, 1).Count);
            Assert.Equal(5, _mb.RequestCount);

            // For 0 and 100, ModBusPlus picks a SingleRequestReceiver, which reads one range per
            // call. The first Read still reports 100 as 0 although the register now holds 7, and
            // the second reports 7. Each call adds one request, giving 7.
            _mb.AddAddresses(new[] { 0, 100 });
            Assert.IsType<SingleRequestReceiver>(_mb.Receiver);
            _registers.Values[100] = 7;
            Assert.Equal(0, _mb.Read(1)[100]);
            Assert.Equal(7, _mb.Read(1)[100]);
            Assert.Equal(7, _mb.RequestCount);
        }

        [Theory]
        [InlineData("3", WriteMode.Auto, 5, 5)]
        [InlineData("3.0", WriteMode.Auto, 1, 0xF1)]
        [InlineData("3.4", WriteMode.Overwrite, 5, 5)]
        [InlineData("3", WriteMode.Increment, 3, 0xF3)]
        [InlineData("3", WriteMode.Decrement, 0x10, 0xE0)]
        [InlineData("3.4", WriteMode.Invert, 0, 0xE0)]
        [InlineData("3", WriteMode.Invert, 0, ~0xF0)]
        [InlineData("3.5", WriteMode.SingleBit, 0, 0xD0)]
        [InlineData("3.4", WriteMode.DoubleBit, 2, 0xE0)]
        public void Each_write_mode_works_from_the_cached_value(string address, WriteMode mode, int value, int expected)
        {
            // Each case starts from 0xF0 in register 3, read once so the write is computed from
            // the cached value. For example, Decrement by 0x10 gives 0xE0, SingleBit 0 at bit 5
            // clears 0x20 to give 0xD0, and DoubleBit 2 at bits 4-5 turns 11 into 10, giving 0xE0.
            _registers.Values[3] = 0xF0;
            _mb.Read(1, 3, 1);
            Assert.Equal(expected, _mb.Write(1, new BitAddress(address), mode, value));
            // Cast to short because the table holds shorts; for example, ~0xF0 is -241.
            Assert.Equal((short)expected, _registers.Values[3]);
        }

        [Fact]
        public void A_failed_read_or_write_is_thrown_and_counted()
        {
            // With Fail set, each call throws its own exception type. All three count as no
            // answer, but only the read adds to RequestCount.
            _registers.Fail = true;
            Assert.Equal("device failed", Assert.Throws<ModBusReadError>(() => _mb.Read(1, 0, 1)).Message);
            Assert.Throws<ModBusWriteSingleError>(() => _mb.Write(1, 0, 1));
            Assert.Throws<ModBusWriteMultipleError>(() => _mb.Write(1, 0, new[] { 1, 2 }));
            Assert.Equal(3, _mb.NoAnswerCount);
            Assert.Equal(1, _mb.RequestCount);
        }
    }

    public class BitAddressTests
    {
        [Fact]
        public void Parses_word_and_bit_addresses_and_gets_and_sets_the_bit()
        {
            // 12.3 is word 12, bit 3. GetValue returns that bit as 0 or 1, and SetValue changes
            // only that bit, so 0b0111 with 1 becomes 0b1111.
            var bit = new BitAddress("12.3");
            Assert.Equal((12, 3), (bit.address, bit.bit));
            Assert.Equal("12.3", bit.ToString());
            Assert.Equal(1, bit.GetValue(0b1000));
            Assert.Equal(0, bit.GetValue(0b0111));
            Assert.Equal(0b1111, bit.SetValue(0b0111, 3));
            Assert.Equal(0b0111, bit.SetValue(0b1111, 0));

            // Without a dot the address is a whole word: GetValue returns the value unchanged and
            // SetValue returns the new value.
            var word = new BitAddress("12");
            Assert.False(word.IsBit);
            Assert.Equal(300, word.GetValue(300));
            Assert.Equal(5, word.SetValue(300, 5));

            // An empty string gives BitAddress.Empty, which converts to false, while a word
            // address converts to true. Text that is not a number throws ArgumentException.
            Assert.False(new BitAddress(""));
            Assert.Equal(BitAddress.Empty, new BitAddress(""));
            Assert.True(word);
            Assert.NotEqual(word, bit);
            Assert.Throws<ArgumentException>(() => new BitAddress("x"));
        }
    }

    public class LinqExtensionsTests
    {
        [Fact]
        public void Sequence_helpers_find_drop_take_index_and_pair()
        {
            // With 1..6: Find returns where the run 4, 5 starts, index 3. DropEvery(3) removes
            // every third item and TakeEvery(3) keeps only those. Indexed(5) numbers items from 5.
            // ZipKV and Zip pair keys with values and stop at the shorter side.
            var list = new[] { 1, 2, 3, 4, 5, 6 };
            Assert.Equal(2, list.FindIndex(v => v == 3));
            Assert.Equal(-1, list.FindIndex(v => v == 9));
            Assert.Equal(3, list.Find(new[] { 4, 5 }));
            Assert.Equal(-1, list.Find(new[] { 6, 7 }));
            Assert.Equal(new[] { 1, 2, 4, 5 }, list.DropEvery(3));
            Assert.Equal(new[] { 3, 6 }, list.TakeEvery(3));
            Assert.Equal(new[] { (5, 'a'), (6, 'b') }, "ab".Indexed(5));
            Assert.Equal(new Dictionary<int, char> { [1] = 'a', [2] = 'b' }, new[] { 1, 2, 3 }.ZipKV("ab").ToDictionary());
            Assert.Equal(new Dictionary<int, char> { [1] = 'a' }, new[] { 1 }.Zip<int, char>("ab").ToDictionary());
            Assert.Throws<ArgumentNullException>(() => ((int[])null).FindIndex(v => true));
        }
    }
}
