/*
 * xUnit tests for the entitlement ID box, the tips window and the support list. They work through
 * the controls' public members and TestSupport helpers, which show a control in a form, call
 * protected handlers by name, pump messages and read language text. Expected strings come from
 * TestSupport.Text rather than literals, so the tests follow whatever the language file holds.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;
using Xunit;

namespace Tetra.FeatureRepository.Tests
{
    public class ControlTests
    {
        /// <summary>
        /// Laid out in the 8-4-4-4-12 hex groups of a GUID; a copy cut after the fourth group
        /// serves as the failing case.
        /// </summary>
        private const string WellFormedId = "0f1e2d3c-4b5a-6978-8a9b-acbdcedf0011";

        [Fact]
        public void EntitlementBoxReportsTheFormatCheck()
        {
            EntitlementIDTextBox box = new EntitlementIDTextBox();
            List<TextChangedEventEventArgs> reports = new List<TextChangedEventEventArgs>();
            // The indexes below assume one report per assignment to Text, in assignment order.
            box.TextChangedEvent += (sender, e) => reports.Add(e);

            // Surrounding spaces still pass the format check, and the report carries the text as
            // assigned, untrimmed.
            box.Text = " " + WellFormedId + " ";
            box.Text = "0f1e2d3c-4b5a-6978-8a9b";

            Assert.True(reports[0].isMatchInputCheck);
            Assert.Equal(" " + WellFormedId + " ", reports[0].Text);
            Assert.False(reports[1].isMatchInputCheck);
        }

        [Fact]
        public void PreviewEndsInTheInvalidIdTip()
        {
            EntitlementIDTextBox box = new EntitlementIDTextBox();
            using (Form form = TestSupport.ShowInForm(box))
            {
                PictureBox icon = TestSupport.Find<PictureBox>(box).Single();
                // A well-formed ID alone puts a preview image on the icon; it is kept so the image
                // after the query can be compared with it.
                box.Text = WellFormedId;
                Image preview = icon.Image;
                Assert.NotNull(preview);

                // Raise calls the protected OnClick by name. The query then runs while the test
                // goes on, so IsBusy is already true, and PumpUntil processes messages until it
                // clears.
                TestSupport.Raise(icon, "OnClick");
                Assert.True(box.IsBusy);
                TestSupport.PumpUntil(() => !box.IsBusy);
                Assert.NotNull(icon.Image);
                Assert.NotSame(preview, icon.Image);

                TestSupport.Raise(icon, "OnMouseHover");
                // Single over the visible open forms fails if no tip or more than one tip is
                // showing.
                TipsWindow tip = Application.OpenForms.OfType<TipsWindow>().Single(t => t.Visible);
                Assert.Equal(TestSupport.Text("__Functional_SellingFeature_QueryEntitlement_InvalidEid"), TestSupport.Find<Label>(tip).Single().Text);
                // Hiding the tip keeps the Visible filter in any later search from matching it.
                tip.Hide();
            }
        }

        [Fact]
        public void EmptyTextStartsNoQuery()
        {
            EntitlementIDTextBox box = new EntitlementIDTextBox();
            using (TestSupport.ShowInForm(box))
            {
                PictureBox icon = TestSupport.Find<PictureBox>(box).Single();
                box.Text = WellFormedId;
                // Whitespace-only text replaces a valid ID, so the click must start nothing and
                // leave the icon without an image.
                box.Text = "   ";

                TestSupport.Raise(icon, "OnClick");

                Assert.Null(icon.Image);
                Assert.False(box.IsBusy);
            }
        }

        [Fact]
        public void TipShowsTextOrTable()
        {
            using (TipsWindow tip = new TipsWindow())
            {
                Label text = TestSupport.Find<Label>(tip).Single();
                DataGridView table = TestSupport.Find<DataGridView>(tip).Single();
                tip.SetHeader(new List<string> { "Feature", "Total", "Available" });

                // Setting rows clears the text label, and each string array becomes one row with
                // its cells in header order.
                tip.SetToolTip(new List<string[]> { new[] { "Feature 101", "5", "3" }, new[] { "Feature 102", "2", "0" } });
                Assert.Equal(string.Empty, text.Text);
                Assert.Equal(2, table.Rows.Count);
                Assert.Equal("3", table.Rows[0].Cells[2].Value);
                Assert.Equal(new[] { "Feature", "Total", "Available" }, table.Columns.Cast<DataGridViewColumn>().Select(c => c.HeaderText));

                // Setting text empties the table again.
                tip.SetToolTip("Loading");
                Assert.Equal("Loading", text.Text);
                Assert.Equal(0, table.Rows.Count);
            }
        }

        [Fact]
        public void SupportListShowsMessagesInAlternateRows()
        {
            SupportTipsListView list = new SupportTipsListView();
            using (TestSupport.ShowInForm(list))
            {
                ListView view = TestSupport.Find<ListView>(list).Single();

                list.DisplaySupportInformation(SupportInformationType.SP_LOAD_EID_FAILED, "E-17", Color.Red);
                // Adds a message from a worker thread. Pumping keeps the UI thread free until the
                // call finishes, so a call passed over to the UI thread can still complete.
                Task worker = Task.Run(() => list.DisplaySupportInformation(SupportInformationType.SP_CONNECT_INITIALIZING));
                TestSupport.PumpUntil(() => worker.IsCompleted);
                list.DisplaySupportInformation("Third", Color.Empty);

                Assert.Equal(string.Format(TestSupport.Text("SP_LOAD_EID_FAILED"), "E-17"), view.Items[0].Text);
                Assert.Contains("E-17", view.Items[0].Text);
                Assert.Equal(Color.Red, view.Items[0].ForeColor);
                // A message type given without an argument is formatted with an empty string in
                // its place.
                Assert.Equal(string.Format(TestSupport.Text("SP_CONNECT_INITIALIZING"), string.Empty), view.Items[1].Text);
                // Only the second of the three rows is LightGray, so the shading alternates by row
                // position whichever thread added the row.
                Assert.Equal(new[] { false, true, false }, view.Items.Cast<ListViewItem>().Select(i => i.BackColor == Color.LightGray));
            }
        }
    }
}
