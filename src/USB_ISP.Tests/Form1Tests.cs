using System;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using BoardStub;
using HID;
using Xunit;

namespace USB_ISP.Tests
{
    [Collection("HID_ROOT")]
    public class Form1Tests
    {
        // 553 = 49 + 56 * 9 bytes ends one byte into its last packet; 262144 fills m_bin.
        // A reply held longer than the timer's 100 ms lets the progress bar tick while the last
        // packet is out.
        [Theory]
        [InlineData(553, 150)]
        [InlineData(262144, 0)]
        public void Start_ProgramsTheBinBesideTheProgramIntoTheBoard(int length, int replyDelay)
        {
            string written = Path.GetTempFileName();
            Board board = new Board(written);
            Thread boardThread = new Thread(board.Run) { IsBackground = true };
            boardThread.Start();
            Environment.SetEnvironmentVariable("HID_ROOT", board.Root);

            byte[] image = new byte[length];
            new Random(length).NextBytes(image);
            string bin = Path.Combine(Application.StartupPath, "image.bin");
            File.WriteAllBytes(bin, image);
            try
            {
                Form1 form = new Form1();
                form.Show();
                Hid hid = (Hid)typeof(Form1).GetField("myHid", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(form);
                hid.DataReceived += (sender, reply) => Thread.Sleep(replyDelay);
                ((Button)form.Controls["button2"]).PerformClick();
                Stopwatch clock = Stopwatch.StartNew();
                while ((form.Controls["updateStateLabel"].Text != "Update successfully" || hid.Opened) && clock.Elapsed.TotalSeconds < 60)
                {
                    Application.DoEvents();
                    Thread.Sleep(10);
                }

                Assert.True(boardThread.Join(0));
                Assert.Equal(image, File.ReadAllBytes(written));
                Assert.Equal("Update successfully", form.Controls["updateStateLabel"].Text);
                Assert.Equal(100, ((ProgressBar)form.Controls["progressBar1"]).Value);
                Assert.False(hid.Opened);
                form.Close();
            }
            finally
            {
                File.Delete(bin);
            }
        }

        // A refused oversized file must leave nothing to program: with the board there, the next
        // Start, with no .bin left, says "No binary file" and opens nothing.
        [Fact]
        public void Start_AfterAnOversizedBin_HasNoBinaryToProgram()
        {
            Board board = new Board(Path.GetTempFileName());
            new Thread(board.Run) { IsBackground = true }.Start();
            Environment.SetEnvironmentVariable("HID_ROOT", board.Root);
            string bin = Path.Combine(Application.StartupPath, "image.bin");
            File.WriteAllBytes(bin, new byte[262145]);
            Form1 form = new Form1();
            form.Show();
            Hid hid = (Hid)typeof(Form1).GetField("myHid", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(form);
            int dialogs = 0;
            System.Windows.Forms.Timer closer = new System.Windows.Forms.Timer { Interval = 100 };
            closer.Tick += (sender, e) =>
            {
                foreach (Form dialog in Application.OpenForms)
                    if (dialog.Modal)
                    {
                        dialog.Close();
                        dialogs++;
                        return;
                    }
            };
            closer.Start();
            try
            {
                ((Button)form.Controls["button2"]).PerformClick();
            }
            finally
            {
                File.Delete(bin);
            }
            ((Button)form.Controls["button2"]).PerformClick();
            closer.Dispose();

            Assert.Equal(2, dialogs);
            Assert.False(hid.Opened);
            form.Close();
        }

        [Fact]
        public void PointingAtAButton_SwapsItsImageAndBack()
        {
            Form1 form = new Form1();
            MethodInfo enter = typeof(Control).GetMethod("OnMouseEnter", BindingFlags.NonPublic | BindingFlags.Instance);
            MethodInfo leave = typeof(Control).GetMethod("OnMouseLeave", BindingFlags.NonPublic | BindingFlags.Instance);
            foreach (string name in new[] { "button1", "button2" })
            {
                Button button = (Button)form.Controls[name];
                Color normal = ((Bitmap)button.Image).GetPixel(0, 0);
                enter.Invoke(button, new object[] { EventArgs.Empty });
                Assert.NotEqual(normal, ((Bitmap)button.Image).GetPixel(0, 0));
                leave.Invoke(button, new object[] { EventArgs.Empty });
                Assert.Equal(normal, ((Bitmap)button.Image).GetPixel(0, 0));
            }
        }

        [Fact]
        public void ExitButton_ClosesTheWindow()
        {
            Form1 form = new Form1();
            form.Show();
            ((Button)form.Controls["button1"]).PerformClick();
            Assert.True(form.IsDisposed);
        }
    }
}
