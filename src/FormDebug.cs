/*
 * Edits the block of per-frequency tuning bytes inside the parent form's programData image and
 * exchanges it with a radio over the parent form's serial port. The constructor builds a grid of
 * numeric boxes, and each box's Tag holds that cell's offset inside the debug block. display
 * copies bytes into the grid, and every edit is written back to programData. Three blocking loops
 * (read, write and live-debug entry) run as state machines on the UI thread and share the state
 * and handshakeTimes fields. Each loop resets them before returning and reads replies through the
 * parent's receivedData buffer and receiveLen counter, which it clears after every exchange. Once
 * live debug is entered, each edit is also sent to the radio as a four-byte frame until the
 * session is paused or exited.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Security.Cryptography;
using System.IO;
using System.IO.Ports;
using System.IO.Pipes;

namespace ALVATOR
{
    public partial class FormDebug : Form
    {
        /// <summary>
        /// Owner of the shared programData image, the serial port and all send/receive helpers;
        /// every radio exchange and data offset here goes through it.
        /// </summary>
        private FormMain parentForm;
        /// <summary>
        /// Step of whichever protocol loop is running (0 handshake, 1 model check, 2 header read, 3
        /// block transfer); each loop sets it back to 0 on every exit path so the next loop starts
        /// with the handshake.
        /// </summary>
        private int state = 0;
        /// <summary>
        /// Counts handshake replies that failed, toward the limit of three; reset on success and on
        /// giving up.
        /// </summary>
        private int handshakeTimes = 0;
        /// <summary>
        /// Set true after the block is read from the radio, and false after it is saved to or
        /// loaded from a file.
        /// </summary>
        private bool saveAsFlg = false;
        /// <summary>
        /// Path of the last .dbg file saved or loaded.
        /// </summary>
        private string saveFileName = "";
        /// <summary>
        /// True while the radio is in debug mode, from a successful debugEnter until an 'E' frame
        /// is acknowledged; it decides whether button6 enters or exits and whether closing sends
        /// 'E'.
        /// </summary>
        private bool isEnterDebug = false;
        /// <summary>
        /// True while edits are forwarded live; cleared by pause ('S') or exit, and only debugEnter
        /// sets it again.
        /// </summary>
        private bool isDebuging = false;
        /// <summary>
        /// Reusable four-byte live frame: command letter, then two bytes of address (or zeros),
        /// then a value byte.
        /// </summary>
        private byte[] realTimeDebugData = new byte[4];
        /// <summary>
        /// Size of the debug block in bytes; it is used for radio transfers, file saves and the
        /// exact length check on file loads.
        /// </summary>
        private int debugDataLen = 176;

        // 调试数据表：每行一个频点，每列一个参数（调试数据中各占16字节）
        private Label[] lblFreq = new Label[7];
        /// <summary>
        /// Indexed [row, parameter] to match the 7 by 11 layout built in the constructor.
        /// </summary>
        private NumericUpDown[,] nudDebug = new NumericUpDown[7, 11];

        /// <summary>
        /// Builds the grid in code instead of the designer; all 7 rows are created, and dispSet
        /// later hides those the selected band does not use.
        /// </summary>
        public FormDebug(FormMain parent)
        {
            InitializeComponent();
            parentForm = parent;

            // Column headers sit 74 pixels apart starting at x = 80, the same x positions the
            // numeric boxes use below.
            for (int k = 0; k < 11; k++)
            {
                Label label = new Label();
                label.AutoSize = true;
                label.Location = new Point(80 + 74 * k, 15);
                label.Text = "参数" + (k + 1);
                tabPage1.Controls.Add(label);
            }
            // Rows are 50 pixels apart; labels start 3 pixels lower than the boxes so their text
            // lines up with the box text.
            for (int i = 0; i < 7; i++)
            {
                lblFreq[i] = new Label();
                lblFreq[i].AutoSize = true;
                lblFreq[i].Location = new Point(10, 43 + 50 * i);
                tabPage1.Controls.Add(lblFreq[i]);
                for (int k = 0; k < 11; k++)
                {
                    nudDebug[i, k] = new NumericUpDown();
                    nudDebug[i, k].Maximum = 255;
                    nudDebug[i, k].Location = new Point(80 + 74 * k, 40 + 50 * i);
                    nudDebug[i, k].Size = new Size(64, 21);
                    // Offset within the debug block: each parameter takes 16 bytes, and the row
                    // picks the byte inside them. For row 2 and parameter 4 (k = 3), the Tag is
                    // 16*3+2 = 50. The largest Tag is 16*10+6 = 166, which stays below the
                    // 176-byte block.
                    nudDebug[i, k].Tag = 16 * k + i;
                    nudDebug[i, k].ValueChanged += new EventHandler(nudDebug_ValueChanged);
                    tabPage1.Controls.Add(nudDebug[i, k]);
                }
            }
        }

        /// <summary>
        /// Order matters here. The band selector is set first with the change prompt suppressed,
        /// then the layout is sized for that band, then the grid is filled.
        /// </summary>
        private void FormDebug_Load(object sender, EventArgs e)
        {
            // Setting SelectedIndex raises SelectedIndexChanged; with this flag false the handler
            // skips its clear-data prompt for this programmatic change.
            parentForm.freqBandChange = false;
            // The stored band byte is used directly as the combo index, so it must be a valid item
            // index.
            cbFreqBand.SelectedIndex = parentForm.programData[parentForm.freqBandOffset];
            parentForm.freqBandChange = true;
            dispSet();
            display();
        }

        /// <summary>
        /// Copies the debug block from programData into the grid. Each assignment that changes a
        /// box's Value raises nudDebug_ValueChanged, which writes the same byte back. If isDebuging
        /// were true, that handler would also send each changed cell to the radio.
        /// </summary>
        private void display()
        {
            for (int i = 0; i < 7; i++)
            {
                for (int k = 0; k < 11; k++)
                {
                    // A byte always fits the box range, since Minimum keeps its default of 0 and
                    // Maximum is 255.
                    nudDebug[i, k].Value = parentForm.programData[parentForm.debugDataOffset + (int)nudDebug[i, k].Tag];
                }
            }
        }

        /// <summary>
        /// Writes an edited cell into programData. During a live debug session, it also pushes that
        /// byte to the radio and waits for a one-byte ACK (0x06).
        /// </summary>
        private void nudDebug_ValueChanged(object sender, EventArgs e)
        {
            NumericUpDown nud = (NumericUpDown)sender;
            int addr = parentForm.debugDataOffset + (int)nud.Tag;
            // The image is updated first, so the edit is kept locally even if the radio does not
            // answer.
            parentForm.programData[addr] = (byte)nud.Value;
            // False before debugEnter finishes and after a pause or exit, so edits then stay local
            // only.
            if (isDebuging)
            {
                realTimeDebugData[0] = (byte)'W';  //实时调试
                // The frame carries the absolute programData address (debugDataOffset plus the
                // Tag), high byte first.
                realTimeDebugData[1] = (byte)(addr >> 8);
                realTimeDebugData[2] = (byte)addr;
                realTimeDebugData[3] = (byte)nud.Value;
                // Clears the reply count before sending so that sp_DataReceive's count reflects
                // only this reply.
                parentForm.receiveLen = 0;
                parentForm.sp_SendData(realTimeDebugData, realTimeDebugData.Length);
                parentForm.sp_DataReceive(1);

                // Success requires exactly one byte and that byte to be 0x06; anything else shows
                // the no-answer message, but the edit stays in programData.
                if (parentForm.sp_IsEqual(parentForm.receivedData, "\u0006", 0, 1) && (parentForm.receiveLen == 1))
                {
                    return;
                }
                MessageBox.Show("无应答", "提示");
            }
        }

        /// <summary>
        /// Shows the first rows label-and-box lines and hides the rest; rows of 7 or more shows all
        /// of them.
        /// </summary>
        private void visibleRows(int rows)
        {
            for (int i = 0; i < 7; i++)
            {
                lblFreq[i].Visible = i < rows;
                for (int k = 0; k < 11; k++)
                {
                    nudDebug[i, k].Visible = i < rows;
                }
            }
        }

        /// <summary>
        /// All seven labels get text, including hidden rows. For startFreq 330 and step 20, the
        /// labels are 330, 350, 370, 390… MHz.
        /// </summary>
        private void textRows(int startFreq, int stepFreq)
        {
            for (int i = 0; i < 7; i++)
            {
                // Integer addition happens before string concatenation because of the parentheses,
                // so the label shows the sum and not the two numbers joined.
                lblFreq[i].Text = (startFreq + stepFreq * i) + "MHz";
            }
        }

        /// <summary>
        /// Row counts per band index used by dispSet: 3, 2, 4, 5 and 7.
        /// </summary>
        private void visible134to176() { visibleRows(3); }
        private void visible240to260() { visibleRows(2); }
        private void visible330to390() { visibleRows(4); }
        private void visible400to480() { visibleRows(5); }
        private void visible400to520() { visibleRows(7); }

        /// <summary>
        /// Labels per band. 134 with step 21 gives 134, 155 and 176 in the three visible rows; 400
        /// with step 20 gives 400 to 480 in five rows, or 400 to 520 in seven.
        /// </summary>
        private void text134to176() { textRows(134, 21); }
        private void text240to260() { textRows(240, 20); }
        private void text330to390() { textRows(330, 20); }
        private void text400to480() { textRows(400, 20); }
        private void text400to520() { textRows(400, 20); }

        /// <summary>
        /// Resizes the form to fit the selected band's rows and moves the bottom bar of progress
        /// bars and buttons below the tab control. The tab height is 45 + 50 × rows; the form
        /// height is the tab height + 215, and the bar's y is the tab height + 138. For example, 3
        /// rows give a tab height of 195, a form height of 410 and a bar at y = 333.
        /// </summary>
        private void dispSet()
        {
            switch (cbFreqBand.SelectedIndex)
            {
                case 0:
                    // Band index 0: three rows.
                    tabControl1.Size = new Size(910, 195);
                    this.Size = new Size(950, 410);
                    progressBar1.Location = new Point(10, 333);
                    button1.Location = new Point(230, 331);
                    progressBar2.Location = new Point(315, 333);
                    button2.Location = new Point(535, 331);
                    button5.Location = new Point(625, 331);
                    button3.Location = new Point(690, 331);
                    button4.Location = new Point(755, 331);
                    button6.Location = new Point(830, 331);
                    visible134to176();
                    text134to176();
                    break;
                case 1:
                    tabControl1.Size = new Size(910, 145);
                    this.Size = new Size(950, 360);
                    progressBar1.Location = new Point(10, 283);
                    button1.Location = new Point(230, 281);
                    progressBar2.Location = new Point(315, 283);
                    button2.Location = new Point(535, 281);
                    button5.Location = new Point(625, 281);
                    button3.Location = new Point(690, 281);
                    button4.Location = new Point(755, 281);
                    button6.Location = new Point(830, 281);
                    visible240to260();
                    text240to260();
                    break;
                case 2:
                    tabControl1.Size = new Size(910, 245);
                    this.Size = new Size(950, 460);
                    progressBar1.Location = new Point(10, 383);
                    button1.Location = new Point(230, 381);
                    progressBar2.Location = new Point(315, 383);
                    button2.Location = new Point(535, 381);
                    button5.Location = new Point(625, 381);
                    button3.Location = new Point(690, 381);
                    button4.Location = new Point(755, 381);
                    button6.Location = new Point(830, 381);
                    visible330to390();
                    text330to390();
                    break;
                case 3:
                    tabControl1.Size = new Size(910, 295);
                    this.Size = new Size(950, 510);
                    progressBar1.Location = new Point(10, 433);
                    button1.Location = new Point(230, 431);
                    progressBar2.Location = new Point(315, 433);
                    button2.Location = new Point(535, 431);
                    button5.Location = new Point(625, 431);
                    button3.Location = new Point(690, 431);
                    button4.Location = new Point(755, 431);
                    button6.Location = new Point(830, 431);
                    visible400to480();
                    text400to480();
                    break;
                case 4:
                    tabControl1.Size = new Size(910, 395);
                    this.Size = new Size(950, 610);
                    progressBar1.Location = new Point(10, 533);
                    button1.Location = new Point(230, 531);
                    progressBar2.Location = new Point(315, 533);
                    button2.Location = new Point(535, 531);
                    button5.Location = new Point(625, 531);
                    button3.Location = new Point(690, 531);
                    button4.Location = new Point(755, 531);
                    button6.Location = new Point(830, 531);
                    visible400to520();
                    text400to520();
                    // An index outside 0 to 4 changes nothing in the layout; the form is still
                    // centred.
                    break;
            }
            // Re-centres because the form height changes with the band.
            this.CenterToParent();
        }

        /// <summary>
        /// Changing the band in the UI resets all channel and debug data after the user confirms.
        /// Declining puts the selection back without another prompt.
        /// </summary>
        private void cbFreqBand_SelectedIndexChanged(object sender, EventArgs e)
        {
            // False while code sets SelectedIndex itself (on load and when the user declines), so
            // those changes are not treated as user band changes.
            if (parentForm.freqBandChange)
            {
                DialogResult result = MessageBox.Show("频段已改变，信道、调试数据将被清空！", "Radio", MessageBoxButtons.YesNo);
                if (result == DialogResult.Yes)
                {
                    // Defaults are restored before the band byte is written, so the reset does not
                    // overwrite the new band.
                    parentForm.programDataDefault();
                    // The band index is stored as one byte in the image; the radio gets it later
                    // through writeHandle's final frame.
                    parentForm.programData[parentForm.freqBandOffset] = (byte)((ComboBox)sender).SelectedIndex;
                    parentForm.displaySet();

                    display();

                    dispSet();
                }
                else if (result == DialogResult.No)
                {
                    // Puts the combo back to the stored band with the prompt suppressed; without
                    // the flag, this assignment would prompt again.
                    parentForm.freqBandChange = false;
                    cbFreqBand.SelectedIndex = parentForm.programData[parentForm.freqBandOffset];
                    parentForm.freqBandChange = true;
                }
            }
        }

        /// <summary>
        /// Reads the debug block from the radio into programData and then shows it. It takes a
        /// randomised handshake, then a model check, then an 8-byte header read at address 0, then
        /// the 176-byte block in 32-byte chunks. It blocks the UI thread until it returns, and
        /// every exit closes the port and resets state to 0.
        /// </summary>
        private void readHandle()
        {
            byte[] data = new byte[50];
            int dataAddr = 0;
            // This value only makes the header step pick 8 bytes; it is then replaced by
            // debugDataLen.
            int readLen = 1024;
            int dataLen = 0;

            byte rand1;
            byte rand2;
            // Random.Next excludes its upper bound, so rand1 is 1 to 254 and rand2 is 0 to 254;
            // both are passed to the handshake send and to the success check.
            Random random = new Random();
            rand1 = (byte)random.Next(1, 255);
            rand2 = (byte)random.Next(0, 255);
            // Each pass runs one step of the state machine; a break inside the switch loops again
            // with the state updated, and only the return statements leave.
            while (true)
            {
                switch (state)
                {
                    // Handshake. It repeats until IsHandshakeSuccess accepts the reply or three
                    // counted replies fail.
                    case 0:
                        
                        parentForm.SendHandshakeData(rand1, rand2);
                        parentForm.sp_HandshakeReceive();
                        // A reply starting with 0x55 is discarded and retried without counting
                        // toward the three-attempt limit.
                        if (parentForm.receivedData[0] == 0x55)
                        {
                            parentForm.receiveLen = 0;
                            break;
                        }
                        // Any other reply counts as one attempt, even if it is then accepted; the
                        // counter is reset on success.
                        handshakeTimes++;
                        // Only a reply of exactly HandshakeData.Length + 1 bytes is checked
                        // against the random bytes.
                        if (parentForm.receiveLen == parentForm.HandshakeData.Length + 1)
                        {
                            if (parentForm.IsHandshakeSuccess(parentForm.receivedData, rand1, rand2))
                            {
                                state = 1;
                                parentForm.receiveLen = 0;
                                handshakeTimes = 0;
                                dataAddr = 0;

                                progressBar1.Value += progressBar1.Step;
                                break;
                            }
                        }
                        // The third failed attempt ends the read: it shows the error, resets the
                        // progress bar and closes the port.
                        if (handshakeTimes == 3)
                        {
                            parentForm.receiveLen = 0;
                            handshakeTimes = 0;

                            if (parentForm.isEnglish)
                                MessageBox.Show("Handshake failed！", "Error");
                            else
                                MessageBox.Show("握手失败！", "错误提示");
                            progressBar1.Value = 0;
                            try
                            {
                                parentForm.sp.Close();

                            }
                            catch (Exception) { }
                            return;
                        }

                        break;
                    // Model check. It sends 0x4D then 0x02, expects exactly 8 bytes back, and then
                    // has to get an ACK 0x06 for the 0x06 it sends. The content of the 8 bytes is
                    // not examined here, only their count.
                    case 1:
                        parentForm.sp_SendByte(0x4d);
                        parentForm.sp_SendByte(2);
                        // The expected count of 8 is passed so the receive waits for that many
                        // bytes.
                        parentForm.sp_DataReceive(8);

                        if (parentForm.receiveLen != 8)
                        {
                            state = 0;
                            parentForm.receiveLen = 0;
                            MessageBox.Show("机型验证失败！", "错误提示");
                            progressBar1.Value = 0;
                            try
                            {
                                parentForm.sp.Close();

                            }
                            catch (Exception) { }
                            return;
                            
                        }
                        parentForm.receiveLen = 0;

                        // Acknowledges the model reply; the radio must echo 0x06 before any data
                        // is read.
                        parentForm.sp_SendByte(6);
                        parentForm.sp_DataReceive(1);

                        if (parentForm.sp_IsEqual(parentForm.receivedData, "\u0006", 0, 1) && (parentForm.receiveLen == 1))
                        {
                            state = 2;
                            parentForm.receiveLen = 0;
                            progressBar1.Value += progressBar1.Step;
                            break;
                        }
                        state = 0;
                        parentForm.receiveLen = 0;
                        MessageBox.Show("机型验证失败！", "错误提示");
                        progressBar1.Value = 0;
                        try
                        {
                            parentForm.sp.Close();
                        }
                        catch (Exception) { }
                        return;
                    // Header read: an 'R' frame with a big-endian address, then the length. The
                    // reply must be 'W' followed by the same three address and length bytes plus
                    // the data, so 8 data bytes give a 12-byte reply.
                    case 2:
                        data[0] = (byte)'R';
                        // The initial 1024 always exceeds 8, so this step reads exactly 8 bytes
                        // from address 0.
                        if (readLen > 8)
                        {
                            dataLen = 8;

                        }
                        else
                        {
                            dataLen = readLen;
                        }

                        data[1] = (byte)(dataAddr >> 8);
                        data[2] = (byte)dataAddr;
                        data[3] = (byte)dataLen;
                        parentForm.sp_SendData(data, 4);
                        // The expected total is the four echoed header bytes plus the data.
                        parentForm.sp_DataReceive(dataLen + 4);

                        // The echo check ties the reply to this request, so a stale or shifted
                        // reply fails instead of being copied.
                        if ((parentForm.receiveLen == dataLen + 4) && parentForm.receivedData[0] == 'W'
                            && parentForm.receivedData[1] == data[1] && parentForm.receivedData[2] == data[2] && parentForm.receivedData[3] == data[3])
                        {
                            progressBar1.Value += progressBar1.Step;

                            // The data starts at reply offset 4 and is stored at the same address
                            // in programData.
                            parentForm.sp_DataAppend(parentForm.programData, dataAddr, parentForm.receivedData, 4, dataLen);


                            // Switches to the debug block. dataAddr and readLen now track the
                            // chunked transfer in state 3.
                            dataAddr = parentForm.debugDataOffset;
                            readLen = debugDataLen;
                            parentForm.receiveLen = 0;
                            state = 3;
                            break;
                        }
                        state = 0;
                        parentForm.receiveLen = 0;
                        MessageBox.Show("连接中断", "提示");
                        progressBar1.Value = 0;
                        try
                        {
                            parentForm.sp.Close();

                        }
                        catch (Exception) { }
                        return;
                    // Block read in chunks of at most 32 bytes. 176 bytes take five 32-byte chunks
                    // and one of 16. Each reply is the raw data followed by one checksum byte.
                    case 3:
                        data[0] = (byte)'R';
                        // Chunks are capped at 32 bytes; together with the checksum byte, the
                        // largest reply here is 33 bytes.
                        if (readLen > 32)
                        {
                            dataLen = 32;
                        }
                        else
                        {
                            dataLen = readLen;
                        }
                        // In this transfer the address bytes go low byte first, unlike the header
                        // request in state 2.
                        data[1] = (byte)dataAddr;
                        data[2] = (byte)(dataAddr >> 8);
                        data[3] = (byte)dataLen;

                        parentForm.sp_SendData(data, 4);

                        // The reply has no echoed header, only the data and a trailing checksum.
                        parentForm.sp_DataReceive(dataLen + 1);

                        // The last received byte must equal getCheckSum over the dataLen data
                        // bytes before it; a wrong count or sum ends the read as a broken
                        // connection.
                        if (parentForm.receiveLen == dataLen + 1 && parentForm.receivedData[dataLen] == parentForm.getCheckSum(parentForm.receivedData, dataLen))
                        {
                            progressBar1.Value += progressBar1.Step;
                            parentForm.sp_DataAppend(parentForm.programData, dataAddr, parentForm.receivedData, 0, dataLen);
                            // Advances by the chunk actually read: 176 leaves 144, 112, 80, 48, 16
                            // and then 0.
                            dataAddr = dataAddr + dataLen;
                            readLen = readLen - dataLen;
                            parentForm.receiveLen = 0;
                            // After the last chunk, 0x45 ends the session on the radio; the grid
                            // is then refreshed from the new bytes.
                            if (readLen == 0)
                            {
                                // The end byte is sent without waiting for a reply.
                                parentForm.sp_SendByte(0x45);

                                state = 0;
                                parentForm.receiveLen = 0;

                                display();
                                progressBar1.Value = 0;
                                saveAsFlg = true;
                                MessageBox.Show("读取成功", "提示");
                                try
                                {
                                    parentForm.sp.Close();
                                }
                                catch (Exception) { }
                                return;
                            }
                            break;
                        }
                        state = 0;
                        parentForm.receiveLen = 0;
                        MessageBox.Show("连接中断", "提示");
                        progressBar1.Value = 0;
                        try
                        {
                            parentForm.sp.Close();

                        }
                        catch (Exception) { }
                        return;
                }
            }
        }

        /// <summary>
        /// Read button. It opens the port through the parent, locks the controls while readHandle
        /// runs, and unlocks them afterwards whatever the outcome.
        /// </summary>
        private void button1_Click(object sender, EventArgs e)
        {
            try
            {
                // If opening the port throws, the read is abandoned before any control is
                // disabled.
                parentForm.sp_Open();
            }
            catch (Exception)
            {
                MessageBox.Show("打开串口失败！", "错误提示");
                return;
            }

            button1.Enabled = false;
            button2.Enabled = false;
            button5.Enabled = false;
            button3.Enabled = false;
            button4.Enabled = false;
            button6.Enabled = false;
            cbFreqBand.Enabled = false;
            // Clears leftover input so the handshake reply is not mixed with earlier bytes.
            parentForm.sp_DataReceiveClear();
            // Runs synchronously; the form does not repaint or respond until the read returns.
            readHandle();
            // Pumps the messages queued during the blocking exchange while the controls are still
            // disabled, so clicks made meanwhile do not reach them.
            Application.DoEvents();
            button1.Enabled = true;
            button2.Enabled = true;
            button5.Enabled = true;
            button3.Enabled = true;
            button4.Enabled = true;
            button6.Enabled = true;
            cbFreqBand.Enabled = true;
        }

        /// <summary>
        /// Sends the debug block and then the 8 bytes at freqBandOffset to the radio. It uses the
        /// same handshake, model check and header read as readHandle, then 'W' frames that each
        /// must be answered with 'A'. It blocks the UI thread, and every exit closes the port and
        /// resets state to 0.
        /// </summary>
        private void writeHandle()
        {
            byte[] data = new byte[50];
            int dataAddr = 0;
            // Only needs to exceed 8 so the header step reads 8 bytes; it is then replaced by
            // debugDataLen.
            int writeLen = 1008;
            int dataLen = 0;
            byte rand1;
            byte rand2;
            Random random = new Random();
            rand1 = (byte)random.Next(1, 255);
            rand2 = (byte)random.Next(0, 255);

            while (true)
            {
                switch (state)
                {
                    case 0:
                        parentForm.SendHandshakeData(rand1, rand2);
                        parentForm.sp_HandshakeReceive();
                        if (parentForm.receivedData[0] == 0x55)
                        {
                            parentForm.receiveLen = 0;
                            break;
                        }
                        handshakeTimes++;
                        if (parentForm.receiveLen == parentForm.HandshakeData.Length + 1)
                        {
                            if (parentForm.IsHandshakeSuccess(parentForm.receivedData, rand1, rand2))
                            {
                                state = 1;
                                parentForm.receiveLen = 0;
                                handshakeTimes = 0;
                                dataAddr = 0;
                                progressBar2.Value += progressBar2.Step;
                                break;
                            }

                        }
                        if (handshakeTimes == 3)
                        {
                            parentForm.receiveLen = 0;
                            handshakeTimes = 0;
                            if (parentForm.isEnglish)
                                MessageBox.Show("Handshake failed！", "Error");
                            else
                                MessageBox.Show("握手失败！", "错误提示");
                            progressBar2.Value = 0;
                            try
                            {
                                parentForm.sp.Close();
                            }
                            catch (Exception)
                            {
                            }
                            return;
                        }

                        break;

                    case 1:
                        parentForm.sp_SendByte(0x4d);
                        parentForm.sp_SendByte(2);
                        parentForm.sp_DataReceive(8);
                        if (parentForm.receiveLen != 8)
                        {
                            state = 0;
                            parentForm.receiveLen = 0;
                            MessageBox.Show("机型验证失败！", "错误提示");
                            progressBar2.Value = 0;
                            try
                            {
                                parentForm.sp.Close();
                            }
                            catch (Exception)
                            {
                            }
                            return;
                        }
                        parentForm.receiveLen = 0;

                        parentForm.sp_SendByte(6);
                        parentForm.sp_DataReceive(1);

                        if (parentForm.sp_IsEqual(parentForm.receivedData, "\u0006", 0, 1) && (parentForm.receiveLen == 1))
                        {
                            state = 2;
                            parentForm.receiveLen = 0;
                            progressBar2.Value += progressBar2.Step;
                            break;
                        }
                        state = 0;
                        parentForm.receiveLen = 0;
                        MessageBox.Show("机型验证失败！", "错误提示");
                        progressBar2.Value = 0;
                        try
                        {
                            parentForm.sp.Close();
                        }
                        catch (Exception)
                        {
                        }
                        return;

                    // Same header read as in readHandle: the first 8 bytes from the radio
                    // overwrite programData at address 0 before anything is written.
                    case 2:
                        // The header step sends an 'R' request even here; the writes start in
                        // state 3.
                        data[0] = (byte)'R';
                        if (writeLen > 8)
                        {
                            dataLen = 8;
                        }
                        else
                        {
                            dataLen = writeLen;
                        }
                        data[1] = (byte)(dataAddr >> 8);
                        data[2] = (byte)dataAddr;
                        data[3] = (byte)dataLen;
                        parentForm.sp_SendData(data, 4);

                        parentForm.sp_DataReceive(dataLen + 4);
                        if ((parentForm.receiveLen == dataLen + 4) && parentForm.receivedData[0] == 'W'
                            && parentForm.receivedData[1] == data[1] && parentForm.receivedData[2] == data[2] && parentForm.receivedData[3] == data[3])
                        {
                            progressBar2.Value += progressBar2.Step;
                            parentForm.sp_DataAppend(parentForm.programData, dataAddr, parentForm.receivedData, 4, dataLen);

                            dataAddr = parentForm.debugDataOffset;
                            writeLen = debugDataLen;
                            parentForm.receiveLen = 0;
                            state = 3;
                            break;
                        }
                        state = 0;
                        parentForm.receiveLen = 0;
                        MessageBox.Show("连接中断", "提示");
                        progressBar2.Value = 0;
                        try
                        {
                            parentForm.sp.Close();
                        }
                        catch (Exception)
                        {
                        }
                        return;
                    // Block write. Each frame is 'W', two address bytes with the low byte first,
                    // up to 32 data bytes from programData, and one checksum byte. 176 bytes go
                    // out as five 32-byte frames and one 16-byte frame, with a final frame of 16+4
                    // = 20 bytes.
                    case 3:
                        data[0] = (byte)'W';
                        if (writeLen > 32)
                        {
                            dataLen = 32;
                        }
                        else
                        {
                            dataLen = writeLen;
                        }
                        // Unlike the request frames, there is no length byte; the data starts
                        // right after the address at index 3.
                        data[1] = (byte)dataAddr;
                        data[2] = (byte)(dataAddr >> 8);
                        // Copies dataLen bytes of the image at dataAddr into the frame from index
                        // 3; with at most 32 bytes plus 4 framing bytes, the frame stays within
                        // the 50-byte buffer.
                        parentForm.sp_DataAppend(data, 3, parentForm.programData, dataAddr, dataLen);
                        // getCheckSum is given the count dataLen + 3, the length of the frame
                        // before the checksum slot, and its result fills that slot.
                        data[dataLen + 3] = parentForm.getCheckSum(data, dataLen + 3);

                        // The progress bar and counters move before the acknowledgement is
                        // checked; a missing 'A' then still ends the loop as a broken connection.
                        parentForm.sp_SendData(data, dataLen + 4);
                        progressBar2.Value += progressBar2.Step;
                        dataAddr = dataAddr + dataLen;
                        writeLen = writeLen - dataLen;
                        parentForm.sp_DataReceive(1);

                        // The radio must answer each frame with the single byte 'A'.
                        if (parentForm.sp_IsEqual(parentForm.receivedData, "A", 0, 1) && (parentForm.receiveLen == 1))
                        {
                            parentForm.receiveLen = 0;
                            // After the debug block, one more 8-byte frame sends the band area
                            // starting at freqBandOffset, using fixed address bytes rather than
                            // ones derived from that offset.
                            if (writeLen == 0)
                            {
                                dataAddr = parentForm.freqBandOffset;
                                writeLen = 8;
                                data[0] = (byte)'W';
                                // Fixed address bytes, low byte first as in the other write
                                // frames.
                                data[1] = 0xd0;
                                data[2] = 0x03;
                                parentForm.sp_DataAppend(data, 3, parentForm.programData, dataAddr, writeLen);
                                data[writeLen + 3] = parentForm.getCheckSum(data, writeLen + 3);
                                parentForm.sp_SendData(data, writeLen + 4);
                                progressBar2.Value += progressBar2.Step;
                                parentForm.sp_DataReceive(1);
                                if (parentForm.sp_IsEqual(parentForm.receivedData, "A", 0, 1) && (parentForm.receiveLen == 1))
                                {
                                    // Once the band frame is acknowledged, 0x45 ends the session
                                    // without waiting for a reply; both outcomes of this frame
                                    // then return.
                                    parentForm.sp_SendByte(0x45);

                                    state = 0;
                                    parentForm.receiveLen = 0;
                                    progressBar2.Value = 0;
                                    MessageBox.Show("写入成功", "提示");
                                    try
                                    {
                                        parentForm.sp.Close();

                                    }
                                    catch (Exception)
                                    {
                                    }
                                }
                                else
                                {
                                    state = 0;
                                    parentForm.receiveLen = 0;
                                    MessageBox.Show("连接中断", "提示");
                                    progressBar2.Value = 0;
                                    try
                                    {
                                        parentForm.sp.Close();

                                    }
                                    catch (Exception)
                                    {
                                    }
                                }
                                return;
                            }
                            break;
                        }
                        state = 0;
                        parentForm.receiveLen = 0;
                        MessageBox.Show("连接中断", "提示");
                        progressBar2.Value = 0;
                        try
                        {
                            parentForm.sp.Close();

                        }
                        catch (Exception)
                        {
                        }
                        return;
                }
            }
        }

        /// <summary>
        /// Write button. It reconfigures and opens the port itself, locks the controls while
        /// writeHandle runs, and then unlocks them.
        /// </summary>
        private void button2_Click(object sender, EventArgs e)
        {
            try
            {
                if (parentForm.sp.IsOpen)
                    parentForm.sp.Close();
                // Closes the port first if it is open, because SerialPort does not allow PortName
                // to be changed on an open port.
                parentForm.sp.PortName = parentForm.selSerialName;
                parentForm.sp.BaudRate = parentForm.baudRate;
                parentForm.sp.StopBits = StopBits.One;
                parentForm.sp.Parity = Parity.None;

                parentForm.sp.Open();
            }
            catch (Exception)
            {
                MessageBox.Show("打开串口失败！", "错误提示");
                return;
            }

            button1.Enabled = false;
            button2.Enabled = false;
            button5.Enabled = false;
            button3.Enabled = false;
            button4.Enabled = false;
            button6.Enabled = false;
            cbFreqBand.Enabled = false;
            parentForm.sp_DataReceiveClear();
            writeHandle();
            Application.DoEvents();
            button1.Enabled = true;
            button2.Enabled = true;
            button5.Enabled = true;
            button3.Enabled = true;
            button4.Enabled = true;
            button6.Enabled = true;
            cbFreqBand.Enabled = true;
        }

        /// <summary>
        /// Saves exactly the 176-byte debug block from programData to a .dbg file; FileMode.Create
        /// replaces any existing file.
        /// </summary>
        private void button3_Click(object sender, EventArgs e)
        {
            saveFileDialog1.Filter = "Untitled(*.dbg)|*.dbg";
            saveFileDialog1.FilterIndex = 1;
            saveFileDialog1.FileName = "";


            if (saveFileDialog1.ShowDialog() == DialogResult.OK)
            {
                saveAsFlg = false;
                saveFileName = saveFileDialog1.FileName;
                FileStream fs = new FileStream(saveFileName, FileMode.Create);
                // Only the debug block is written, so a file can later be loaded into an image of
                // any band.
                fs.Write(parentForm.programData, parentForm.debugDataOffset, debugDataLen);
                fs.Close();
            }
        }

        /// <summary>
        /// Restores the idle UI after a debug session ends or fails to start. It does not clear
        /// isEnterDebug; its callers clear that flag when the radio has acknowledged an exit.
        /// </summary>
        private void debugExit()
        {
            Application.DoEvents();
            button1.Enabled = true;
            button2.Enabled = true;
            button5.Enabled = true;
            button3.Enabled = true;
            button4.Enabled = true;
            button6.Enabled = true;
            button6.Text = "启动调试";
            cbFreqBand.Enabled = true;
            // Stops forwarding edits even if a session was still live.
            isDebuging = false;
        }

        /// <summary>
        /// Puts the radio into live-debug mode. It uses a plain handshake answered by a single
        /// 0x16, the model check, the 8-byte header, and the debug block read in echoed 32-byte
        /// chunks with an ACK after each one; then it sends 0x44. On success the port stays open
        /// and only the save, pause and exit buttons are re-enabled. Any failure calls debugExit
        /// and closes the port.
        /// </summary>
        private void debugEnter()
        {
            byte[] data = new byte[50];
            int dataAddr = 0;
            int readLen = 1024;
            int dataLen = 0;

            while (true)
            {
                switch (state)
                {
                    // Unlike the read and write loops, this handshake sends HandshakeData as it
                    // is, with no random bytes, and accepts a one-byte reply of 0x16.
                    case 0:

                        // HandshakeData is sent whole, so its full length goes as the count.
                        parentForm.sp_SendData(parentForm.HandshakeData, parentForm.HandshakeData.Length);
                        parentForm.sp_HandshakeReceive();
                        if (parentForm.receivedData[0] == 0x55)
                        {
                            parentForm.receiveLen = 0;
                            break;
                        }
                        handshakeTimes++;
                        // Any reply other than exactly one 0x16 byte (and other than a leading
                        // 0x55) counts as a failed attempt.
                        if (parentForm.sp_IsEqual(parentForm.receivedData, "\u0016", 0, 1) && parentForm.receiveLen == 1)
                        {
                            state = 1;
                            parentForm.receiveLen = 0;
                            handshakeTimes = 0;
                            dataAddr = 0;
                            break;
                        }

                        if (handshakeTimes == 3)
                        {
                            handshakeTimes = 0;
                            MessageBox.Show("握手失败", "错误提示");
                            debugExit();
                            try
                            {
                                parentForm.sp.Close();

                            }
                            catch (Exception)
                            {
                            }
                            return;
                        }

                        break;
                    case 1:
                        parentForm.sp_SendByte(0x4d);
                        parentForm.sp_SendByte(2);
                        parentForm.sp_DataReceive(8);
                        if (parentForm.receiveLen != 8)
                        {
                            state = 0;
                            parentForm.receiveLen = 0;
                            MessageBox.Show("机型验证失败！", "错误提示");
                            debugExit();
                            try
                            {
                                parentForm.sp.Close();
                            }
                            catch (Exception)
                            {
                            }
                            return;
                        }
                        parentForm.receiveLen = 0;

                        parentForm.sp_SendByte(6);
                        parentForm.sp_DataReceive(1);

                        if (parentForm.sp_IsEqual(parentForm.receivedData, "\u0006", 0, 1) && (parentForm.receiveLen == 1))
                        {
                            state = 2;
                            parentForm.receiveLen = 0;
                            break;
                        }
                        else
                        {
                            state = 0;
                            parentForm.receiveLen = 0;
                            MessageBox.Show("机型验证失败！", "错误提示");
                            debugExit();
                            try
                            {
                                parentForm.sp.Close();
                            }
                            catch (Exception)
                            {
                            }
                            return;
                        }
                    // Same 8-byte header read as in the other loops, without touching the progress
                    // bar.
                    case 2:
                        data[0] = (byte)'R';
                        if (readLen > 8)
                        {
                            dataLen = 8;

                        }
                        else
                        {
                            dataLen = readLen;
                        }

                        data[1] = (byte)(dataAddr >> 8);
                        data[2] = (byte)dataAddr;
                        data[3] = (byte)dataLen;
                        parentForm.sp_SendData(data, 4);
                        parentForm.sp_DataReceive(dataLen + 4);

                        if ((parentForm.receiveLen == dataLen + 4) && parentForm.receivedData[0] == 'W'
                            && parentForm.receivedData[1] == data[1] && parentForm.receivedData[2] == data[2] && parentForm.receivedData[3] == data[3])
                        {

                            parentForm.sp_DataAppend(parentForm.programData, dataAddr, parentForm.receivedData, 4, dataLen);

                            dataAddr = parentForm.debugDataOffset;
                            readLen = debugDataLen;
                            parentForm.receiveLen = 0;
                            state = 3;
                            break;
                        }
                        state = 0;
                        parentForm.receiveLen = 0;
                        MessageBox.Show("连接中断", "提示");
                        debugExit();
                        try
                        {
                            parentForm.sp.Close();

                        }
                        catch (Exception)
                        {
                        }
                        return;
                    // In this mode each chunk is requested with a big-endian address and comes
                    // back with the 'W' echo header instead of a checksum. The tool then sends
                    // 0x06 and must get 0x06 back before the next chunk.
                    case 3:
                        data[0] = (byte)'R';
                        if (readLen > 32)
                        {
                            dataLen = 32;
                        }
                        else
                        {
                            dataLen = readLen;
                        }

                        // The address is sent high byte first here, matching the echo check below.
                        data[1] = (byte)(dataAddr >> 8);
                        data[2] = (byte)dataAddr;
                        data[3] = (byte)dataLen;
                        parentForm.sp_SendData(data, 4);
                        // The reply length is the chunk plus 4 header bytes, so the largest reply
                        // is 36 bytes.
                        parentForm.sp_DataReceive(dataLen + 4);

                        if ((parentForm.receiveLen == dataLen + 4) && parentForm.receivedData[0] == 'W'
                            && parentForm.receivedData[1] == data[1] && parentForm.receivedData[2] == data[2] && parentForm.receivedData[3] == data[3])
                        {

                            parentForm.sp_DataAppend(parentForm.programData, dataAddr, parentForm.receivedData, 4, dataLen);

                            dataAddr = dataAddr + dataLen;
                            readLen = readLen - dataLen;
                            parentForm.receiveLen = 0;
                            // The per-chunk ACK exchange happens before the completion check, so
                            // the last chunk is also acknowledged.
                            parentForm.sp_SendByte(6);
                            parentForm.sp_DataReceive(1);

                            if (parentForm.sp_IsEqual(parentForm.receivedData, "\u0006", 0, 1) && parentForm.receiveLen == 1)
                            {
                                parentForm.receiveLen = 0;
                            }
                            else
                            {
                                state = 0;
                                parentForm.receiveLen = 0;
                                MessageBox.Show("连接中断", "提示");
                                debugExit();
                                try
                                {
                                    parentForm.sp.Close();

                                }
                                catch (Exception)
                                {
                                }
                                return;
                            }

                            // With the whole block read, the grid is refreshed while isDebuging is
                            // still false, so display does not send the cells back to the radio.
                            if (readLen == 0)
                            {
                                state = 0;
                                parentForm.receiveLen = 0;

                                display();
                                saveAsFlg = true;

                                // 0x44 asks the radio to start debugging; only an ACK 0x06 turns
                                // live editing on.
                                parentForm.sp_SendByte(0x44);
                                parentForm.sp_DataReceive(1);

                                if (parentForm.sp_IsEqual(parentForm.receivedData, "\u0006", 0, 1) && (parentForm.receiveLen == 1))
                                {
                                    // Both flags are set together: isEnterDebug tracks the radio's
                                    // mode, and isDebuging makes later edits go out as 'W' frames.
                                    isEnterDebug = true;
                                    isDebuging = true;
                                    // The read, write, load and band controls stay disabled for
                                    // the whole session; debugExit re-enables them.
                                    Application.DoEvents();
                                    button4.Text = "暂停调试";
                                    button6.Text = "退出调试";

                                    button3.Enabled = true;
                                    button4.Enabled = true;
                                    button6.Enabled = true;

                                    return;  //进入调试模式
                                }
                                state = 0;
                                parentForm.receiveLen = 0;
                                MessageBox.Show("连接中断", "提示");
                                debugExit();
                                try
                                {
                                    parentForm.sp.Close();

                                }
                                catch (Exception)
                                {
                                }
                                return;
                            }

                            break;
                        }
                        state = 0;
                        parentForm.receiveLen = 0;
                        MessageBox.Show("连接中断", "提示");
                        debugExit();
                        try
                        {
                            parentForm.sp.Close();

                        }
                        catch (Exception)
                        {
                        }
                        return;
                }
            }
        }

        /// <summary>
        /// Pause. It sends an 'S' frame, and on ACK stops forwarding edits while the radio stays in
        /// debug mode. Nothing in this form sets isDebuging true again short of a new debugEnter.
        /// </summary>
        private void button4_Click(object sender, EventArgs e)
        {
            if (isEnterDebug)
            {
                // The address and value bytes are zero because the command needs no operand.
                realTimeDebugData[0] = (byte)'S';  //暂停
                realTimeDebugData[1] = 0;
                realTimeDebugData[2] = 0;
                realTimeDebugData[3] = 0;
                parentForm.receiveLen = 0;
                parentForm.sp_SendData(realTimeDebugData, realTimeDebugData.Length);
                parentForm.sp_DataReceive(1);

                if (parentForm.sp_IsEqual(parentForm.receivedData, "\u0006", 0, 1) && (parentForm.receiveLen == 1))
                {
                    // Only an acknowledged pause stops forwarding; with no answer, edits keep
                    // going to the radio.
                    isDebuging = false;
                    return;
                }
                MessageBox.Show("无应答", "提示");
            }
        }

        /// <summary>
        /// Leaving the form during a session sends the 'E' exit frame so the radio leaves debug
        /// mode.
        /// </summary>
        private void FormDebug_FormClosing(object sender, FormClosingEventArgs e)
        {
            // Without a session there is nothing to send, and the port is not touched.
            if (isEnterDebug)
            {
                realTimeDebugData[0] = (byte)'E';  //退出debug
                realTimeDebugData[1] = 0;
                realTimeDebugData[2] = 0;
                realTimeDebugData[3] = 0;
                parentForm.receiveLen = 0;
                parentForm.sp_SendData(realTimeDebugData, realTimeDebugData.Length);
                parentForm.sp_DataReceive(1);

                if (parentForm.sp_IsEqual(parentForm.receivedData, "\u0006", 0, 1) && (parentForm.receiveLen == 1))
                {
                    debugExit();
                    isEnterDebug = false;
                    try
                    {
                        parentForm.sp.Close();

                    }
                    catch (Exception)
                    {
                    }
                }
                else
                {
                    // Without an ACK, a message is shown, but e.Cancel is left unchanged, so the
                    // form still closes.
                    MessageBox.Show("无应答", "提示");
                }
            }
        }

        /// <summary>
        /// Loads a .dbg file into the debug block and refreshes the grid. A file whose length is
        /// not exactly debugDataLen is rejected, and programData is left untouched.
        /// </summary>
        private void button5_Click(object sender, EventArgs e)
        {
            openFileDialog1.Filter = "Untitled(*.dbg)|*.dbg";
            openFileDialog1.FilterIndex = 1;
            openFileDialog1.FileName = "";


            if (openFileDialog1.ShowDialog() == DialogResult.OK)
            {
                string openFileName = openFileDialog1.FileName;
                FileStream fs = new FileStream(openFileName, FileMode.Open, FileAccess.Read);

                // An exact size check: 176 bytes is the only accepted length, since the file holds
                // the raw block with no header.
                if (fs.Length != debugDataLen)
                {
                    MessageBox.Show("请选择正确的文件！", "错误提示");
                }
                else
                {
                    saveAsFlg = false;
                    saveFileName = openFileName;
                    // Reads straight into programData at debugDataOffset; display then shows it,
                    // and the write-back from each box's ValueChanged stores the same bytes.
                    fs.Read(parentForm.programData, parentForm.debugDataOffset, debugDataLen);
                    display();
                }
                fs.Close();
            }
        }

        /// <summary>
        /// Toggles the live session: it opens the port and runs debugEnter when no session is
        /// active, and otherwise sends 'E' to end it.
        /// </summary>
        private void button6_Click(object sender, EventArgs e)
        {
            // Unlike the read and write buttons, the controls are not re-enabled after debugEnter
            // returns. On success it re-enables only some of them itself, and on failure debugExit
            // restores them all.
            if (!isEnterDebug)
            {
                try
                {
                    if (parentForm.sp.IsOpen)
                        parentForm.sp.Close();
                    parentForm.sp.PortName = parentForm.selSerialName;
                    parentForm.sp.BaudRate = parentForm.baudRate;
                    parentForm.sp.StopBits = StopBits.One;
                    parentForm.sp.Parity = Parity.None;

                    parentForm.sp.Open();
                }
                catch (Exception)
                {
                    MessageBox.Show("打开串口失败！", "错误提示");
                    return;
                }

                button1.Enabled = false;
                button2.Enabled = false;
                button5.Enabled = false;
                button3.Enabled = false;
                button4.Enabled = false;
                button6.Enabled = false;
                cbFreqBand.Enabled = false;
                parentForm.sp_DataReceiveClear();
                debugEnter();
            }
            else
            {
                // Exit frame, the same as the one sent on form close; the port is closed only
                // after the radio acknowledges it.
                realTimeDebugData[0] = (byte)'E';  //退出debug
                realTimeDebugData[1] = 0;
                realTimeDebugData[2] = 0;
                realTimeDebugData[3] = 0;
                parentForm.receiveLen = 0;
                parentForm.sp_SendData(realTimeDebugData, realTimeDebugData.Length);
                parentForm.sp_DataReceive(1);

                if (parentForm.sp_IsEqual(parentForm.receivedData, "\u0006", 0, 1) && (parentForm.receiveLen == 1))
                {
                    debugExit();
                    isEnterDebug = false;
                    try
                    {
                        parentForm.sp.Close();

                    }
                    catch (Exception)
                    {
                    }
                }
                else
                {
                    MessageBox.Show("无应答", "提示");
                }
            }
        }

        /// <summary>
        /// Disposes the designer's component container along with the form.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
    }
}
