/*
 * Wraps a text box and a clickable status icon into a control that previews what an entitlement ID
 * grants. Each text change raises TextChangedEvent with a format check, empties the result cache
 * and resets the icon. Clicking the icon in its preview state disables the box and looks the ID up
 * on a BackgroundWorker, which stores the outcome in entitlementDetailList. The completion handler
 * re-enables the box and, only if the box still holds the queried ID, puts the product rows or an
 * error text into the shared TipsWindow. That window opens when the pointer hovers a non-preview
 * icon.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;
using commonLicensing;
using Pritatro.Common.CustomException;
using CMT.ResourceManager;
using Tetra.FeatureRepository.Properties;
using System.Text.RegularExpressions;

namespace Tetra.FeatureRepository {
    /// <summary>
    /// Carries the result of the format check, made on the trimmed text, and the untrimmed box text
    /// to TextChangedEvent subscribers.
    /// </summary>
    public class TextChangedEventEventArgs : EventArgs {
        public bool isMatchInputCheck { get; set; }

        public string Text { get; set; }
    }


    /// <summary>
    /// EntitlementIDTextBox is a UserControl with an entitlement ID text box that automatically provides entitlement preview feature.
    /// </summary>
    public partial class EntitlementIDTextBox : UserControl {
        #region Instance Variables

        /// <summary>
        /// Filled on first use by the FlexeraRepository property and reused afterwards.
        /// </summary>
        private FlexeraFeatureRepository _featureRepository;

        /// <summary>
        /// Tips window to display score / selected item list for iconbox
        /// </summary>
        private TipsWindow _iconTipWindow = new TipsWindow();

        /// <summary>
        /// The current state gates user actions: only PREVIEW lets a click start a query, and only
        /// LOADLING, FINISHED and ERROR let a hover open the tip window.
        /// </summary>
        enum IconType {
            NONE,
            LOADLING,
            FINISHED,
            ERROR,
            PREVIEW
        }
        /// <summary>
        /// Replaced by NONE in the constructor, so an empty box shows no icon.
        /// </summary>
        IconType currentIconType = IconType.PREVIEW;
        /// <summary>
        ///  persistence previewed entitlementIDList. This increases the speed of preview action.
        /// </summary>
        private Dictionary<string, EntitlementList> entitlementDetailList = new Dictionary<string, EntitlementList>();
        /// <summary>
        /// Outcome that DoWork hands to the completion handler together with the queried ID.
        /// </summary>
        enum QueryResult {
            SUCCESS,
            NOFOUND,
            ERROR
        }
        IResourceService rs = ResourceServiceSingleton.LanguageResource();
        /// <summary>
        /// locker makes DoWork run one lookup at a time even when several workers exist. The
        /// dictionary is locked on its own instance for every read and write, because both worker
        /// threads and the UI thread touch it.
        /// </summary>
        private object locker = new object();
        private object repositoryLocker = new object();
        private string processingEid = string.Empty;
        private ToolTip loadedEntitlementTip = new ToolTip();

        #endregion
        /// <summary>
        /// Double-checked lazy creation. If the factory returns another type, the cast yields null,
        /// the field stays null and the next access tries the factory again.
        /// </summary>
        private FlexeraFeatureRepository FlexeraRepository {
            get {
                if (_featureRepository != null) return _featureRepository;
                lock (repositoryLocker) {
                    if (_featureRepository == null) _featureRepository = SellFeatureRepositoryFactory.GetSellFeatureRepository() as FlexeraFeatureRepository;
                    return _featureRepository;
                }
            }
        }

        #region Public Method

        /// <summary>
        /// The three headers match the three values per row that SetToolTipInfo(EntitlementList)
        /// builds, and they are set once here because SetHeader clears the columns.
        /// </summary>
        public EntitlementIDTextBox() {
            InitializeComponent();
            SetIconType(IconType.NONE);
            _iconTipWindow.SetHeader(new List<string>(){rs.GetString("__Functional_Entitlement_FeatureName"),rs.GetString("__Functional_Entitlement_TotalCount"),
                                                                rs.GetString("__Functional_Entitlement_AvailableCount")});
        }
        #endregion

        #region Public Properties

        /// <summary>
        /// Entitlement TextBox Text.
        /// </summary>
        public override string Text {
            get { return this.eidTextBox.Text; }
            set { this.eidTextBox.Text = value; }
        }

        private bool _isShowTip = true;

        public bool IsShowTip {
            get { return _isShowTip; }
            set { _isShowTip = value; }
        }

        /// <summary>
        /// True while a query runs, because the box is disabled when the icon is clicked and
        /// enabled again in the completion handler.
        /// </summary>
        public bool IsBusy {
            get { return !(this.eidTextBox.Enabled); }
        }

        #endregion
        /// <summary>
        /// Shows the repository's loaded-entitlement text on box hover, only when IsShowTip is on
        /// and that text is not empty.
        /// </summary>
        private void ShowLoadedEntitlementListTip() {
            if (_isShowTip && !string.IsNullOrEmpty(FlexeraRepository.LoadedEntitlementTips)) {
                loadedEntitlementTip.Show(this.FlexeraRepository.LoadedEntitlementTips, this.eidTextBox);
            }
        }

        #region Event Handlers

        /// <summary>
        /// The loading image is stretched and the others are centered. NONE only clears the image
        /// and keeps the previous size mode. Every case records the new state, which the click and
        /// hover handlers read.
        /// </summary>
        private void SetIconType(IconType iconType) {
            switch (iconType) {
                case IconType.NONE:
                    this.infoIcon.Image = null;
                    break;
                case IconType.LOADLING:
                    this.infoIcon.Image = Resources.LoadingIcon;
                    this.infoIcon.SizeMode = PictureBoxSizeMode.StretchImage;
                    break;
                case IconType.FINISHED:
                    this.infoIcon.Image = Resources.FinishedInformation;
                    this.infoIcon.SizeMode = PictureBoxSizeMode.CenterImage;
                    break;
                case IconType.ERROR:
                    this.infoIcon.Image = Resources.Error;
                    this.infoIcon.SizeMode = PictureBoxSizeMode.CenterImage;
                    break;
                case IconType.PREVIEW:
                    this.infoIcon.Image = Resources.Preview;
                    this.infoIcon.SizeMode = PictureBoxSizeMode.CenterImage;
                    break;
            }
            currentIconType = iconType;
        }

        private void SetToolTipInfo(string info) {
            this._iconTipWindow.SetToolTip(info);
        }

        /// <summary>
        /// Builds one row per entitlement item as product name, total count and available count, in
        /// header order.
        /// </summary>
        private void SetToolTipInfo(EntitlementList entitlementList) {
            List<string[]> lineItems = new List<string[]>();
            foreach (EntitlementResponseItem item in entitlementList.entitlementItems) {
                lineItems.Add(new string[] { item.productName, item.totalCount.ToString(), item.availableCount.ToString() });
            }
            this._iconTipWindow.SetToolTip(lineItems);
        }

        /// <summary>
        /// Change icon when the content user typed changed.
        /// </summary>
        private void eidTextBox_TextChanged(object sender, EventArgs e) {
            // Anchored pattern of five hex groups sized 8-4-4-4-12 and joined by hyphens, with
            // letters in either case. The text is trimmed first, so surrounding spaces do not fail
            // it.
            string strPattern = @"^[a-fA-F0-9]{8}-[a-fA-F0-9]{4}-[a-fA-F0-9]{4}-[a-fA-F0-9]{4}-[a-fA-F0-9]{12}$";
            Regex regex = new Regex(strPattern);
            String inputText = (sender as TextBox).Text.Trim();
            Boolean isInputMatch = regex.IsMatch(inputText);
            // Raised on every change, including an empty box, before the icon is updated.
            if (TextChangedEvent != null) {
                var eventArgs = new TextChangedEventEventArgs();
                eventArgs.isMatchInputCheck = isInputMatch;
                eventArgs.Text = this.eidTextBox.Text;
                TextChangedEvent.Invoke(this, eventArgs);
            }
            //Change the display of entitlementIcon.

            if (string.IsNullOrEmpty(inputText)) {
                SetIconType(IconType.NONE);
                SetToolTipInfo("");
            } else {
                SetIconType(IconType.PREVIEW);
                SetToolTipInfo(ResourceServiceSingleton.LanguageResource().GetString("__Functional_SellingFeature_LeftClick_to_Preview"));
            }
            //Delete corresponding record from dictionary when EID changed.
            lock (entitlementDetailList) {
                // The whole cache is cleared, not only the old ID, so an ID typed again is always
                // queried again.
                entitlementDetailList.Clear();
            }
        }

        private void StartQueryTask(string eidText) {
            using (BackgroundWorker queryEntitlementWorker = new BackgroundWorker()) {
                queryEntitlementWorker.WorkerSupportsCancellation = true;
                queryEntitlementWorker.WorkerReportsProgress = true;
                queryEntitlementWorker.DoWork += new DoWorkEventHandler(queryEntitlementWorker_DoWork);
                queryEntitlementWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(queryEntitlementWorker_RunWorkerCompleted);

                //Display loading icon and tool tip for loading entitlement.
                SetIconType(IconType.LOADLING);
                SetToolTipInfo(ResourceServiceSingleton.LanguageResource().GetString("__Functional_SellingFeature_Loading_Entitlement"));

                // Marks the ID as in flight with a null entry. If the lookup never replaces it,
                // the completion handler treats it as a failure.
                lock (entitlementDetailList) { entitlementDetailList[eidText] = null; }
                // Returns at once. DoWork runs on a pool thread, and RunWorkerCompleted is raised
                // back on the UI thread that started the worker.
                queryEntitlementWorker.RunWorkerAsync(eidText);
            }
        }

        /// <summary>
        /// SUCCESS needs a non-null list with at least one item, and a null or empty list gives
        /// NOFOUND. The not-found error code also gives NOFOUND, and any other exception gives
        /// ERROR with a null cache entry. An empty argument leaves Result unset.
        /// </summary>
        void queryEntitlementWorker_DoWork(object sender, DoWorkEventArgs e) {
            String eidText = e.Argument as string;
            if (!string.IsNullOrEmpty(eidText)) {
                // Serializes lookups across workers, so a second ID waits until the first lookup
                // finishes.
                lock (locker) {
                    try {
                        EntitlementList entitlementList = TetraLicenseAdapter.GetEntitlementDetails(eidText);
                        if (entitlementList != null && entitlementList.entitlementItems.Count > 0) {
                            e.Result = new Tuple<string, QueryResult>(eidText, QueryResult.SUCCESS);
                        } else {
                            e.Result = new Tuple<string, QueryResult>(eidText, QueryResult.NOFOUND);
                        }
                        lock (entitlementDetailList) { entitlementDetailList[eidText] = entitlementList; }
                    } catch (CommonException e1) {
                        if (e1.ErrorCode.Equals(CommonErrorCode.LM_ENTITLEMENT_NOT_FOUND)) {
                            lock (entitlementDetailList) { entitlementDetailList[eidText] = null; }
                            e.Result = new Tuple<string, QueryResult>(eidText, QueryResult.NOFOUND);
                        } else {
                            lock (entitlementDetailList) { entitlementDetailList[eidText] = null; }
                            e.Result = new Tuple<string, QueryResult>(eidText, QueryResult.ERROR);
                        }
                    } catch {
                        lock (entitlementDetailList) { entitlementDetailList[eidText] = null; }
                        e.Result = new Tuple<string, QueryResult>(eidText, QueryResult.ERROR);
                    }
                }
            }
        }

        /// <summary>
        /// Re-enables the box before the stale check, so the box becomes usable even when the
        /// result is thrown away. While the query runs the box is disabled, so a mismatch comes
        /// from Text being set in code.
        /// </summary>
        void queryEntitlementWorker_RunWorkerCompleted(Object sender, RunWorkerCompletedEventArgs e) {
            Tuple<string, QueryResult> result = e.Result as Tuple<string, QueryResult>;
            string eidQueried = result.Item1;
            EnableControlsAfterQuery();
            //Check whether input eid aftering query is same with eid query.
            //Special the situation that input one eid and then change it or empty it.
            if (!(eidQueried.Equals(this.eidTextBox.Text.Trim()))) {
                return;
            }
            EntitlementList entitlementList = null;
            // Check the task is cancelled by user, or able to query result.
            lock (entitlementDetailList) {
                if (entitlementDetailList.ContainsKey(eidQueried)) {
                    entitlementList = entitlementDetailList[eidQueried];
                }
            }
            // With items, the rows go into the tip window. Otherwise ERROR gives the
            // connection-failure text, and NOFOUND, or SUCCESS after a cleared cache, gives the
            // invalid-ID text.
            if (entitlementList != null && entitlementList.entitlementItems.Count > 0) {
                SetIconType(IconType.FINISHED);
                SetToolTipInfo(entitlementList);
            } else {
                SetIconType(IconType.ERROR);
                if (result.Item2 == QueryResult.ERROR) {
                    SetToolTipInfo(ResourceServiceSingleton.LanguageResource().GetString("__Functional_SellingFeature_QueryEntitlement_ConnectFailed"));
                } else {
                    SetToolTipInfo(ResourceServiceSingleton.LanguageResource().GetString("__Functional_SellingFeature_QueryEntitlement_InvalidEid"));
                }
            }
        }

        /// <summary>
        /// Once a query has ended, the icon is FINISHED or ERROR, so the user must edit the text to
        /// get back to PREVIEW before another click does anything.
        /// </summary>
        private void infoIcon_Click(object sender, EventArgs e) {
            if (currentIconType == IconType.PREVIEW) {
                string eidText = this.eidTextBox.Text.Trim();
                if (!string.IsNullOrEmpty(eidText)) {
                    SetIconType(IconType.LOADLING);
                    DisableControlsWhenQuery();
                    StartQueryTask(eidText);
                }
            }
        }
        public event EventHandler<TextChangedEventEventArgs> TextChangedEvent;
        private void DisableControlsWhenQuery() {
            this.eidTextBox.Enabled = false;
        }

        private void EnableControlsAfterQuery() {
            this.eidTextBox.Enabled = true;
        }

        /// <summary>
        /// ShowTip ignores the call while the window is already visible, so repeated hovers do not
        /// move it.
        /// </summary>
        private void infoIcon_MouseHover(object sender, EventArgs e) {

            if (currentIconType != IconType.NONE && currentIconType != IconType.PREVIEW) {
                _iconTipWindow.ShowTip(this);

            }
        }

        private void eidTextBox_MouseHover(object sender, EventArgs e) {
            ShowLoadedEntitlementListTip();

        }
        #endregion
    }
}
