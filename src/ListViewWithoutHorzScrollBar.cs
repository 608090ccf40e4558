using System.Windows.Forms;
using Pritatro.Common.LogUtility;

namespace Tetra.FeatureRepository
{
    /// <summary>
    /// This class is used to control horizontal scroll bar of the list view.
    /// </summary>
    public class ListViewWithoutHorzScrollBar : ListView
    {
        /// <summary>
        /// The flag of horizontal scroll bar.
        /// </summary>
        private const int SB_HORZ = 0;
        /// <summary>
        /// Overrides the WndProc handler.
        /// </summary>
        /// <param name="m">The message of head.</param>
        protected override void WndProc(ref Message m)
        {
            // Runs on every window message, so the horizontal bar is hidden again whenever the
            // list view would show it, in List and Details views only.
            if (View == System.Windows.Forms.View.List || View == System.Windows.Forms.View.Details)
                if (NativeMethods.ShowScrollBar(Handle, SB_HORZ, 0) == 0)//disable the list view's default horizontal scroll bar.Hide far right column issues.
                    LogManager.GetLogger("Exp_Logger").Error("ShowScrollBar failed!");

            // A zero return from ShowScrollBar is only logged; the message is still passed on.
            base.WndProc(ref m);
        }
    }
}
