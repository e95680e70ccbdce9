/*
 * Uploads a firmware image over USB HID. A .bin file is loaded from the startup folder or an Open
 * dialog, zero-padded to 262144 bytes, and sent as 64-byte frames. Each frame holds a command
 * byte, a packet number in bytes 4–7 and a payload. The host keeps the byte sum of the last frame
 * in m_checkSum and waits for a reply echoing it. myhid_DataReceived moves m_CmdState from connect
 * to packet sync to upload to run, and sends the next frame only after a matching reply. A UI
 * timer reads the same state to drive the progress bar and status text.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using HID;
using System.IO;
using System.Security.Cryptography;


namespace USB_ISP
{
    public partial class Form1 : Form
    {
        /// <summary>
        /// The HID connection used for every write; its DataReceived event drives the reply state
        /// machine.
        /// </summary>
        private Hid myHid = new Hid();
        /// <summary>
        /// The handle returned by OpenDevice; it is only compared with -1 to detect failure.
        /// </summary>
        private IntPtr myHidPtr = new System.IntPtr();
        /// <summary>
        /// The current upload step, which selects how the next reply is handled and what
        /// timer1_Tick shows. Only CONNECT, SYNC_PACKNO, UPDATE_APROM and RUN_APROM are ever
        /// assigned here.
        /// </summary>
        CmdID m_CmdState = CmdID.CMD_CONNECT;
        /// <summary>
        /// Replaced by the reply buffer on every report; the initial array is never read.
        /// </summary>
        byte[] RecDataBuffer = new byte[65];
        /// <summary>
        /// The packet number for the next frame. It steps by 2 after each send, and a reply must
        /// carry m_uCmdIndex - 1, which is the sent number plus one. For example, sync sends 1, the
        /// index moves to 3, and a reply numbered 2 is accepted.
        /// </summary>
        int m_uCmdIndex;
        /// <summary>
        /// The byte sum of the last frame sent; a reply is accepted only if its first two bytes
        /// equal it.
        /// </summary>
        ushort m_checkSum;
        byte[] m_bin;                                   /* store input bin file data */
        /// <summary>
        /// The unpadded image length. It is sent in the first upload frame, ends the upload and is
        /// the progress denominator.
        /// </summary>
        Int64 m_binLength;                              /* record binary file length */
        /// <summary>
        /// After the final frame this can pass m_binLength, because that frame still advances by a
        /// full 56.
        /// </summary>
        Int64 m_binIndex;                                /* using to index the array */
        Boolean bChooseFlag;				/* check the file is chosen */
        /// <summary>
        /// The cursor position inside the form when the button went down, so that point stays under
        /// the cursor while dragging.
        /// </summary>
        Point mPoint;
        /**********************************************************
        * USB command frame
        * Command ID          Description
        * 0xA0   CMD_UPDATE_APROM        Update APROM.
        * 0xA1   CMD_UPDATE_CONFIG       Update CONFIG, CONFIG difinition can refer ISP manual update config section.
        * 0xC2   CMD_UPDATE_WOERASE      Update Flash without earse flash. Program speed better than CMD_UPDATE_APROM
        * 0xC8   CMD_READ_CHECKSUM       Read checksum of APROM and LDROM
        * 0xC9   CMD_WRITE_CHECKSUM      Write flash checksum to PC
        * 0xA3   CMD_ERASE_ALL           Earse all Applicatin Code(APROM and LDROM),and set CONFIG to factory settings.
        * 0xA2   CMD_READ_CONFIG         Read CONFIG
        * 0xAA   CMD_APROM_SIZE          Read APROM size.
        * 0xB1   CMD_GET_DEVICEID        Get part number
        * 0xB2   CMD_GET_FLASH_DID       Get Flash ID
        * 0xAB   CMD_RUN_APROM           CPU go to APROM,if chip in ICE mode,CPU will execute from LDROM even CMD_RUN_APROM is given.
        * 0xAC   CMD_RUN_LDROM           CPU go to LDROM,if chip in ICE mode,CPU will execute from LDROM even CMD_RUN_APROM is given.
        * 0xAD   CMD_RESET               CPU reset
        * 0xAE   CMD_CONNECT             Check this device is a BPI device,if yes, ACK
        * 0xC3   CMD_UPDATE_DATAFLASH    Update Dataflash
        * 0xFF   CMD_RESEND_PACKET       Resend packet
        *  
        **********************************************************/
        enum CmdID : byte
        {
            /// <summary>
            /// Command frames put one of these values in byte 0; m_CmdState reuses the same values
            /// as host states.
            /// </summary>
            CMD_GET_VERSION     =   0xA6,
            CMD_UPDATE_APROM    =   0xA0,
            CMD_SYNC_PACKNO     =   0xA4,
            CMD_UPDATE_CONFIG   =   0xA1,
            CMD_UPDATE_WOERASE  =	0xC2,
            CMD_READ_CHECKSUM   =   0xC8,
            CMD_WRITE_CHECKSUM  =   0xC9,
            CMD_ERASE_ALL       =	0xA3,
            CMD_READ_CONFIG     =	0xA2,
            CMD_APROM_SIZE      =	0xAA,	
            CMD_GET_DEVICEID    =	0xB1,
            CMD_GET_FLASH_DID   =	0xB2,
            CMD_RUN_APROM       =   0xAB,
            CMD_RUN_LDROM       =   0xAC,
            CMD_RESET           =	0xAD,
            CMD_CONNECT         =   0xAE,	
            CMD_UPDATE_DATAFLASH=	0xC3,	
            CMD_RESEND_PACKET   =   0xFF,
        }
        /// <summary>
        /// No device is opened here; that happens only when Start is clicked.
        /// </summary>
        public Form1()
        {
            InitializeComponent();
            initGlobals();
            myHid.DataReceived += new EventHandler<report>(myhid_DataReceived);
            myHid.DeviceRemoved += new EventHandler(myhid_DeviceRemoved);
        }
        
        /// <summary>
        /// Loads the first .bin file in the startup folder, replacing any file picked with Open. If
        /// the device is not open yet, it opens the device by vendor and product ID and sends the
        /// connect frame. Replies then drive the rest of the upload.
        /// </summary>
        private void button2_Click(object sender, EventArgs e)
        {
            DirectoryInfo dir_info = new DirectoryInfo(Application.StartupPath);
            FileInfo[] files = dir_info.GetFiles();
            updateStateLabel.Text = "";
            updateStateLabel.Visible = true;
            // Only the first .bin in GetFiles order is tried. If that file is too large, the click
            // ends and the previous image stays loaded.
            foreach(FileInfo f in files){
                if (f.Extension.Equals(".bin")){
                    string fileName = f.FullName;
                    FileStream file = new FileStream(fileName, FileMode.Open);
                    Console.Write("File Size:{0}\n", file.Length);
                    // 262144 bytes (0x40000) is also the size of the buffer created in
                    // initGlobals.
                    if (file.Length > 262144)
                    {
                        file.Close();
                        MessageBox.Show("Binary file is too large", "Error");
                        return;
                    }
                    BinaryReader binFile = new BinaryReader(file);
                    m_bin = binFile.ReadBytes((int)file.Length);
                    // m_binLength keeps the real size, while m_bin.Length becomes 262144 after the
                    // resize.
                    m_binLength = file.Length;
                    bChooseFlag = true;
                    // Padding to the full size lets the packet builders copy past the end of the
                    // image, up to the end of m_bin.
                    Array.Resize(ref m_bin, 262144);

                    file.Close();
                    file.Dispose();
                    break;
                }
                
            }

            progressBar1.Value = 0;   /*Reset the progress bar value*/
            // bChooseFlag may already be true from an earlier Open or Start, so with no .bin in
            // the folder the previously loaded image is uploaded.
            if (bChooseFlag == true){
                m_binIndex = 0;

                // If the device is already open, nothing is sent, and the click only reloads the
                // file and clears the progress bar.
                if(!myHid.Opened)
                {
                    ushort vendorid = 0x0416;
                    ushort productid = 0x3F00;
                    if((myHidPtr = myHid.OpenDevice(vendorid, productid)) != (IntPtr)(-1))
                    {
                        Console.WriteLine("Start:" + DateTime.Now);
                        // Every later frame is sent from myhid_DataReceived.
                        CMD_connect();
                        progressBar1.Value = 0;   /* Reset the progress bar value */
                        timer1.Enabled = true;
                        updateStateLabel.Text = "Start Update...";
                    }
                    else
                    {
                        MessageBox.Show("Fail to find device\nPlease check connection", "Error");
                    }
                }
            }
            else{
                MessageBox.Show("No binary file", "Error");
            }
        }
        /// <summary>
        /// Adds the first len bytes into a ushort, which wraps modulo 65536. A 64-byte frame sums
        /// to at most 64 × 255 = 16320. The connect frame, for example, has 0xAE (174) in byte 0
        /// and 18 in byte 4, so its sum is 192.
        /// </summary>
        ushort Checksum(byte[] buf, byte len)
        {
            int i;
            ushort sum = 0;
            for (i = 0; i < len; i++){
                sum += buf[i];
            }
            return sum;
        }
        /// <summary>
        /// Reads the echoed checksum from bytes 0–1 and the packet number from bytes 4–7, in host
        /// byte order through BitConverter. A reply that does not match leaves the state unchanged
        /// and sends nothing, so the exchange waits for another report.
        /// </summary>
        protected void myhid_DataReceived(object sender, report e)
        {
            RecDataBuffer = e.reportBuff;
            ushort chksum = BitConverter.ToUInt16(RecDataBuffer, 0);
            Int32 packetnum = BitConverter.ToInt32(RecDataBuffer, 4); 
            switch (m_CmdState){
                // The connect reply is checked only against the checksum; its packet number is not
                // compared.
                case CmdID.CMD_CONNECT:
                    if (m_checkSum != chksum)
                        break;
                    CMD_syncpackno();
                    m_CmdState = CmdID.CMD_SYNC_PACKNO;
                    break;
                case CmdID.CMD_SYNC_PACKNO:
                    // After the sync frame m_uCmdIndex is 3, so the reply must carry packet number
                    // 2.
                    if (m_checkSum != chksum || (m_uCmdIndex - 1) != packetnum)
                        break;
                    // The state changes before the first data frame goes out, so that frame's
                    // reply is matched in the upload case.
                    m_CmdState = CmdID.CMD_UPDATE_APROM;
                    CMD_startSendAPROM();
                    break;
                case CmdID.CMD_UPDATE_APROM:
                    if (m_checkSum == chksum && (m_uCmdIndex - 1) == packetnum){
                        // For a 100-byte image, 48 bytes are sent and then 56, the last 4 coming
                        // from zero padding. After the second reply m_binIndex is 104, which is at
                        // least 100, so the run command follows.
                        if (m_binIndex >= m_binLength){
                            m_CmdState = CmdID.CMD_RUN_APROM;
                            sendRunAPROM();

                            Console.WriteLine("Finish:" + DateTime.Now);
                        }
                        else
                            sendAPROM();
                    }
                    break;
                // Replies after the run command are ignored; timer1_Tick reports success from this
                // state alone.
                case CmdID.CMD_RUN_APROM:
                    break;
                default:
                    break;
            }
        }
        /// <summary>
        /// Does nothing: removing the device leaves m_CmdState and the timer as they are.
        /// </summary>
        protected void myhid_DeviceRemoved(object sender, EventArgs e) 
        {
           
        }

        /// <summary>
        /// Sets the connect packet number and an empty 0x40000-byte image; it is called from the
        /// constructor.
        /// </summary>
        void initGlobals()
        {
            m_uCmdIndex = 18;
            m_bin = new byte[0x40000];
            bChooseFlag = false;
        }
        
        
        /// <summary>
        /// Packet number 18 goes into bytes 4–7 little-endian (hex 12 00 00 00). The state is reset
        /// to CMD_CONNECT, so each Start begins at the first step. The 3 set afterwards is
        /// overwritten with 1 by CMD_syncpackno.
        /// </summary>
        void CMD_connect()
        {
            byte[] bufTxdata = new byte[64];    /* data buffer */
            m_uCmdIndex = 18;
            bufTxdata[0] = (byte)CmdID.CMD_CONNECT;
            bufTxdata[4] = (byte)(m_uCmdIndex & 0x000000FF);
            bufTxdata[5] = (byte)((m_uCmdIndex & 0x0000FF00) >> 8);
            bufTxdata[6] = (byte)((m_uCmdIndex & 0x00FF0000) >> 16);
            bufTxdata[7] = (byte)((m_uCmdIndex & 0xFF000000) >> 24);
            m_checkSum = Checksum(bufTxdata, 64);
            m_uCmdIndex = 3;
            m_CmdState = CmdID.CMD_CONNECT;
            myHid.Write(new report(0, bufTxdata));
        }
        /// <summary>
        /// Sends packet number 1 with 0x01 in byte 8. The index then moves to 3, which sets the
        /// expected reply number 2 and numbers the first data frame.
        /// </summary>
        void CMD_syncpackno()
        {
            byte[] bufTxdata = new byte[64];
            m_uCmdIndex = 1;
            bufTxdata[0] = (byte)CmdID.CMD_SYNC_PACKNO;
            bufTxdata[4] = (byte)(m_uCmdIndex & 0x000000FF);
            bufTxdata[5] = (byte)((m_uCmdIndex & 0x0000FF00) >> 8);
            bufTxdata[6] = (byte)((m_uCmdIndex & 0x00FF0000) >> 16);
            bufTxdata[7] = (byte)((m_uCmdIndex & 0xFF000000) >> 24);
            bufTxdata[8] = 0x01;
            m_checkSum = Checksum(bufTxdata, 64);
            myHid.Write(new report(0, bufTxdata));
            m_uCmdIndex += 2;
        }
        /// <summary>
        /// Same layout as the sync frame but without byte 8. It updates m_checkSum and m_uCmdIndex
        /// but not m_CmdState, so its reply is handled by whatever case is current.
        /// </summary>
        void CMD_getversion()
        {
            byte[] bufTxdata = new byte[64];    /* data buffer */
            /*include total 64 bytes */
            m_uCmdIndex = 1;
            bufTxdata[0] = (byte)CmdID.CMD_GET_VERSION;
            bufTxdata[4] = (byte)(m_uCmdIndex & 0x000000FF);
            bufTxdata[5] = (byte)((m_uCmdIndex & 0x0000FF00) >> 8);
            bufTxdata[6] = (byte)((m_uCmdIndex & 0x00FF0000) >> 16);
            bufTxdata[7] = (byte)((m_uCmdIndex & 0xFF000000) >> 24);
            m_checkSum = Checksum(bufTxdata, 64);
            myHid.Write(new report(0, bufTxdata));
            m_uCmdIndex += 2;
      
        }
        /// <summary>
        /// Same frame shape with CMD_GET_DEVICEID and packet number 1.
        /// </summary>
        void CMD_deviceID()
        {
            byte[] bufTxdata = new byte[64];    /* data buffer */
            /*include total 64 bytes */
            m_uCmdIndex = 1;
            bufTxdata[0] = (byte)CmdID.CMD_GET_DEVICEID;
            bufTxdata[4] = (byte)(m_uCmdIndex & 0x000000FF);
            bufTxdata[5] = (byte)((m_uCmdIndex & 0x0000FF00) >> 8);
            bufTxdata[6] = (byte)((m_uCmdIndex & 0x00FF0000) >> 16);
            bufTxdata[7] = (byte)((m_uCmdIndex & 0xFF000000) >> 24);
            m_checkSum = Checksum(bufTxdata, 64);
            myHid.Write(new report(0, bufTxdata));
            m_uCmdIndex += 2;
        }
        /// <summary>
        /// Same frame shape with CMD_ERASE_ALL and packet number 1; m_CmdState is left unchanged.
        /// </summary>
        void CMD_erase_all()
        {
            byte[] bufTxdata = new byte[64];    /* data buffer */
            /*include total 64 bytes */
            m_uCmdIndex = 1;
            bufTxdata[0] = (byte)CmdID.CMD_ERASE_ALL;
            bufTxdata[4] = (byte)(m_uCmdIndex & 0x000000FF);
            bufTxdata[5] = (byte)((m_uCmdIndex & 0x0000FF00) >> 8);
            bufTxdata[6] = (byte)((m_uCmdIndex & 0x00FF0000) >> 16);
            bufTxdata[7] = (byte)((m_uCmdIndex & 0xFF000000) >> 24);
            m_checkSum = Checksum(bufTxdata, 64);
            myHid.Write(new report(0, bufTxdata));
            m_uCmdIndex += 2;
        }
        /// <summary>
        /// Address 0 goes in bytes 8–11, the real image length little-endian in bytes 12–15, and
        /// the first 48 image bytes in bytes 16–63. A 1000-byte image, for example, puts E8 03 00
        /// 00 in bytes 12–15.
        /// </summary>
        void CMD_startSendAPROM()
        {
            byte[] bufTxdata = new byte[64];    /* data buffer */
            bufTxdata[0] = (byte)CmdID.CMD_UPDATE_APROM;
            bufTxdata[4] = (byte)(m_uCmdIndex & 0x000000FF);
            bufTxdata[5] = (byte)((m_uCmdIndex & 0x0000FF00) >> 8);
            bufTxdata[6] = (byte)((m_uCmdIndex & 0x00FF0000) >> 16);
            bufTxdata[7] = (byte)((m_uCmdIndex & 0xFF000000) >> 24);
            /* APROM address = 0, continuous 0bytes */
            bufTxdata[8] = 0x0;
            /* bin file length */
            bufTxdata[12] = (byte)((m_binLength & 0x000000FF));
            bufTxdata[13] = (byte)((m_binLength & 0x0000FF00) >> 8);
            bufTxdata[14] = (byte)((m_binLength & 0x00FF0000) >> 16);
            bufTxdata[15] = (byte)((m_binLength & 0xFF000000) >> 24);
            Array.Copy(m_bin, 0, bufTxdata, 16, 48);
            m_binIndex = 48;
            m_checkSum = Checksum(bufTxdata, 64);
            myHid.Write(new report(0, bufTxdata));
            m_uCmdIndex += 2;
        }
        /// <summary>
        /// Bytes 0–3 stay zero, so the frame carries no command byte; bytes 8–63 hold the next 56
        /// image bytes.
        /// </summary>
        void sendAPROM()
        {
            byte[] bufTxdata = new byte[64];    /* data buffer */
            bufTxdata[4] = (byte)(m_uCmdIndex & 0x000000FF);
            bufTxdata[5] = (byte)((m_uCmdIndex & 0x0000FF00) >> 8);
            bufTxdata[6] = (byte)((m_uCmdIndex & 0x00FF0000) >> 16);
            bufTxdata[7] = (byte)((m_uCmdIndex & 0xFF000000) >> 24);
            // The last packet of an image near 262144 bytes takes only what is left of m_bin; the
            // rest of it stays zero.
            Array.Copy(m_bin, m_binIndex, bufTxdata, 8, Math.Min(56, m_bin.Length - m_binIndex));
            // Always advances by 56, even when fewer bytes were copied. A 262144-byte image has 16
            // bytes left at offset 262128, and the index ends at 262184, which stops the upload.
            m_binIndex += 56;
            m_checkSum = Checksum(bufTxdata, 64);
            myHid.Write(new report(0, bufTxdata));
            m_uCmdIndex += 2;
        }
        /// <summary>
        /// The handler sets CMD_RUN_APROM just before this call.
        /// </summary>
        void sendRunAPROM()
        {
            byte[] bufTxdata = new byte[64];
            bufTxdata[0] = (byte)CmdID.CMD_RUN_APROM;
            bufTxdata[4] = (byte)(m_uCmdIndex & 0x000000FF);
            bufTxdata[5] = (byte)((m_uCmdIndex & 0x0000FF00) >> 8);
            bufTxdata[6] = (byte)((m_uCmdIndex & 0x00FF0000) >> 16);
            bufTxdata[7] = (byte)((m_uCmdIndex & 0xFF000000) >> 24);
            m_checkSum = Checksum(bufTxdata, 64);
            myHid.Write(new report(0, bufTxdata));
            m_uCmdIndex += 2;
        }

        /// <summary>
        /// Loads the chosen file the same way the Start search does; cancelling keeps the previous
        /// image. The working directory is saved before the dialog and restored after it.
        /// </summary>
        private void button3_Click(object sender, EventArgs e)
        {
            /* get current Directory */
            string curDirectory = Directory.GetCurrentDirectory();

            OpenFileDialog openBinFileDialog = new OpenFileDialog();
            openBinFileDialog.InitialDirectory = Application.StartupPath + "\\";
            openBinFileDialog.CheckPathExists = true;                       /*if file path is wrong, it will show warning*/
            openBinFileDialog.Title = "Please Select bin file";             /*set the display of dialog title*/
            openBinFileDialog.Filter = "Binary files(*.bin)|*.bin";         /*set the dialog filter*/
            
            if (openBinFileDialog.ShowDialog() == DialogResult.OK)
            {
                string fileName = openBinFileDialog.FileName;           /*keep selected file path string */
                FileStream file = new FileStream(fileName, FileMode.Open);      /*new file stream */
                Console.Write("File Size:{0}\n", file.Length);
                if(file.Length > 262144)
                {
                    file.Close();
                    MessageBox.Show("Binary file is too large", "Error");
                    return;
                }
                BinaryReader binFile = new BinaryReader(file);            /*read file stream to binReader*/
                m_bin = binFile.ReadBytes((int)file.Length);              /*file stream to bin array */
                m_binLength = file.Length;
                bChooseFlag = true;
                // Same padding as the automatic file search.
                Array.Resize(ref m_bin, 262144);
                
                file.Close();       /* close file stream */
                file.Dispose();
            }
            Directory.SetCurrentDirectory(curDirectory);
        }

        /// <summary>
        /// m_binIndex is clamped to the real length, so the overshoot of the last frame shows as
        /// 100. For example, 496 of 1000 bytes gives 49.
        /// </summary>
        private void timer1_Tick(object sender, EventArgs e)
        {
            if (m_CmdState == CmdID.CMD_UPDATE_APROM)
                progressBar1.Value = (int)(Math.Min(m_binIndex, m_binLength) * 100 / m_binLength);
            else if (m_CmdState == CmdID.CMD_RUN_APROM)
            {
                progressBar1.Value = 100;
                updateStateLabel.Text = "Update successfully";
                timer1.Enabled = false;
            }
        }

        /// <summary>
        /// The form has FormBorderStyle.None, so this button is its close control.
        /// </summary>
        private void button1_Click_1(object sender, EventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// This and the next three handlers swap each button's image for its hover variant and
        /// back.
        /// </summary>
        private void startBtnMouseEnterEvent(object sender, EventArgs e)
        {
            button2.Image = USB_ISP.Properties.Resources.start_mo;
        }

        private void startBtnMouseLeaveEvent(object sender, EventArgs e)
        {
            button2.Image = USB_ISP.Properties.Resources.start;
        }

        private void exitBtnMouseEnterEvent(object sender, EventArgs e)
        {
            button1.Image = USB_ISP.Properties.Resources.Exit_mo;
        }

        private void exitBtnMouseLeaveEvent(object sender, EventArgs e)
        {
            button1.Image = USB_ISP.Properties.Resources.Exit;
        }

        private void form1MouseDown(object sender, MouseEventArgs e)
        {
            mPoint.X = e.X;
            mPoint.Y = e.Y;
        }

        /// <summary>
        /// With the left button held, the form's Location becomes the screen cursor minus the grab
        /// offset. A grab at (10, 5) with the cursor at (300, 200) puts the form at (290, 195).
        /// </summary>
        private void form1MouseMove(object sender, MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Left)
            {
                Point myPosition = MousePosition;
                myPosition.Offset(-mPoint.X, -mPoint.Y);
                Location = myPosition;
            }
        }
    }
}
