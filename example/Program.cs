using System;
using System.Drawing;
using System.Windows.Forms;

namespace Tetra.FeatureRepository.Example
{
    /// <summary>
    /// Does the host's part: a form holding an EntitlementIDTextBox and a SupportTipsListView,
    /// which at start lists the repository that the factory gives, its features and whether the
    /// CPS is activated. It gives no role, charges no key and writes no licence file.
    /// </summary>
    internal static class Program
    {
        [STAThread]
        private static void Main()
        {
            using (Form form = new Form())
            {
                EntitlementIDTextBox entitlementIdBox = new EntitlementIDTextBox();
                SupportTipsListView supportTips = new SupportTipsListView();
                form.Text = "Tetra.FeatureRepository example";
                form.ClientSize = new Size(560, 320);
                // The box keeps its own (auto) size, so its icon column stays inside the form.
                entitlementIdBox.Location = new Point(0, 0);
                supportTips.Bounds = new Rectangle(0, entitlementIdBox.Bottom + 4, 560, 316 - entitlementIdBox.Bottom);
                supportTips.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
                form.Controls.Add(entitlementIdBox);
                form.Controls.Add(supportTips);
                form.Shown += delegate { ShowStatus(supportTips); };
                Application.Run(form);
            }
        }

        private static void ShowStatus(SupportTipsListView supportTips)
        {
            supportTips.DisplaySupportInformation(SupportInformationType.SP_CONNECT_INITIALIZING);
            ISellFeatureRepository repository = SellFeatureRepositoryFactory.GetSellFeatureRepository();
            supportTips.DisplaySupportInformation("Repository: " + repository.GetType().Name, Color.Empty);
            foreach (SellFeatureItem item in repository.Items)
            {
                supportTips.DisplaySupportInformation(item.ID + ": " + item.Name, Color.Empty);
            }

            supportTips.DisplaySupportInformation("CPS activated: " + TetraLicenseAdapter.IsCPSActivated(), Color.Empty);
        }
    }
}
