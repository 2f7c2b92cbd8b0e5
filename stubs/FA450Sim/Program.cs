// Stand-in for the FA5xx sensor (a device these machines lack), used by the tests and for trying
// the program: the command line that loads a preset and serves it over Modbus TCP and/or RTU.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Runtime.InteropServices;
using System.Threading;

namespace FA450Sim
{
    /// <summary>The command line of the stand-in sensor.</summary>
    public static class Program
    {
        private const string Usage =
            "usage: FA450Sim [--tcp ADDRESS:PORT] [--pty] [--serial NAME [--baud N]] [--preset PATH]\n" +
            "  --tcp ADDRESS:PORT  serve Modbus TCP on a loopback address (port 0 picks a free one)\n" +
            "  --pty               serve Modbus RTU on a new pseudo-terminal\n" +
            "  --serial NAME       serve Modbus RTU on a serial port, 8E1\n" +
            "  --baud N            baud rate of --serial (default 19200)\n" +
            "  --preset PATH       register preset (default: fa450.preset beside the program)\n" +
            "Runs until Ctrl+C.";

        /// <summary>Starts the servers the arguments ask for and serves until Ctrl+C or SIGTERM.</summary>
        public static int Main(string[] args)
        {
            IPEndPoint? tcp = null;
            bool pty = false;
            string? serial = null;
            int baud = 19200;
            string preset = Path.Combine(AppContext.BaseDirectory, "fa450.preset");

            for (int i = 0; i < args.Length; i++)
            {
                string arg = args[i];
                string? value = i + 1 < args.Length ? args[i + 1] : null;
                switch (arg)
                {
                    case "--pty":
                        pty = true;
                        continue;
                    case "-h":
                    case "--help":
                        Console.WriteLine(Usage);
                        return 0;
                    case "--tcp":
                    case "--serial":
                    case "--baud":
                    case "--preset":
                        if (value == null)
                        {
                            return Fail($"{arg} needs a value.");
                        }
                        i++;
                        break;
                    default:
                        return Fail($"unknown argument '{arg}'.");
                }
                if (arg == "--tcp")
                {
                    tcp = ParseEndPoint(value);
                    if (tcp == null)
                    {
                        return Fail($"--tcp needs a loopback ADDRESS:PORT, not '{value}'.");
                    }
                }
                else if (arg == "--serial")
                {
                    serial = value;
                }
                else if (arg == "--baud")
                {
                    if (!int.TryParse(value, out baud) || baud <= 0)
                    {
                        return Fail($"bad baud rate '{value}'.");
                    }
                }
                else
                {
                    preset = value;
                }
            }
            if (tcp == null && !pty && serial == null)
            {
                return Fail("nothing to serve: give --tcp, --pty or --serial.");
            }

            var device = new Device();
            try
            {
                device.LoadPreset(preset);
            }
            catch (Exception e) when (e is IOException || e is FormatException || e is UnauthorizedAccessException)
            {
                return Fail($"cannot load preset: {e.Message}", false);
            }

            var servers = new List<IDisposable>();
            using var stop = new ManualResetEventSlim();
            using var sigint = PosixSignalRegistration.Create(PosixSignal.SIGINT, context => { context.Cancel = true; stop.Set(); });
            using var sigterm = PosixSignalRegistration.Create(PosixSignal.SIGTERM, context => { context.Cancel = true; stop.Set(); });
            try
            {
                if (tcp != null)
                {
                    var server = new TcpServer(device, tcp.Address, tcp.Port);
                    servers.Add(server);
                    Console.WriteLine($"tcp {new IPEndPoint(server.Address, server.Port)}");
                }
                if (pty)
                {
                    RtuServer server = RtuServer.OpenPty(device);
                    servers.Add(server);
                    Console.WriteLine($"rtu {server.PortName}");
                }
                if (serial != null)
                {
                    RtuServer server = RtuServer.OpenSerial(device, serial, baud);
                    servers.Add(server);
                    Console.WriteLine($"rtu {server.PortName} {baud} 8E1");
                }
                stop.Wait();
                return 0;
            }
            catch (Exception e) when (e is IOException || e is System.Net.Sockets.SocketException || e is UnauthorizedAccessException || e is ArgumentException)
            {
                return Fail(e.Message, false);
            }
            finally
            {
                foreach (IDisposable server in servers)
                {
                    server.Dispose();
                }
            }
        }

        private static IPEndPoint? ParseEndPoint(string text)
        {
            const string localhost = "localhost:";
            if (text.StartsWith(localhost, StringComparison.OrdinalIgnoreCase))
            {
                text = "127.0.0.1:" + text.Substring(localhost.Length);
            }
            if (!IPEndPoint.TryParse(text, out IPEndPoint? endPoint) || !IPAddress.IsLoopback(endPoint.Address))
            {
                return null;
            }
            return endPoint;
        }

        private static int Fail(string message, bool showUsage = true)
        {
            Console.Error.WriteLine("FA450Sim: " + message);
            if (showUsage)
            {
                Console.Error.WriteLine(Usage);
            }
            return showUsage ? 2 : 1;
        }
    }
}
