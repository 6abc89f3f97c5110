/*
 * Lets tests act on modal windows from a polling UI timer. OnNextWindow watches open forms,
 * CloseNextMessageBox uses it to capture and close a message box, and Field and Click reach
 * non-public members by reflection.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;

namespace Tests.Spectrometer
{
    /// <summary>Drives modal windows in tests: acts on the next window that opens, from a UI timer.</summary>
    static class Dialogs
    {
        public static void OnNextWindow(Func<Form, bool> act)
        {
            // The WinForms timer ticks on the UI thread only while a message loop runs, such as
            // inside a modal ShowDialog.
            var timer = new Timer { Interval = 50 };
            timer.Tick += (s, e) =>
            {
                // Copying OpenForms first lets act close a form without changing the collection
                // mid-loop; polling continues until act returns true.
                foreach (Form f in Application.OpenForms.Cast<Form>().ToArray())
                    if (f.Modal && act(f)) { timer.Dispose(); return; }
            };
            timer.Start();
        }

        /// <summary>Closes the next message box and gives its text.</summary>
        public static Func<string> CloseNextMessageBox()
        {
            string text = null;
            OnNextWindow(f => { if (f.GetType().Name != "MessageBoxForm") return false; text = string.Join(" ", f.Controls.Cast<Control>().Select(c => c.Text)) + " " + Field(f, "msgbox_text"); f.Close(); return true; });
            // The returned function reads text later and gives null until a message box has been
            // closed.
            return () => text;
        }

        public static object Field(object o, string name) => o.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public)?.GetValue(o);
        /// <summary>
        /// The handler gets a null sender and empty event args.
        /// </summary>
        public static void Click(object form, string handler) => form.GetType().GetMethod(handler, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(form, new object[] { null, EventArgs.Empty });
    }
}
