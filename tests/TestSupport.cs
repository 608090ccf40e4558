using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Xunit;

// The library keeps static state (singletons, the License folder, the roles), so tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tetra.FeatureRepository.Tests
{
    internal static class TestSupport
    {
        /// <summary>
        /// The License folder that the library keeps beside its own folder.
        /// </summary>
        internal static readonly string LicenseRoot = Path.Combine(
            Directory.GetParent(Path.GetDirectoryName(typeof(TetraLicenseUtil).Assembly.Location)).FullName, "License");

        internal static void ClearLicenseFolder()
        {
            if (Directory.Exists(LicenseRoot))
            {
                Directory.Delete(LicenseRoot, true);
            }
        }

        internal static string Text(string key)
        {
            return CMT.ResourceManager.ResourceServiceSingleton.LanguageResource().GetString(key);
        }

        internal static IEnumerable<T> Find<T>(Control parent) where T : Control
        {
            foreach (Control child in parent.Controls)
            {
                if (child is T)
                {
                    yield return (T)child;
                }

                foreach (T grandChild in Find<T>(child))
                {
                    yield return grandChild;
                }
            }
        }

        /// <summary>
        /// Processes window messages until done holds, as the host's message loop would.
        /// </summary>
        internal static void PumpUntil(Func<bool> done)
        {
            Stopwatch watch = Stopwatch.StartNew();
            while (!done() && watch.Elapsed < TimeSpan.FromSeconds(20))
            {
                Application.DoEvents();
                Thread.Sleep(10);
            }

            Assert.True(done());
        }

        /// <summary>
        /// A shown form on a thread with the Windows Forms synchronization context, as the host gives.
        /// </summary>
        internal static Form ShowInForm(Control control)
        {
            SynchronizationContext.SetSynchronizationContext(new WindowsFormsSynchronizationContext());
            Form form = new Form();
            form.ClientSize = new System.Drawing.Size(600, 300);
            form.Controls.Add(control);
            form.Show();
            Application.DoEvents();
            return form;
        }

        internal static void Raise(Control control, string method)
        {
            control.GetType().GetMethod(method, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic)
                .Invoke(control, new object[] { EventArgs.Empty });
        }
    }
}
