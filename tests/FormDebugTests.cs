/*
 * Drives the tuning window end to end against the Radio class over a pair of linked
 * pseudo-terminals. xUnit makes a new instance for each test, so the constructor and Dispose give
 * every test its own socat process, temporary folder and windows. Handlers run synchronously on
 * the test thread; a message box they show runs a modal loop in which the timer still ticks, so
 * Answer records and dismisses it and, when the call returns, its text is already in messages.
 * Assertions then compare the radio's memory, programData and the window's controls.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using RadioStandIn;
using Xunit;

namespace ALVATOR.Tests
{
    /// <summary>
    /// Each test joins the program's main window and tuning window to the radio stand-in over a
    /// socat line of its own, and clicks the tuning window's buttons by calling their handlers.
    /// A timer answers the message boxes and file dialogs that open meanwhile.
    /// </summary>
    public class FormDebugTests : IDisposable
    {
        private const BindingFlags Private = BindingFlags.NonPublic | BindingFlags.Instance;

        /// <summary>
        /// A random folder per test holds the two terminal links and any saved files.
        /// </summary>
        private readonly string dir = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
        private readonly Process socat;
        private readonly FormMain main = new FormMain();
        private readonly FormDebug debug;
        private readonly System.Windows.Forms.Timer answerer = new System.Windows.Forms.Timer { Interval = 100 };
        /// <summary>
        /// Forms already clicked, so a dialog still closing on the next tick is not clicked again.
        /// </summary>
        private readonly HashSet<Form> answered = new HashSet<Form>();
        private readonly List<string> messages = new List<string>();
        /// <summary>
        /// Text of the message box button to click; a box without it gets OK.
        /// </summary>
        private string answer = "Yes";
        private string filePath;
        private Radio radio;
        private Thread radioThread;

        public FormDebugTests()
        {
            Directory.CreateDirectory(dir);
            // Raw mode with echo off passes bytes unchanged between the two ends; the program link
            // goes to the application, the radio link to the Radio class.
            socat = Process.Start(new ProcessStartInfo("socat", $"pty,raw,echo=0,link={dir}/program pty,raw,echo=0,link={dir}/radio") { UseShellExecute = false });
            // socat creates the links after it starts, so nothing opens them until both exist.
            while (!File.Exists(dir + "/program") || !File.Exists(dir + "/radio"))
                Thread.Sleep(50);
            // Set directly because the combo box lists only real port names.
            main.selSerialName = dir + "/program";
            main.Show();
            debug = new FormDebug(main);
            // Shown modelessly so the test thread keeps going and can call the handlers itself.
            debug.Show(main);
            answerer.Tick += Answer;
            answerer.Start();
        }

        public void Dispose()
        {
            answerer.Stop();
            main.sp.Close();
            main.Dispose();
            // The radio thread ends within a read timeout of Stop, so Join waits for it before the
            // terminals go away.
            if (radio != null)
            {
                radio.Stop();
                radioThread.Join();
            }
            socat.Kill();
            socat.WaitForExit();
            // File.Delete does not throw on a missing file, so links already removed by socat are
            // fine.
            File.Delete(dir + "/program");
            File.Delete(dir + "/radio");
            Directory.Delete(dir, true);
        }

        private void StartRadio()
        {
            // The radio opens its end in its constructor, before the thread starts, so it is
            // listening before a test clicks anything.
            radio = new Radio(dir + "/radio");
            radioThread = new Thread(radio.Run);
            radioThread.Start();
        }

        private void Answer(object sender, EventArgs e)
        {
            // A snapshot is iterated because clicking closes forms while the loop runs.
            foreach (Form form in Application.OpenForms.Cast<Form>().ToList())
            {
                if (answered.Contains(form))
                    continue;
                // Forms with a private msgbox_text field are taken as message boxes, and that
                // field as their text.
                FieldInfo text = form.GetType().GetField("msgbox_text", Private);
                List<Control> controls = All(form).ToList();
                if (text != null)
                {
                    answered.Add(form);
                    messages.Add((string)text.GetValue(form));
                    Button button = controls.OfType<Button>().FirstOrDefault(b => b.Text == answer);
                    (button ?? controls.OfType<Button>().First(b => b.Text == "OK")).PerformClick();
                }
                else if (form.Text == "Open" || form.Text == "Save As")
                {
                    answered.Add(form);
                    // The file-name box is taken to be the first empty combo box in the dialog.
                    controls.OfType<ComboBox>().First(c => c.Text == "").Text = filePath;
                    controls.OfType<Button>().First(b => b.Text == (form.Text == "Open" ? "Open" : "Save")).PerformClick();
                }
            }
        }

        private static IEnumerable<Control> All(Control parent)
        {
            // Flattens depth first, each control before its children.
            return parent.Controls.Cast<Control>().SelectMany(c => new[] { c }.Concat(All(c)));
        }

        private void Click(string handler)
        {
            // The sender is null, so handlers must not depend on it.
            typeof(FormDebug).GetMethod(handler, Private).Invoke(debug, new object[] { null, EventArgs.Empty });
        }

        private T Field<T>(string name)
        {
            return (T)typeof(FormDebug).GetField(name, Private).GetValue(debug);
        }

        private NumericUpDown Cell(int point, int parameter)
        {
            // Indexed [point, parameter]; the tests map it to memory 0x1b0 + 16 * parameter +
            // point.
            return Field<NumericUpDown[,]>("nudDebug")[point, parameter];
        }

        private byte[] TuningBlock(byte[] memory)
        {
            // 176 bytes are 11 parameters of 16 points each, from 0x1b0 up to 0x260.
            return memory.Skip(0x1b0).Take(176).ToArray();
        }

        [Fact]
        public void ReadFillsTableAndProgramDataFromRadio()
        {
            StartRadio();
            Click("button1_Click");

            Assert.Equal(new[] { "读取成功" }, messages);
            Assert.Equal(TuningBlock(radio.memory), TuningBlock(main.programData));
            // Cell(2, 10) maps to 0x1b0 + 162 = 0x252.
            Assert.Equal(radio.memory[0x1b0 + 16 * 10 + 2], Cell(2, 10).Value);
            Assert.False(main.sp.IsOpen);
        }

        [Fact]
        public void WriteSendsEditedValuesAndBandToRadio()
        {
            StartRadio();
            // Changing the band first raises the clearing prompt, answered Yes, before the edit
            // below.
            Field<ComboBox>("cbFreqBand").SelectedIndex = 3;
            Cell(4, 5).Value = 99;
            Click("button2_Click");

            Assert.Equal(new[] { "频段已改变，信道、调试数据将被清空！", "写入成功" }, messages);
            // Cell(4, 5) maps to 0x1b0 + 84 = 0x204.
            Assert.Equal(99, radio.memory[0x1b0 + 16 * 5 + 4]);
            Assert.Equal(3, radio.memory[0x3d0]);
            Assert.Equal(TuningBlock(main.programData), TuningBlock(radio.memory));
        }

        [Fact]
        public void HandshakeWithoutRadioFailsAndFreesThePort()
        {
            // No radio is started, so nothing answers and the handshake times out.
            Click("button1_Click");

            Assert.Equal(new[] { "握手失败！" }, messages);
            Assert.False(main.sp.IsOpen);
            Assert.True(Field<Button>("button1").Enabled);
            Assert.True(Field<ComboBox>("cbFreqBand").Enabled);
        }

        [Fact]
        public void SaveThenLoadBringsTuningDataBack()
        {
            // Every byte differs, so a shift or truncation would show.
            for (int i = 0; i < 176; i++)
                main.programData[0x1b0 + i] = (byte)(255 - i);
            byte[] saved = TuningBlock(main.programData);
            filePath = Path.Combine(dir, "tuning.dbg");
            Click("button3_Click");
            Assert.Equal(saved, File.ReadAllBytes(filePath));

            Array.Clear(main.programData, 0, main.programData.Length);
            Click("button5_Click");
            Assert.Equal(saved, TuningBlock(main.programData));
            // Cell(0, 1) maps to 0x1b0 + 16, which holds 255 - 16 = 239.
            Assert.Equal(255 - 16, Cell(0, 1).Value);
            Assert.Empty(messages);
        }

        [Fact]
        public void LoadRefusesFileOfWrongLength()
        {
            main.programData[0x1b0] = 5;
            filePath = Path.Combine(dir, "short.dbg");
            // One byte short of the 176-byte block.
            File.WriteAllBytes(filePath, new byte[175]);
            Click("button5_Click");

            Assert.Equal(new[] { "请选择正确的文件！" }, messages);
            Assert.Equal(5, main.programData[0x1b0]);
        }

        [Fact]
        public void BandChangeYesClearsDataStoresBandAndShowsItsRows()
        {
            main.programData[0x1c0] = 7;
            Field<ComboBox>("cbFreqBand").SelectedIndex = 2;

            Assert.Equal(new[] { "频段已改变，信道、调试数据将被清空！" }, messages);
            Assert.Equal(0, main.programData[0x1c0]);
            Assert.Equal(2, main.programData[0x3d0]);
            Assert.Equal("频段：330-390MHz", ((Label)typeof(FormMain).GetField("lblFreqBand", Private).GetValue(main)).Text);
            Label[] rows = Field<Label[]>("lblFreq");
            Assert.Equal(new[] { "330MHz", "350MHz", "370MHz", "390MHz" }, rows.Where(l => l.Visible).Select(l => l.Text));
            Assert.False(Cell(4, 0).Visible);
            // Tab and window are each 50 taller than their designer sizes of 195 and 410 once four
            // rows show.
            Assert.Equal(245, Field<TabControl>("tabControl1").Height);
            Assert.Equal(460, debug.Height);
        }

        [Fact]
        public void BandChangeNoKeepsBandAndData()
        {
            main.programData[0x1c0] = 7;
            answer = "No";
            ComboBox band = Field<ComboBox>("cbFreqBand");
            band.SelectedIndex = 4;

            Assert.Single(messages);
            // Answering No puts the selection back to band 0, which shows three rows.
            Assert.Equal(0, band.SelectedIndex);
            Assert.Equal(7, main.programData[0x1c0]);
            Assert.Equal(0, main.programData[0x3d0]);
            Assert.Equal(3, Field<Label[]>("lblFreq").Count(l => l.Visible));
        }

        [Fact]
        public void LiveTuningSendsChangesUntilPausedAndExits()
        {
            StartRadio();
            Click("button6_Click");
            Assert.Equal("live", radio.mode);
            Assert.Equal(radio.memory[0x1b0], Cell(0, 0).Value);

            Cell(1, 2).Value = 42;
            // Reading radio memory right after the assignment holds only if the change handler
            // finishes its exchange before returning; Cell(1, 2) maps to 0x1b0 + 33.
            Assert.Equal(42, radio.memory[0x1b0 + 16 * 2 + 1]);

            Click("button4_Click");
            Cell(1, 2).Value = 43;
            // After the pause the edit stays local, so the radio keeps 42.
            Assert.Equal(42, radio.memory[0x1b0 + 16 * 2 + 1]);

            Click("button6_Click");
            // The second click ends live tuning, which puts the radio back to idle.
            Assert.Equal("idle", radio.mode);
            Assert.False(main.sp.IsOpen);
            Assert.Equal("启动调试", Field<Button>("button6").Text);
            Assert.True(Field<Button>("button1").Enabled);
            Assert.Empty(messages);
        }

        [Fact]
        public void ClosingInLiveModeSendsExitFrame()
        {
            StartRadio();
            Click("button6_Click");
            debug.Close();

            // Closing during live tuning must end the session just as the second click does.
            Assert.Equal("idle", radio.mode);
            Assert.False(main.sp.IsOpen);
        }
    }
}
