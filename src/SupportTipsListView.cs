using System;
using System.Drawing;
using System.Windows.Forms;
using CMT.ResourceManager;

namespace Tetra.FeatureRepository
{
    /// <summary>
    /// SupportTipsListView is a UserControl.It's designed for displaying all support info such as
    /// Licensing error message, Firmware's version, support product list.
    /// </summary>	
    public partial class SupportTipsListView : UserControl
    {
        /// <summary>
        /// The call back delegate of display supporting information.
        /// </summary>
        private delegate void DisplaySupportInfoCallBack(string info, Color textColor);
        /// <summary>
        /// Initialize a new instance of SupportTipsListView.
        /// </summary>
        public SupportTipsListView()
        {
            InitializeComponent();
            // The single column is added only if none exists yet; every item's text goes into
            // column 0.
            if (listViewLog.Columns.Count < 1)
            {
                listViewLog.Columns.Add("InfoContent");
                listViewLog.Columns[0].Width = listViewLog.Width;
            }
        }
        private void SupportTipsListView_Resize(object sender, EventArgs e)
        {
            if (listViewLog.Columns.Count > 0)
            {
                // On resize the column is kept 10 pixels narrower than the list view, while the
                // constructor uses the full width.
                listViewLog.Columns[0].Width = listViewLog.Width - 10;
            }
        }
        /// <summary>
        /// Append one item to the list
        /// </summary>
        /// <param name="info"></param>
        public void AddOneInformation(string info, Color textColor)
        {
            ListViewItem newInfo = new ListViewItem(info);
            // Color.Empty keeps the list view's default text colour.
            if (textColor != Color.Empty)
            {
                newInfo.ForeColor = textColor;
            }
            // The count is read before the add, so items at odd indexes get grey: the first item
            // at index 0 stays plain and the second at index 1 is grey.
            if (listViewLog.Items.Count % 2 == 1)
            {
                newInfo.BackColor = Color.LightGray;
            }
            listViewLog.Items.Add(newInfo);
            // Scrolls so the newest message is always in view.
            newInfo.EnsureVisible();
        }

        #region Public Method

        /// <summary>
        /// Display the information of support into support item list.
        /// </summary>			
        /// <param name="supportInfoType">Support information type.</param>
        public void DisplaySupportInformation(SupportInformationType supportInfoType)
        {
            DisplaySupportInformation(supportInfoType, string.Empty, Color.Empty);
        }

        /// <summary>
        /// Display the information of support into support item list.
        /// </summary>		
        /// <param name="supportInfoType">Support information type.</param>
        /// <param name="additionalMessage">Addition information.</param>
        /// <param name="textColor"> the info text color</param>
        public void DisplaySupportInformation(SupportInformationType supportInfoType, string additionalMessage, Color textColor)
        {
            // The resource named after the enum value is used as a format string, with
            // additionalMessage filling {0}; the empty default leaves that placeholder blank.
            string strSupportInfo = string.Format(ResourceServiceSingleton.LanguageResource().GetString(supportInfoType.ToString()),
                additionalMessage);
            DisplaySupportInformation(strSupportInfo, textColor);
        }

        /// <summary>
        /// Display the information of support into support item list.
        /// </summary>			
        /// <param name="supportInfo">Support information</param>
        /// <param name="textColor"> the info text color </param>
        public void DisplaySupportInformation(string supportInfo, Color textColor)
        {
            //Ensure display thread safe
            if (this.InvokeRequired)
            {
                // Invoke blocks the calling thread until the UI thread has added the item; the
                // re-entered call then takes the direct path.
                this.Invoke(new DisplaySupportInfoCallBack(this.DisplaySupportInformation), supportInfo, textColor);
                return;
            }
            AddOneInformation(supportInfo, textColor);
        }
        #endregion
    }
}
