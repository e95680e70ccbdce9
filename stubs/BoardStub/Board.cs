// Stand-in for the board that USB_ISP programs, not the board itself: it answers the bootloader
// commands the program sends, stores the APROM image it receives and, on Run APROM, writes that
// image to a file. It is reached as a hidraw device under a HID_ROOT folder, through a raw
// pseudo-terminal that carries the reports both ways.
using System;
using System.IO;
using System.Runtime.InteropServices;

namespace BoardStub
{
    public class Board
    {
        /// <summary>The folder to give the program as HID_ROOT.</summary>
        public readonly string Root;
        private readonly string imageFile;
        private readonly int master, slave;
        private byte[] flash = new byte[0];
        private long address, position, end;

        public Board(string imageFile)
        {
            this.imageFile = imageFile;
            byte[] termios = new byte[256];
            if (openpty(out master, out slave, IntPtr.Zero, IntPtr.Zero, IntPtr.Zero) != 0
                || tcgetattr(slave, termios) != 0)
                throw new IOException("openpty failed");
            cfmakeraw(termios);
            tcsetattr(slave, 0, termios);
            Root = Path.Combine(Path.GetTempPath(), "hid-root-" + Guid.NewGuid().ToString("N"));
            string device = Path.Combine(Root, "sys/class/hidraw/hidraw0/device");
            Directory.CreateDirectory(device);
            File.WriteAllText(Path.Combine(device, "uevent"), "HID_ID=0003:00000416:00003F00\n");
            Directory.CreateDirectory(Path.Combine(Root, "dev"));
            symlink(Marshal.PtrToStringAnsi(ptsname(master)), Path.Combine(Root, "dev/hidraw0"));
        }

        /// <summary>Answers reports until Run APROM, then writes the image and drops off.</summary>
        public void Run()
        {
            byte[] request = new byte[65];
            while (ReadReport(request))
            {
                byte[] packet = new byte[64];
                Array.Copy(request, 1, packet, 0, 64);
                switch (packet[0])
                {
                    case 0xA0:
                        address = BitConverter.ToUInt32(packet, 8);
                        end = address + BitConverter.ToUInt32(packet, 12);
                        flash = new byte[end];
                        position = address;
                        Store(packet, 16);
                        break;
                    case 0x00:
                        Store(packet, 8);
                        break;
                    case 0xAB:
                        using (FileStream file = new FileStream(imageFile, FileMode.Create))
                            file.Write(flash, (int)address, (int)(end - address));
                        close(master);
                        close(slave);
                        return;
                }
                ushort sum = 0;
                foreach (byte b in packet)
                    sum += b;
                byte[] reply = new byte[64];
                BitConverter.GetBytes(sum).CopyTo(reply, 0);
                BitConverter.GetBytes(BitConverter.ToUInt32(packet, 4) + 1).CopyTo(reply, 4);
                write(master, reply, (IntPtr)reply.Length);
            }
        }

        private void Store(byte[] packet, int offset)
        {
            long count = Math.Min(packet.Length - offset, end - position);
            Array.Copy(packet, offset, flash, position, count);
            position += count;
        }

        private bool ReadReport(byte[] request)
        {
            for (int got = 0; got < request.Length; )
            {
                byte[] chunk = new byte[request.Length - got];
                int n = (int)read(master, chunk, (IntPtr)chunk.Length);
                if (n <= 0)
                    return false;
                Array.Copy(chunk, 0, request, got, n);
                got += n;
            }
            return true;
        }

        public static void Main(string[] args)
        {
            if (args.Length != 1)
            {
                Console.WriteLine("usage: mono BoardStub.exe IMAGE_OUT.bin");
                return;
            }
            Board board = new Board(args[0]);
            Console.WriteLine("HID_ROOT=" + board.Root);
            board.Run();
            Console.WriteLine("image written to " + args[0]);
        }

        [DllImport("libc")] private static extern int openpty(out int master, out int slave, IntPtr name, IntPtr termp, IntPtr winp);
        [DllImport("libc")] private static extern int tcgetattr(int fd, byte[] termios);
        [DllImport("libc")] private static extern void cfmakeraw(byte[] termios);
        [DllImport("libc")] private static extern int tcsetattr(int fd, int actions, byte[] termios);
        [DllImport("libc")] private static extern IntPtr ptsname(int fd);
        [DllImport("libc")] private static extern int symlink(string target, string link);
        [DllImport("libc")] private static extern IntPtr read(int fd, byte[] buf, IntPtr count);
        [DllImport("libc")] private static extern IntPtr write(int fd, byte[] buf, IntPtr count);
        [DllImport("libc")] private static extern int close(int fd);
    }
}
