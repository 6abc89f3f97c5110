/*
 * Drives the picture-processing pipeline both without a window and through its settings dialog. A
 * pipeline is an XML string of Arithm entries, each holding an enabled flag, a step index,
 * parameters and an optional ROI. processBmp runs the enabled steps in order and stops at the
 * first failure. The dialog tests run showConfigWindow modally while a WinForms timer on the same
 * thread scripts the form, answers message boxes and collects their texts. They then compare the
 * XML handed back.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using PictureProcessCaller;
using Tests.Spectrometer;
using Xunit;
using Environment = PictureProcessCaller.Environment;

namespace Tests.PictureProcess
{
    public class PictureProcessTests
    {
        // Runs showConfigWindow while a timer drives the dialog once through script and answers every
        // message box with OK, noting its text in shown; after 30 s every window is closed.
        static bool Configure(Bitmap bmp, ref string xml, List<string> shown, Action<Form> script)
        {
            bool started = false;
            int ticks = 0;
            Exception error = null;
            // A WinForms timer ticks on the UI thread, so its handler runs inside the modal loop
            // of showConfigWindow.
            var timer = new Timer { Interval = 100 };
            timer.Tick += (s, e) =>
            {
                foreach (Form f in Application.OpenForms.Cast<Form>().ToArray())
                {
                    // Message boxes are recognised by type name, and their text is read from a
                    // non-public field.
                    if (f.GetType().Name == "MessageBoxForm")
                    {
                        shown.Add((string)Dialogs.Field(f, "msgbox_text"));
                        f.DialogResult = DialogResult.OK;
                    }
                    else if (f.GetType().Name != "frmSetting")
                        f.AcceptButton?.PerformClick();  // the save dialog, with its FileName preset
                    else if (!started)
                    {
                        // Posted, so that the timer keeps ticking while the script waits on a message box.
                        started = true;
                        f.BeginInvoke(new Action(() =>
                        {
                            try { script(f); }
                            catch (Exception ex) { error = ex; f.Close(); }
                        }));
                    }
                }
                // 300 ticks of 100 ms give the 30 s limit. Closing every form ends the modal call.
                if (++ticks > 300)
                    foreach (Form f in Application.OpenForms.Cast<Form>().ToArray()) f.Close();
            };
            timer.Start();
            try
            {
                bool ok = Environment.showConfigWindow(bmp, ref xml);
                // An exception in the script is caught on the UI thread and closes the dialog. It
                // is rethrown here once showConfigWindow returns, so a failed assertion fails the
                // test.
                if (error != null) throw new Exception("dialog script failed", error);
                return ok;
            }
            finally { timer.Dispose(); }
        }

        /// <summary>
        /// Searches child controls recursively and takes the first match; a missing name throws.
        /// </summary>
        static T Ctl<T>(Form f, string name) where T : Control => (T)f.Controls.Find(name, true)[0];

        static void Click(Form f, string name) => Ctl<Button>(f, name).PerformClick();

        static string[] Queue(Form f) => Ctl<ListBox>(f, "lstArithmQueue").Items.Cast<string>().ToArray();

        [Fact]
        public void Pipeline_RunsEnabledStepsWithAndWithoutRoi()
        {
            // Each test uses its own instance name.
            Environment env = Environment.getInstance("h013-run");
            // DIB2Gray turns the picture into gray, a disabled Gray2Mono is skipped, inverseGray works inside
            // an ROI, and getSubGray crops to its own ROI.
            env.loadBatchArithmXML("<Arithm>True;5;0;</Arithm><Arithm>False;0;128,255,False;</Arithm>"
                + "<Arithm>True;4;;8,4,16,8</Arithm><Arithm>True;11;;4,2,20,10</Arithm>");
            // The ROI 4,2,20,10 crops 40 x 20 to 20 x 10, so its last two values are width and
            // height.
            Bitmap bmp = new Bitmap(40, 20, PixelFormat.Format24bppRgb);
            Assert.True(env.processBmp(ref bmp), env.LastError);
            Assert.Equal(PixelFormat.Format8bppIndexed, bmp.PixelFormat);
            Assert.Equal(new Size(20, 10), bmp.Size);
            bmp.Dispose();
        }

        [Fact]
        public void Pipeline_FailureInRoiStopsTheChainAndSetsLastError()
        {
            Environment env = Environment.getInstance("h013-fail");
            // Gray2Mono needs an 8-bit gray picture and gets a 24-bit one, so the chain stops
            // before the crop to 8 x 8.
            env.loadBatchArithmXML("<Arithm>True;0;128,255,False;0,0,8,8</Arithm><Arithm>True;11;;0,0,8,8</Arithm>");
            using (Bitmap bmp = new Bitmap(16, 8, PixelFormat.Format24bppRgb))
            {
                Bitmap run = bmp;
                Assert.False(env.processBmp(ref run));
                Assert.Equal("[算法:Gray2Mono] 图片非8位灰度图片.", env.LastError);
                // The size stays 16 x 8, which shows that the crop step never ran.
                Assert.Equal(new Size(16, 8), run.Size);
            }
        }

        [Fact]
        public void Dialog_EditsRunsSavesAndReturnsTheQueue()
        {
            string dir = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            Directory.CreateDirectory(dir);
            string file = Path.Combine(dir, "out.bmp");
            // The dialog opens with one step, index 7 with parameter 5.
            string xml = "<Arithm>True;7;5;</Arithm>";
            var shown = new List<string>();
            string time = null;
            int shownBeforeRun = -1;
            bool ok;
            using (Bitmap bmp = new Bitmap(32, 24, PixelFormat.Format8bppIndexed))
                ok = Configure(bmp, ref xml, shown, f =>
                {
                    var lst = Ctl<ListBox>(f, "lstArithm");
                    var queue = Ctl<ListBox>(f, "lstArithmQueue");
                    var grid = Ctl<DataGridView>(f, "tblParams");
                    Assert.Single(Queue(f));
                    // Clear asks for confirmation, and the timer's OK lets it empty the queue.
                    Click(f, "btnClear");
                    Assert.Empty(Queue(f));
                    // List positions serve as step indices here. The queue becomes 7, 4, 40, 5,
                    // with step 40 given parameter 9.
                    foreach (int pos in new[] { 7, 4, 40, 5 })
                    {
                        lst.SelectedIndex = pos;
                        if (pos == 40)
                            grid[1, 0].Value = "9";
                        Click(f, "btnAddArithm");
                    }
                    // Up, down, up moves step 40 from position 2 to position 1, which leaves 7,
                    // 40, 4, 5.
                    queue.SelectedIndex = 2;
                    Click(f, "btnMoveArithmUp");
                    Click(f, "btnMoveArithmDown");
                    Click(f, "btnMoveArithmUp");
                    Assert.Equal(1, queue.SelectedIndex);
                    Click(f, "btnInvalid");
                    Assert.EndsWith("[×]", Queue(f)[1]);
                    queue.SelectedIndex = 1;
                    Click(f, "btnValidate");
                    Assert.EndsWith("[√]", Queue(f)[1]);
                    queue.SelectedIndex = 2;
                    // Deletes step 4 after a second confirmation, which leaves 7, 40, 5.
                    Click(f, "btnDelete");
                    queue.SelectedIndex = 0;
                    // The re-added step 7 shows its default parameter 1, not the 5 it was loaded
                    // with.
                    Assert.Equal("1", grid[1, 0].Value);
                    grid[1, 0].Value = "-3";
                    Click(f, "btnModifyParam");
                    // A drag on the picture sets the selected step's ROI, its width rounded up to 4.
                    var pb = Ctl<PictureBox>(f, "pbImg");
                    // The non-public handlers are invoked directly, with a press at (2, 2) and a
                    // move and release at (13, 9). The width of 11 is rounded up to 12 and the
                    // height is 7, which gives ROI 2,2,12,7.
                    foreach (string h in new[] { "pbImg_MouseDown", "pbImg_MouseMove", "pbImg_MouseUp" })
                        f.GetType().GetMethod(h, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(f,
                            new object[] { pb, new MouseEventArgs(MouseButtons.Left, 1, h == "pbImg_MouseDown" ? 2 : 13, h == "pbImg_MouseDown" ? 2 : 9, 0) });
                    // The last step, DIB2Gray, fails on a gray picture; running to step 0 does not reach it.
                    shownBeforeRun = shown.Count;
                    Click(f, "btnRunToSeled");
                    Assert.Equal(shownBeforeRun, shown.Count);
                    // Running every step reaches DIB2Gray, and its failure text is recorded.
                    Click(f, "btnRun");
                    time = Ctl<Label>(f, "lblTime").Text;
                    ((SaveFileDialog)Dialogs.Field(f, "saveFileDialog")).FileName = file;
                    Click(f, "btnSavePic");
                    Click(f, "btnOK");
                });
            try
            {
                Assert.True(ok);
                // Steps come back in queue order, one per line. Unset ROIs are written as 0,0,0,0,
                // and step 40's second parameter is at its default True.
                Assert.Equal("<Arithm>True;7;-3;2,2,12,7</Arithm>\r\n<Arithm>True;40;9,True;0,0,0,0</Arithm>\r\n"
                    + "<Arithm>True;5;0;0,0,0,0</Arithm>\r\n", xml);
                string failed = "[算法:DIB2Gray] 图片非24位彩图.";
                // Two delete confirmations, one modify confirmation, then the DIB2Gray failure
                // text twice.
                Assert.Equal(new[] { "确定需要删除吗？", "确定需要删除吗？", "确定需要修改参数吗？", failed, failed }, shown);
                Assert.True(double.TryParse(time, out _), time);
                // The saved file keeps the 32 x 24 size of the input.
                using (var saved = new Bitmap(file))
                    Assert.Equal(new Size(32, 24), saved.Size);
            }
            finally { Directory.Delete(dir, true); }
        }

        [Fact]
        public void Dialog_DropsStepsBeyondTheTableSoTheQueueLinesUp()
        {
            // Index 99 has no table entry and is dropped. The invalidation at queue position 0
            // then lands on step 7, which comes back as False.
            string xml = "<Arithm>True;99;;</Arithm><Arithm>True;7;5;</Arithm>";
            bool ok;
            using (Bitmap bmp = new Bitmap(8, 8, PixelFormat.Format24bppRgb))
                ok = Configure(bmp, ref xml, new List<string>(), f =>
                {
                    Ctl<ListBox>(f, "lstArithmQueue").SelectedIndex = 0;
                    Click(f, "btnInvalid");
                    Click(f, "btnOK");
                });
            Assert.True(ok);
            Assert.Equal("<Arithm>False;7;5;0,0,0,0</Arithm>\r\n", xml);
        }
    }
}
