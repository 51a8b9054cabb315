using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using ncPOD_Sdk;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    /// <summary>
    /// Runs every test body on one thread that plays the application's UI thread: it owns the
    /// form, the machine and its status timer, and pumps their events while a test waits.
    /// </summary>
    internal static class Ui
    {
        private static readonly BlockingCollection<Action> work = new BlockingCollection<Action>();
        internal static Form form;

        static Ui()
        {
            Thread thread = new Thread(delegate() { foreach (Action action in work.GetConsumingEnumerable()) action(); });
            thread.IsBackground = true;
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
        }

        internal static void run(Action body)
        {
            Exception failure = null;
            using (ManualResetEventSlim done = new ManualResetEventSlim())
            {
                work.Add(delegate
                {
                    try { body(); }
                    catch (Exception e) { failure = e; }
                    done.Set();
                });
                done.Wait();
            }
            if (failure != null) throw new Exception(failure.Message, failure);
        }

        internal static string file(string name)
        {
            return Path.Combine(Application.StartupPath, name);
        }

        /// <summary>
        /// A fresh start: no saved files, a new form, StartOperation.
        /// </summary>
        internal static void start()
        {
            foreach (string name in new[] { "machine_definitions.dat", "tool_definitions.dat", "macros.dat" }) File.Delete(file(name));
            ncPOD.Enabled = false;
            form = new Form();
            form.Show();
            ncPOD.StartOperation(form);
        }

        /// <summary>
        /// Pumps the UI thread's events until the condition holds.
        /// </summary>
        internal static void waitFor(Func<bool> condition, int timeoutMs = 30000)
        {
            DateTime end = DateTime.Now.AddMilliseconds(timeoutMs);
            while (!condition())
            {
                if (DateTime.Now > end) throw new TimeoutException("still " + ncPOD.Alerts.Text);
                Application.DoEvents();
                Thread.Sleep(10);
            }
        }

        internal static void pump(int milliseconds)
        {
            DateTime end = DateTime.Now.AddMilliseconds(milliseconds);
            waitFor(() => DateTime.Now > end);
        }

        /// <summary>
        /// Enabled, connected, a valid card, all axes at zero and nothing running.
        /// </summary>
        internal static void operational()
        {
            if (form == null) start();
            ncPOD.PartLocationLocked = false;
            ncPOD.Enabled = true;
            waitFor(() => ncPOD.Alerts.Text == "SD card is invalid" || ncPOD.Alerts.Text == "Machine is operational");
            if (ncPOD.Alerts.Text == "SD card is invalid") ncPOD.Alerts.MenuItems[0].PerformClick();
            waitFor(() => ncPOD.Alerts.Text == "Machine is operational");
            ncPOD.doAction(null, ncPOD.setPositionsToZero);
            waitFor(() => ncPOD.Axes[0].PositionInMm == 0 && ncPOD.Axes[1].PositionInMm == 0 && ncPOD.Axes[2].PositionInMm == 0);
        }

        internal static bool logged(int from, string text)
        {
            return ncPOD.Log.from(from).Any(entry => entry.ToString().Contains(text));
        }

        /// <summary>
        /// Closes the message boxes that are open; false if there were none.
        /// </summary>
        internal static bool closeMessageBoxes()
        {
            Form[] boxes = Application.OpenForms.Cast<Form>().Where(f => f.GetType().Name.Contains("MessageBox")).ToArray();
            foreach (Form box in boxes)
            {
                box.BeginInvoke(new MethodInvoker(box.Close));
            }
            return boxes.Length > 0;
        }
    }
}
