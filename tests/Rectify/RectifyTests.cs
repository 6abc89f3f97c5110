/*
 * Checks per-camera rectification strings and the rectification entry points. Strings are written
 * and read by camera id through both Rectify instances and Definer.StaticDefine, and each test
 * reads a value back through the other side. Calls that open dialogs run under Drive, whose timer
 * closes message boxes and answers other windows. Dispose deletes the files written for the ids
 * that a test used.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Rectify;
using Tests.Spectrometer;
using Xunit;

namespace Tests.Rectify
{
    public class RectifyTests : IDisposable
    {
        /// <summary>
        /// A string with QRDOT, PhyViewRange and Resolution tags in front of its data.
        /// </summary>
        const string Qr = "<QRDOT>1</QRDOT><PhyViewRange>0,10,100,50</PhyViewRange><Resolution>0.5</Resolution>4096,3000;1,1;30,40,3738.8,2669.8";
        readonly List<int> m_ids = new List<int>();

        // Each test uses its own camera ids; their files (beside Application.StartupPath) are removed afterwards.
        global::Rectify.Rectify Cam(int id)
        {
            // Records the id so that Dispose can delete its file.
            m_ids.Add(id);
            return global::Rectify.Rectify.getInstance(id);
        }

        public void Dispose()
        {
            // The path puts a backslash-separated file name directly after
            // Application.StartupPath.
            foreach (int id in m_ids)
                File.Delete(Application.StartupPath + string.Format(@"\RectifyString-{0}.txt", id));
        }

        // Runs act while a timer answers the dialogs it opens; returns the texts of the message boxes shown.
        // Other windows are answered once they have been open for half a second: Mono's file dialog
        // deadlocks when it is closed while it still makes its thumbnails.
        static List<string> Drive(Action act, Action<Form> answer)
        {
            var shown = new List<string>();
            var ticks = new Dictionary<Form, int>();
            // Ticks every 100 ms on the UI thread, so dialogs that act opens modally are served
            // from within their own message loop.
            var timer = new Timer { Interval = 100 };
            // Ticks are counted per form. From the sixth tick on, answer is called on every tick
            // until the form closes.
            timer.Tick += (s, e) =>
            {
                foreach (Form f in Application.OpenForms.Cast<Form>().ToArray())
                {
                    if (f.GetType().Name == "MessageBoxForm")
                    {
                        shown.Add((string)Dialogs.Field(f, "msgbox_text"));
                        f.Close();
                    }
                    else if ((ticks[f] = ticks.TryGetValue(f, out int n) ? n + 1 : 1) > 5)
                        answer(f);
                }
            };
            timer.Start();
            try { act(); }
            finally { timer.Dispose(); }
            return shown;
        }

        static Bitmap Gray(int w, int h) => new Bitmap(w, h, PixelFormat.Format8bppIndexed);

        [Fact]
        public void FrmTest_PicksImageFromItsDialogAndShowsLastError()
        {
            string dir = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            Directory.CreateDirectory(dir);
            try
            {
                string file = Path.Combine(dir, "board.bmp");
                using (Bitmap bmp = Gray(64, 48))
                    bmp.Save(file, ImageFormat.Bmp);
                using (var wnd = new frmTest())
                {
                    wnd.Show();
                    // The file dialog is preset to the saved bitmap, so accepting it opens that
                    // file.
                    var dlg = (OpenFileDialog)Dialogs.Field(wnd, "openFileDialog");
                    dlg.FileName = file;
                    var btn = (Button)wnd.Controls.Find("btnTest", true)[0];
                    // Cleared first, so a non-empty value afterwards must come from this click.
                    DotRectifyArithm.LastError = null;
                    List<string> shown = Drive(btn.PerformClick, f =>
                    {
                        // Every window except frmTest is accepted, so the main window stays open.
                        if (f != wnd)
                            f.AcceptButton.PerformClick();
                    });
                    Assert.False(string.IsNullOrEmpty(DotRectifyArithm.LastError));
                    // Exactly one message box appears, and it carries the LastError text.
                    Assert.Equal(new[] { DotRectifyArithm.LastError }, shown);
                }
            }
            finally
            {
                Directory.Delete(dir, true);
            }
        }

        [Fact]
        public void RectifyString_IsKeptPerCamera()
        {
            Cam(9401);
            // Written through the static define and read back through an instance with the same
            // id.
            Definer.StaticDefine.setRectifyString("a\r\nb", 9401);
            Assert.True(Cam(9401).HaveRectifyString);
            Assert.Equal("a\r\nb", Cam(9401).getRectifyString());

            // Id 9402 starts empty, and writing to it leaves 9401 unchanged.
            Assert.False(Cam(9402).HaveRectifyString);
            Cam(9402).setRectifyString("c");
            Assert.Equal("c", Definer.StaticDefine.getRectifyString(9402));
            Assert.Equal("a\r\nb", Definer.StaticDefine.getRectifyString(9401));
            // Setting null removes the string.
            Cam(9402).setRectifyString(null);
            Assert.False(Cam(9402).HaveRectifyString);
        }

        [Fact]
        public void DoRectify_Answers()
        {
            using (Bitmap gray = Gray(64, 48))
            using (Bitmap argb = new Bitmap(64, 48, PixelFormat.Format32bppArgb))
            {
                // With no string for this camera, doRectify fails before it looks at the image.
                Assert.False(Cam(9411).doRectify(gray));
                Assert.Equal("纠正字符串为空.", global::Rectify.Rectify.LastError);

                Cam(9411).setRectifyString(Qr);
                // Only 8-bit gray and 24-bit colour are accepted, so 32-bit ARGB is refused.
                Assert.False(Cam(9411).doRectify(argb));
                Assert.Equal("仅支持8位灰度和24位彩图.", global::Rectify.Rectify.LastError);
                // The QR-dot path hands the image to the native rectification, which answers nothing.
                Assert.True(Cam(9411).doRectify(gray));

                // The grid path fails where the stand-in cannot count the matrix.
                Cam(9411).setRectifyString("<GridSize>0</GridSize>1,2,3,4");
                Assert.False(Cam(9411).doRectify(gray));
                Assert.Equal("创建畸变影射信息失败.", global::Rectify.Rectify.LastError);
            }
        }

        [Fact]
        public void NewString_DropsTheOldMatrix()
        {
            using (Bitmap gray = Gray(64, 48))
            {
                Cam(9421).setRectifyString("<GridSize>0</GridSize>1,2,3,4");
                Cam(9421).doRectify(gray);
                DotRectifyArithm.LastError = null;
                // Clearing LastError between the runs shows whether the second string led to a
                // fresh matrix computation.
                Cam(9421).setRectifyString("<GridSize>0</GridSize>5,6,7,8");
                Cam(9421).doRectify(gray);
                // Only a new countRectifyMatrix call sets this again.
                Assert.NotNull(DotRectifyArithm.LastError);
            }
        }

        [Fact]
        public void CleanAndEdit_UpdateTheCachedString()
        {
            Cam(9431).setRectifyString("x");
            // cleanRecifyString empties the stored string for this id.
            Cam(9431).cleanRecifyString();
            Assert.False(Cam(9431).HaveRectifyString);

            Cam(9432).setRectifyString(Qr);
            Drive(Cam(9432).editQRDotRectifyInfo, f =>
            {
                // OK is clicked on the edit dialog once it has been open for half a second.
                if (f is frmEditQRDotRectifyInfo)
                    ((Button)f.Controls.Find("btnOK", true)[0]).PerformClick();
            });
            // The dialog parses range and resolution from the string and writes them back in front.
            string edited = "<PhyViewRange>0,10,100,50</PhyViewRange><Resolution>0.5</Resolution><QRDOT>1</QRDOT>4096,3000;1,1;30,40,3738.8,2669.8";
            // Both the stored string and the instance's copy show the rewrite.
            Assert.Equal(edited, Definer.StaticDefine.getRectifyString(9432));
            Assert.Equal(edited, Cam(9432).getRectifyString());
        }
    }
}
