using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using Modbus_Poll_CS;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace ModbusPoll.Tests
{
    /// <summary>
    /// The tests' device: a TcpListener on a free loopback port whose connections are answered by
    /// the stand-in device's register table. Raw, when set, is sent instead of the answer; Split,
    /// when set, sends the answer in two pieces, as a stream socket may deliver it.
    /// </summary>
    sealed class TestDevice : IDisposable
    {
        public readonly ModbusDevice Device = new ModbusDevice();
        public readonly List<byte[]> Frames = new List<byte[]>();
        public byte[] Raw;
        public int Split;
        private readonly TcpListener _listener = new TcpListener(IPAddress.Loopback, 0);

        public TestDevice(params (int address, int value)[] registers)
        {
            foreach (var (address, value) in registers) Device.Registers[address] = (short)value;
            _listener.Start();
            new Thread(Accept) { IsBackground = true }.Start();
        }

        public int Port => ((IPEndPoint)_listener.LocalEndpoint).Port;
        public string Address => $"127.0.0.1:{Port}";
        public IPEndPoint EndPoint => new IPEndPoint(IPAddress.Loopback, Port);
        public short this[int address] => Device.Registers[address];

        /// <summary>
        /// Start addresses of the FC3 requests received so far.
        /// </summary>
        public List<int> ReadStarts()
        {
            lock (Frames) return Frames.Where(f => f[1] == 3).Select(f => f[2] << 8 | f[3]).ToList();
        }

        private void Accept()
        {
            try
            {
                while (true)
                {
                    var client = _listener.AcceptTcpClient();
                    new Thread(() => Serve(client)) { IsBackground = true }.Start();
                }
            }
            catch (SocketException)
            {
            }
        }

        private void Serve(TcpClient client)
        {
            try
            {
                using (client)
                {
                    var stream = client.GetStream();
                    while (true)
                    {
                        var frame = ModbusDevice.ReadFrame(stream);
                        lock (Frames) Frames.Add(frame);
                        var answer = Raw ?? Device.Answer(frame);
                        if (answer == null) continue;
                        stream.Write(answer, 0, Split);
                        if (Split > 0) Thread.Sleep(50);
                        stream.Write(answer, Split, answer.Length - Split);
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        public void Dispose() => _listener.Stop();
    }

    /// <summary>
    /// A pty made by socat and bridged to a TCP port, as the README bridges the serial port to the
    /// stand-in device; the serial-line stand-in (LD_PRELOAD) lets SerialPort open it.
    /// </summary>
    sealed class PtyBridge : IDisposable
    {
        public readonly string Path = $"/tmp/mbtest-{Guid.NewGuid():N}";
        private readonly Process _socat;

        public PtyBridge(int port)
        {
            _socat = Process.Start(new ProcessStartInfo("socat", $"pty,raw,echo=0,link={Path} tcp:127.0.0.1:{port}") { UseShellExecute = false });
            for (int i = 0; i < 100 && !File.Exists(Path); i++) Thread.Sleep(50);
        }

        public void Dispose()
        {
            _socat.Kill();
            _socat.WaitForExit();
        }
    }

    static class Ui
    {
        /// <summary>
        /// Runs an async job of the form on this thread, pumping its messages until it ends.
        /// </summary>
        public static void Run(Func<Task> job)
        {
            var old = SynchronizationContext.Current;
            SynchronizationContext.SetSynchronizationContext(new WindowsFormsSynchronizationContext());
            try
            {
                var task = job();
                while (!task.IsCompleted)
                {
                    Application.DoEvents();
                    Thread.Sleep(1);
                }
                task.GetAwaiter().GetResult();
            }
            finally
            {
                SynchronizationContext.SetSynchronizationContext(old);
            }
        }

        /// <summary>
        /// Runs the action and closes every modal dialog it opens; returns their captions.
        /// </summary>
        public static List<string> Dialogs(Action action)
        {
            var captions = new List<string>();
            using (var timer = new System.Windows.Forms.Timer { Interval = 100 })
            {
                timer.Tick += (s, e) =>
                {
                    foreach (var form in Application.OpenForms.Cast<Form>().Where(f => f.Modal).ToList())
                    {
                        captions.Add(form.Text);
                        form.Close();
                    }
                };
                timer.Start();
                action();
            }
            return captions;
        }

        public static MBScanForm NewForm()
        {
            var form = new MBScanForm();
            form.Show();
            Application.DoEvents();
            return form;
        }

        public static MBScanForm Connected(TestDevice device)
        {
            var form = NewForm();
            form.tcpBox.Text = device.Address;
            form.tcpBtn.PerformClick();
            // The tests poll themselves, one read at a time.
            form.pollTimer.Stop();
            Run(form.Poll);
            return form;
        }

        /// <summary>
        /// Raises a protected event method, such as OnClick, as a user's action would.
        /// </summary>
        public static void Raise(Control control, string method, EventArgs args = null)
        {
            args ??= EventArgs.Empty;
            control.GetType().GetMethod(method, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic, null, new[] { args.GetType() }, null)
                .Invoke(control, new object[] { args });
        }

        public static string TempFile(string text)
        {
            var path = System.IO.Path.GetTempFileName();
            File.WriteAllText(path, text);
            return path;
        }
    }
}
