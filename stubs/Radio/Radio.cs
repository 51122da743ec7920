// Stand-in for the radio on the other end of the programming cable. It holds a 1024-byte
// memory and answers the tuning window's serial protocol (shared/DESIGN.md) from it:
// reads return what it holds, writes and live tuning frames change it. It prints each command.
// Run: mono Radio.exe PORT (with the LD_PRELOAD library ../ptyioctl.c on a pseudo-terminal).
using System;
using System.IO.Ports;

namespace RadioStandIn
{
    public class Radio
    {
        private static readonly byte[] Signature = { (byte)'B', (byte)'E', (byte)'A', (byte)'C', (byte)'O', (byte)'N' };

        public byte[] memory = new byte[1024];
        // idle: waits for a handshake; program/debug: a session after the handshake; live: live tuning.
        public string mode = "idle";
        private SerialPort port;
        private volatile bool running = true;

        public Radio(string portName)
        {
            for (int i = 0; i < memory.Length; i++)
                memory[i] = (byte)(i * 7 + 3);
            port = new SerialPort(portName, 9600, Parity.None, 8, StopBits.One);
            port.ReadTimeout = 200;
            port.Open();
            Console.WriteLine("radio: listening on " + portName);
        }

        public static void Main(string[] args)
        {
            new Radio(args[0]).Run();
        }

        public void Stop()
        {
            running = false;
        }

        public void Run()
        {
            bool headerRead = false;
            try
            {
                while (true)
                {
                    byte command = Next();
                    if (mode == "live")
                    {
                        byte hi = Next(), lo = Next(), value = Next();
                        if (command == 'W')
                            memory[hi << 8 | lo] = value;
                        else if (command == 'E')
                            mode = "idle";
                        Console.WriteLine("radio: live {0} 0x{1:x3} {2}", (char)command, hi << 8 | lo, value);
                        Send(6);
                    }
                    else if (command == Signature[0])
                    {
                        byte[] frame = Read(7);
                        bool signed = true;
                        for (int i = 1; i < Signature.Length; i++)
                            signed &= frame[i - 1] == Signature[i];
                        if (!signed)
                            continue;
                        if (frame[5] == 0)
                        {
                            Console.WriteLine("radio: handshake (debug)");
                            mode = "debug";
                            Send(0x16);
                        }
                        else
                        {
                            Console.WriteLine("radio: handshake challenge {0} {1}", frame[5], frame[6]);
                            mode = "program";
                            port.Write(Signature, 0, Signature.Length);
                            Send(frame[5], frame[6], 6);
                        }
                        headerRead = false;
                    }
                    else if (mode == "idle")
                        Console.WriteLine("radio: ignored 0x{0:x2}", command);
                    else if (command == 0x4d)
                    {
                        Next();
                        Console.WriteLine("radio: model id");
                        port.Write(memory, 0, 8);
                    }
                    else if (command == 6)
                        Send(6);
                    else if (command == 'R')
                    {
                        byte a = Next(), b = Next(), len = Next();
                        if (mode == "debug" || !headerRead)
                        {
                            int addr = a << 8 | b;
                            Console.WriteLine("radio: read 0x{0:x3} {1}", addr, len);
                            Send((byte)'W', a, b, len);
                            port.Write(memory, addr, len);
                            headerRead = true;
                        }
                        else
                        {
                            int addr = b << 8 | a;
                            Console.WriteLine("radio: read 0x{0:x3} {1}", addr, len);
                            port.Write(memory, addr, len);
                            Send(Sum(memory, addr, len));
                        }
                    }
                    else if (command == 'W')
                    {
                        byte lo = Next(), hi = Next();
                        int addr = hi << 8 | lo;
                        int len = addr == 0x3d0 ? 8 : addr >= 0x1b0 && addr < 0x260 ? Math.Min(32, 0x260 - addr) : 0;
                        byte[] data = Read(len + 1);
                        if (len > 0 && data[len] == (byte)(command + lo + hi + Sum(data, 0, len)))
                        {
                            Array.Copy(data, 0, memory, addr, len);
                            Console.WriteLine("radio: write 0x{0:x3} {1}: {2}", addr, len, BitConverter.ToString(data, 0, len));
                            Send((byte)'A');
                        }
                        else
                            Console.WriteLine("radio: write 0x{0:x3} refused", addr);
                    }
                    else if (command == 0x44)
                    {
                        Console.WriteLine("radio: live tuning");
                        mode = "live";
                        Send(6);
                    }
                    else if (command == 0x45)
                    {
                        Console.WriteLine("radio: end of session");
                        mode = "idle";
                    }
                }
            }
            catch (OperationCanceledException) { }
            port.Close();
        }

        private byte Next()
        {
            while (running)
            {
                try
                {
                    return (byte)port.ReadByte();
                }
                catch (TimeoutException) { }
            }
            throw new OperationCanceledException();
        }

        private byte[] Read(int len)
        {
            byte[] data = new byte[len];
            for (int i = 0; i < len; i++)
                data[i] = Next();
            return data;
        }

        private void Send(params byte[] data)
        {
            port.Write(data, 0, data.Length);
        }

        private static byte Sum(byte[] data, int offset, int len)
        {
            byte sum = 0;
            for (int i = 0; i < len; i++)
                sum += data[offset + i];
            return sum;
        }
    }
}
