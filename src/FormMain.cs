/*
 * Keeps the serial link to the radio, the 1024-byte memory image and the receive buffer as public
 * members for the tuning window, which is built with this form and shown modally. A receive
 * appends to receivedData starting at receiveLen, so sp_DataReceiveClear or sp_HandshakeReceive
 * must reset it first; the caller then compares receiveLen with the count it expected. The byte at
 * freqBandOffset picks the band name shown in the label.
 */
using System;
using System.IO.Ports;
using System.Windows.Forms;

namespace ALVATOR
{
    public partial class FormMain : Form
    {
        public SerialPort sp = new SerialPort();
        public string selSerialName = "";
        public int baudRate = 9600;
        public bool isEnglish = false;

        public byte[] programData = new byte[1024];
        public int freqBandOffset = 0x3d0;
        public int debugDataOffset = 0x1b0;
        public bool freqBandChange = true;

        public byte[] receivedData = new byte[256];
        public int receiveLen = 0;

        // Challenge sent at the start of a session; the last two bytes carry the random values.
        public byte[] HandshakeData = new byte[] { (byte)'B', (byte)'E', (byte)'A', (byte)'C', (byte)'O', (byte)'N', 0, 0 };

        private string[] freqBandName = { "134-176MHz", "240-260MHz", "330-390MHz", "400-480MHz", "400-520MHz" };

        public FormMain()
        {
            InitializeComponent();
            // A Read with no data for 500 ms throws TimeoutException, which is how sp_DataReceive
            // ends a receive.
            sp.ReadTimeout = 500;
            cbSerialPort.Items.AddRange(SerialPort.GetPortNames());
            // Selecting the first port raises SelectedIndexChanged, which copies its name into
            // selSerialName; with no ports the name stays empty.
            if (cbSerialPort.Items.Count > 0)
                cbSerialPort.SelectedIndex = 0;
            displaySet();
        }

        private void cbSerialPort_SelectedIndexChanged(object sender, EventArgs e)
        {
            selSerialName = cbSerialPort.Text;
        }

        private void btnDebug_Click(object sender, EventArgs e)
        {
            FormDebug form = new FormDebug(this);
            form.ShowDialog(this);
            // A form shown with ShowDialog is not disposed by closing it, hence the explicit
            // Dispose once the tuning window closes.
            form.Dispose();
        }

        public void programDataDefault()
        {
            Array.Clear(programData, 0, programData.Length);
        }

        public void displaySet()
        {
            // The band byte must be 0 to 4 to index freqBandName; after programDataDefault it is
            // 0, giving 134-176MHz.
            lblFreqBand.Text = "频段：" + freqBandName[programData[freqBandOffset]];
        }

        public void sp_Open()
        {
            // PortName cannot be changed while the port is open, so an open port is closed first;
            // data bits stay at SerialPort's default of 8.
            if (sp.IsOpen)
                sp.Close();
            sp.PortName = selSerialName;
            sp.BaudRate = baudRate;
            sp.StopBits = StopBits.One;
            sp.Parity = Parity.None;
            sp.Open();
        }

        public void sp_SendByte(byte b)
        {
            sp.Write(new byte[] { b }, 0, 1);
        }

        public void sp_SendData(byte[] data, int len)
        {
            sp.Write(data, 0, len);
        }

        public void sp_DataReceive(int n)
        {
            try
            {
                // Read returns at least one byte or throws, so the loop always advances: n = 8
                // arriving as 3 then 5 bytes ends with receiveLen 8. A 500 ms gap throws, ending
                // the receive with receiveLen short.
                while (receiveLen < n)
                    receiveLen += sp.Read(receivedData, receiveLen, n - receiveLen);
            }
            catch (TimeoutException) { }
        }

        /// <summary>
        /// A handshake reply has no fixed length: collects what arrives until the line is quiet.
        /// </summary>
        public void sp_HandshakeReceive()
        {
            receiveLen = 0;
            // Zeroing the first byte makes the signature check in IsHandshakeSuccess fail when
            // nothing arrives, instead of matching an earlier reply.
            receivedData[0] = 0;
            sp_DataReceive(receivedData.Length);
        }

        public void sp_DataReceiveClear()
        {
            // Drops bytes already waiting in the driver, so a late reply to an earlier command is
            // not taken as the answer to the next one.
            sp.DiscardInBuffer();
            Array.Clear(receivedData, 0, receivedData.Length);
            receiveLen = 0;
        }

        public bool sp_IsEqual(byte[] data, string text, int offset, int len)
        {
            for (int i = 0; i < len; i++)
            {
                // Each char is compared with a byte by its code, so text should be ASCII; offset +
                // len must lie within data and len within text.
                if (data[offset + i] != text[i])
                    return false;
            }
            return true;
        }

        public void sp_DataAppend(byte[] dst, int dstOffset, byte[] src, int srcOffset, int len)
        {
            Array.Copy(src, srcOffset, dst, dstOffset, len);
        }

        public byte getCheckSum(byte[] data, int len)
        {
            byte sum = 0;
            // The byte sum wraps modulo 256, so 200 + 100 gives 44; it always starts at index 0.
            for (int i = 0; i < len; i++)
                sum += data[i];
            return sum;
        }

        public void SendHandshakeData(byte r1, byte r2)
        {
            // Cloning keeps the random bytes out of the shared template, whose last two bytes stay
            // zero.
            byte[] data = (byte[])HandshakeData.Clone();
            data[6] = r1;
            data[7] = r2;
            sp_SendData(data, data.Length);
        }

        public bool IsHandshakeSuccess(byte[] reply, byte r1, byte r2)
        {
            for (int i = 0; i < 6; i++)
            {
                if (reply[i] != HandshakeData[i])
                    return false;
            }
            // A good reply needs at least nine bytes: the six signature bytes echoed, the two
            // random bytes, then 0x06 at index 8.
            return reply[6] == r1 && reply[7] == r2 && reply[HandshakeData.Length] == 0x06;
        }
    }
}
