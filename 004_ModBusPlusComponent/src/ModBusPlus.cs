/*
 * Polls and writes Modbus holding registers through any IModBus and keeps a cache of the last
 * value seen at each address. Callers register addresses with AddAddresses, and the Receiver
 * property turns that set into an IReceiver on first use after a change. Read(slaveId) hands
 * control to that receiver, which calls back into Read(slaveId, start, count) once for each
 * request. Every successful read or write updates _registerValues, and the increment, decrement,
 * invert and bit write modes compute their new value from that cache rather than from a fresh
 * read.
 */
using ModBusPlusComponent.Exceptions;
using ModBusPlusComponent.RangeReceivers;
using System;
using System.Collections.Generic;
using System.IO.Ports;
using System.Linq;

namespace ModBusPlusComponent
{
    public class ModBusPlus
    {
        /// <summary>
        /// write mode
        /// </summary>
        public enum WriteMode
        {
            /// <summary>
            /// will perform requested mode automatically if BitAddress contains the bit value, otherwise overwrite register
            /// </summary>
            Auto,
            /// <summary>
            /// write value to a register
            /// </summary>
            Overwrite,
            /// <summary>
            /// read register and add to it value
            /// </summary>
            Increment,
            /// <summary>
            /// read register and substract from it value
            /// </summary>
            Decrement,
            /// <summary>
            /// read register and invert the addressed bit, or the whole register if no bit is given
            /// </summary>
            Invert,
            /// <summary>
            /// read register and set the addressed bit to value;
            /// </summary>
            SingleBit,
            DoubleBit
        }

        public class WriteSingleEventArgs : EventArgs
        {
            public BitAddress Address { get; set; } = BitAddress.Empty;
            
            public WriteMode Mode { get; set; }

            public int Value { get; set; }

            public string Error { get; set; }
        }

        public class WriteMultipleEventArgs : EventArgs
        {
            public int Start { get; set; }
            
            public string Error { get; set; }

            public int[] Values { get; set; } = Array.Empty<int>();
        }

        private IModBus _modbus;
        /// <summary>
        /// The addresses to poll; being a set, duplicates from repeated AddAddresses calls
        /// collapse.
        /// </summary>
        private HashSet<int> _addresses;
        private RangeReceivers.IReceiver _receiver;
        private int _perRequest;

        // indicates that addresses hash set was updated and receiver agent requires update
        private bool _needsUpdate;

        /// <summary>
        /// The same instance is reused on every re-resolution, so its values survive address
        /// changes until Close clears them.
        /// </summary>
        private RangeReceivers.SingleRequestReceiver _singleRequestReceiver;

        /// <summary>
        /// Last known value for each register address, filled by reads and by successful writes; an
        /// address never seen reads as 0 through GetFromInternalState.
        /// </summary>
        private readonly Dictionary<int, int> _registerValues;

        public IModBus ModBus
        {
            get
            {
                return _modbus;
            }
            set
            {
                // Swapping the bus closes the old one first, and that Close also wipes the
                // addresses and cached values; null is rejected.
                if(IsOpen)
                {
                    Close();
                }
                _modbus = value ?? throw new ArgumentNullException(nameof(value));
            }
        }
        /// <summary>
        /// perRequest is the largest number of registers one read may cover and is passed to
        /// ReceiverResolver; nothing is polled until addresses are added.
        /// </summary>
        public ModBusPlus(IModBus modbus, int perRequest = 20)
        {
            _modbus = modbus;
            _addresses = new HashSet<int>();
            _perRequest = perRequest;
            _receiver = EmptyReceiver.Instance;
            _singleRequestReceiver = new RangeReceivers.SingleRequestReceiver();
            _registerValues = new Dictionary<int, int>(128);
        }

        public void AddAddresses(IEnumerable<int> addresses)
        {
            // Only marks the receiver stale; the new ranges are computed on the next Receiver
            // access.
            _addresses.UnionWith(addresses);
            _needsUpdate = true;
        }

        public void ClearAddresses()
        {
            _addresses.Clear();
            _needsUpdate = true;
        }

        private void Clear()
        {
            // Called from Close, so a reopened connection starts with no addresses and no cached
            // values.
            ClearAddresses();
            _registerValues.Clear();
            _singleRequestReceiver.Clear();
        }

        public bool IsOpen
        {
            get
            {
                return _modbus.IsOpen;
            }
        }

        public RangeReceivers.IReceiver Receiver
        {
            get
            {
                // Re-resolves only after AddAddresses, ClearAddresses or MaxPerRequest has changed
                // something. With no addresses the resolver returns EmptyReceiver, which issues no
                // request.
                if(_needsUpdate)
                {
                    ReceiverResolver receiverResolver = new ReceiverResolver(_perRequest);
                    _receiver = receiverResolver.Resolve(_addresses);
                    // if receiver is multi range receiver it requires additional switching between ranges and performance degradation
                    // in this case _singleRequestReceiver should be used
                    if(_receiver is RangeReceivers.MultiRangeReceiver multi)
                    {
                        _singleRequestReceiver.CopyRanges(multi.Ranges);
                        _receiver = _singleRequestReceiver;
                    }
                    _needsUpdate = false;
                }
                return _receiver;
            }
        }

        public int MaxPerRequest
        {
            get
            {
                return _perRequest;
            }
            set
            {
                // Takes effect the next time Receiver is read, because this only marks the
                // receiver stale.
                _perRequest = value;
                _needsUpdate = true;
            }
        }

        private void UpdateInternalState(short[] values, int start)
        {
            for(int i = 0; i < values.Length; i++)
            {
                // Keys are absolute addresses: values[i] belongs to start + i, so start 100 gives
                // keys 100, 101 and so on.
                _registerValues[i + start] = values[i];
            }
        }

        private int GetFromInternalState(int address)
        {
            return _registerValues.TryGetValue(address , out int value) ? value : 0;
        }

        public Dictionary<int, int> Read(byte slaveId)
        {
            // The receiver decides how many bus requests this takes: one for a single span, one
            // range per call for the single-request receiver.
            return Receiver.Receive(this, slaveId);
        }

        public short[] Read(byte slaveId, int start, int count)
        {
            // Counted before the request, so failed reads are included in RequestCount.
            RequestCount ++;
            short[] values = new short[count];
            if (!_modbus.Read(slaveId, (ushort)start, (ushort)count, ref values))
            {
                // ModBusReadError's constructor also increments the bus's NoAnswerCount.
                throw new ModBusReadError(_modbus, _modbus.Status);
            }
            UpdateInternalState(values, start);
            return values;
        }

        public void Write(byte slaveId, int start, int[] values)
        {
            // Each int goes on the wire as its low 16 bits, while the cache below stores the ints
            // as they were passed.
            short[] copyValues = values.Select(v => (short)v).ToArray();
            if(!ModBus.Write(slaveId, (ushort)start, copyValues))
            {
                // The reported range is inclusive: 3 values from 10 give 10..12.
                throw new ModBusWriteMultipleError(ModBus, new RangeReceivers.Range((ushort)start, (ushort)(start + values.Length - 1)), values);
            }

            // The cache is updated only after the bus has reported success.
            for(int i = 0; i < copyValues.Length; i++)
            {
                _registerValues[start + i] = values[i];
            }
        }

        public void Write(byte slaveId, int address, int value)
        {
            if(!ModBus.Write(slaveId, (ushort)address, (short)value))
            {
                throw new ModBusWriteSingleError(ModBus, address, value);
            }
            _registerValues[address] = value;
        }

        public int Write(byte slaveId, WriteSingleEventArgs args)
        {
            return Write(slaveId, args.Address, args.Mode, args.Value);
        }

        public void Write(byte slaveId, WriteMultipleEventArgs args)
        {
            Write(slaveId, args.Start, args.Values);
        }

        public int Write(byte slaveId, BitAddress address, WriteMode mode, int value)
        {
            // Every mode except Overwrite starts from the cached register value, so it is only as
            // current as the last read or write of that address.
            int newValue = 0;
            switch(mode)
            {
                case WriteMode.Overwrite:
                    newValue = value;
                    break;
                case WriteMode.Increment:
                    // E.g. with cached 7 and value 2, Increment sends 9 and Decrement sends 5.
                    newValue = GetFromInternalState(address.address) + value;
                    break;
                case WriteMode.Decrement:
                    newValue = GetFromInternalState(address.address) - value;
                    break;
                case WriteMode.Invert:
                    // For a bit address, GetValue gives 0 or 1, ~ turns that into -1 or -2, and
                    // SetValue keeps only the lowest bit, so the bit flips: bit 2 of cached 4
                    // gives 0. For a whole register, SetValue returns ~cached.
                    int regOldValue = ~address.GetValue( GetFromInternalState( address.address ) );
                    newValue = address.SetValue(GetFromInternalState(address.address), regOldValue);
                    break;
                case WriteMode.Auto:
                // Auto and SingleBit share this path: SetValue replaces just the bit when one is
                // given and the whole value otherwise.
                case WriteMode.SingleBit:
                    newValue = address.SetValue( GetFromInternalState(address.address), value);
                    break;
                case WriteMode.DoubleBit:
                    // Writes a two-bit field starting at address.bit. E.g. bit 4, value 2, cached
                    // 0xFF: 0xFF & ~0x30 = 0xCF, then | 0x20 gives 0xEF.
                    newValue = ( GetFromInternalState( address.address ) & ~( 3 << address.bit ) ) | ( ( value & 3 ) << address.bit );
                    break;
            }

            // The whole register is written with a single-register write even in the bit modes,
            // and the computed int is returned.
            Write(slaveId, address.address, newValue);

            return newValue;
        }

        public bool Open(string port, int rate)
        {
            // Request and response counters restart on every Open. The line settings are fixed at
            // 8 data bits, no parity and one stop bit; the emulator and socket buses ignore them.
            ResponseCount = 0;
            RequestCount = 0;
            return _modbus.Open(port, rate, 8, Parity.None, StopBits.One);
        }

        public void Close()
        {
            // Clear runs before the bus is closed, so the cache is emptied whatever the bus does
            // on close.
            Clear();
            _modbus.Close();
        }

        public int NoAnswerCount
        {
            get { return _modbus.NoAnswerCount; }
        }
        public int ResponseCount
        {
            get { return _modbus.ResponseCount; }
            set { _modbus.ResponseCount = value; }
        }
        /// <summary>
        /// Counted here rather than by the bus: each Read(slaveId, start, count) call adds one.
        /// </summary>
        public int RequestCount { get; set; }
        public string Status
        {
            get
            {
                return _modbus.Status;
            }
        }
    }
}
