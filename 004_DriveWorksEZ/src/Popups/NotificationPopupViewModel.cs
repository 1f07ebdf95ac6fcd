/*
 * Drives one reusable notification popup whose header, body, buttons and optional checkbox are all
 * bound properties. BuildNotificationPopup first drops every NotificationClosed subscriber. It
 * then maps the popup type to localized texts and hands them to one of the OneButtonPopup,
 * TwoButtonPopup, ThreeButtonPopup or FourButtonPopup helpers, which also set which of buttons 2
 * to 4 and the checkbox are visible. Each button is bound to one of the Respond* commands built
 * once in the constructor, so a click runs the inherited CloseCommand and then raises
 * NotificationClosed with a MessageBoxResult. Because a later build removes the handlers again,
 * callers build first and subscribe afterwards. The drive state engine is imported only to fill
 * drive model and platform values into two message bodies.
 */
using DmcLib.Wpf.Commands;
using DriveWorksEZ.Base;
using DriveWorksEZ.Core;
using DriveWorksEZ.Utilities;
using System;
using System.ComponentModel.Composition;
using System.Windows;
using System.Windows.Input;


namespace DriveWorksEZ.Popups
{
    /// <summary>
    /// Exported through MEF so one composed instance can be shared, and the imported
    /// DriveStateEngine is filled in by the container rather than by the constructor. The same
    /// instance is rebuilt for every notification, so any property a layout helper does not touch
    /// keeps the value from the previous popup.
    /// </summary>
    [Export]
    public class NotificationPopupViewModel : PopupViewModel
    {
        #region Fields

        /// <summary>
        /// Backing fields for the bound properties; all writes go through the property setters so
        /// SetProperty from the base class sees every change.
        /// </summary>
        private string _HeaderText;
        private string _BodyText;
        /// <summary>
        /// There is no visibility flag for button 1: every layout helper fills Button1Text and
        /// Button1Command, and only buttons 2 to 4 are switched on or off.
        /// </summary>
        private bool _Button2Visible;
        private bool _Button3Visible;
        private bool _Button4Visible;
        private bool _CheckBoxVisible;
        /// <summary>
        /// Read only at response time by RespondCheckboxYN, so the checkbox state that counts is
        /// the one at the moment the button is pressed.
        /// </summary>
        private bool _IsChecked;

        /// <summary>
        /// Texts for hidden buttons are not cleared by the smaller layouts; they simply stay behind
        /// a false visibility flag until a larger layout overwrites them.
        /// </summary>
        private string _Button1Text;
        private string _Button2Text;
        private string _Button3Text;
        private string _Button4Text;
        private string _CheckBoxText;

        /// <summary>
        /// These hold references to the shared Respond* command instances, never new commands, so
        /// several buttons across builds may point at the same RelayCommand.
        /// </summary>
        private ICommand _Button1Command;
        private ICommand _Button2Command;
        private ICommand _Button3Command;
        private ICommand _Button4Command;

        #endregion

        #region Imports

        /// <summary>
        /// Injected by MEF after construction, so it is not yet set while the constructor runs; the
        /// unsupported-drive case reads it with null-conditional access and falls back to default
        /// text.
        /// </summary>
        [Import]
        private IDriveStateEngine DriveStateEngine { get; set; }

        #endregion

        #region Properties

        /// <summary>
        /// Private setter: only the layout helpers write the header, always together with the body.
        /// </summary>
        public string HeaderText
        {
            get { return _HeaderText; }
            private set { SetProperty(ref _HeaderText, value); }
        }
        /// <summary>
        /// May be a plain localized string or a localized template already filled by string.Format
        /// in BuildNotificationPopup.
        /// </summary>
        public string BodyText
        {
            get { return _BodyText; }
            private set { SetProperty(ref _BodyText, value); }
        }

        /// <summary>
        /// True for the two-, three- and four-button layouts and false for the one-button layout;
        /// set on every build so a previous layout never leaks through.
        /// </summary>
        public bool Button2Visible
        {
            get { return _Button2Visible; }
            set { SetProperty(ref _Button2Visible, value); }
        }

        /// <summary>
        /// True only for the three- and four-button layouts.
        /// </summary>
        public bool Button3Visible
        {
            get { return _Button3Visible; }
            set { SetProperty(ref _Button3Visible, value); }
        }

        /// <summary>
        /// True only for the four-button layout, which is used solely for the different-application
        /// prompt.
        /// </summary>
        public bool Button4Visible
        {
            get { return _Button4Visible; }
            set { SetProperty(ref _Button4Visible, value); }
        }

        /// <summary>
        /// True only when the TwoButtonPopup overload that takes checkbox text is used; every other
        /// helper sets it false.
        /// </summary>
        public bool CheckBoxVisible
        {
            get { return _CheckBoxVisible; }
            set { SetProperty(ref _CheckBoxVisible, value); }
        }

        /// <summary>
        /// Public setter so the view can write the user's tick back; BuildNotificationPopup and the
        /// layout helpers never assign it.
        /// </summary>
        public bool IsChecked
        {
            get { return _IsChecked; }
            set { SetProperty(ref _IsChecked, value); }
        }

        /// <summary>
        /// Private setter; every layout writes it, which is why button 1 needs no visibility flag.
        /// </summary>
        public string Button1Text
        {
            get { return _Button1Text; }
            private set { SetProperty(ref _Button1Text, value); }
        }

        /// <summary>
        /// Written by the two-, three- and four-button layouts; left unchanged by the one-button
        /// layout.
        /// </summary>
        public string Button2Text
        {
            get { return _Button2Text; }
            private set { SetProperty(ref _Button2Text, value); }
        }

        /// <summary>
        /// Written only by the three- and four-button layouts.
        /// </summary>
        public string Button3Text
        {
            get { return _Button3Text; }
            private set { SetProperty(ref _Button3Text, value); }
        }

        /// <summary>
        /// Unlike the texts of buttons 1 to 3 this setter is public, though inside this class only
        /// FourButtonPopup assigns it.
        /// </summary>
        public string Button4Text
        {
            get { return _Button4Text; }
            set { SetProperty(ref _Button4Text, value); }
        }

        /// <summary>
        /// Assigned only by the checkbox overload of TwoButtonPopup; other layouts hide the
        /// checkbox but keep the old text.
        /// </summary>
        public string CheckBoxText
        {
            get { return _CheckBoxText; }
            set { SetProperty(ref _CheckBoxText, value); }
        }



        /// <summary>
        /// Bound to the first button; which MessageBoxResult it reports depends on the case, e.g.
        /// RespondNo for a No button or RespondYes for the close button of DownloadInProgress.
        /// </summary>
        public ICommand Button1Command
        {
            get { return _Button1Command; }
            set { SetProperty(ref _Button1Command, value); }
        }

        /// <summary>
        /// Bound to the second button; only meaningful while Button2Visible is true.
        /// </summary>
        public ICommand Button2Command
        {
            get { return _Button2Command; }
            set { SetProperty(ref _Button2Command, value); }
        }

        /// <summary>
        /// Bound to the third button; only assigned by the three- and four-button layouts.
        /// </summary>
        public ICommand Button3Command
        {
            get { return _Button3Command; }
            set { SetProperty(ref _Button3Command, value); }
        }

        /// <summary>
        /// Bound to the fourth button; only assigned by FourButtonPopup.
        /// </summary>
        public ICommand Button4Command
        {
            get { return _Button4Command; }
            set { SetProperty(ref _Button4Command, value); }
        }

        /// <summary>
        /// Created once in the constructor and reused for every build; the private setter keeps
        /// outside code from replacing them after buttons are bound to them.
        /// </summary>
        public ICommand RespondYes { get; private set; }
        public ICommand RespondNo { get; private set; }
        public ICommand RespondCancel { get; private set; }
        public ICommand RespondOK { get; private set; }
        /// <summary>
        /// Unlike the other four, this one does not report a fixed result but asks
        /// RespondCheckboxYN to choose Yes or No from the checkbox.
        /// </summary>
        public ICommand RespondYN { get; private set; }

        #endregion

        #region Methods

        /// <summary>
        /// Builds the five response commands; each lambda ignores the command parameter, so the
        /// result reported depends only on which command a button is bound to.
        /// </summary>
        public NotificationPopupViewModel()
        {
            RespondYes = new RelayCommand(_ => Respond(MessageBoxResult.Yes));
            RespondNo = new RelayCommand(_ => Respond(MessageBoxResult.No));
            RespondCancel = new RelayCommand(_ => Respond(MessageBoxResult.Cancel));
            RespondOK = new RelayCommand(_ => Respond(MessageBoxResult.OK));
            // Passes Yes as the result for a ticked checkbox and No for an unticked one.
            RespondYN = new RelayCommand(_ => RespondCheckboxYN(MessageBoxResult.Yes, MessageBoxResult.No));
        }

        /// <summary>
        /// Carries the chosen MessageBoxResult to whoever subscribed after the last
        /// BuildNotificationPopup call; handlers are not removed when they fire, only at the next
        /// build.
        /// </summary>
        public event EventHandler<MessageBoxResult> NotificationClosed;
        /// <summary>
        /// Public so code can answer the popup directly; runs the inherited close command before
        /// notifying, so subscribers see the popup already closed when they react.
        /// </summary>
        public void Respond(MessageBoxResult response)
        {
            // CloseCommand comes from PopupViewModel; its parameter is unused here and passed as
            // null.
            CloseCommand.Execute(null);
            // The null-conditional call means a response with no subscribers simply closes the
            // popup and reports nothing.
            NotificationClosed?.Invoke(this, response);
        }
        /// <summary>
        /// Reports one of two results picked from the checkbox state, e.g. with the arguments Yes
        /// and No a ticked box yields Yes and an unticked box yields No.
        /// </summary>
        public void RespondCheckboxYN(MessageBoxResult responseIfChecked, MessageBoxResult responseIfUnchecked)
        {
            // Closes before reading IsChecked, matching Respond, so subscribers always run after
            // the close command.
            CloseCommand.Execute(null);
            // IsChecked is whatever the view last wrote to it; this method does not reset it
            // afterwards.
            if (IsChecked)
            {
                NotificationClosed?.Invoke(this, responseIfChecked);
            }
            else
            {
                NotificationClosed?.Invoke(this, responseIfUnchecked);
            }
        }

        /// <summary>
        /// Sets up the popup for one notification. It must run before a caller subscribes to
        /// NotificationClosed, because its first step detaches every existing handler, and its
        /// switch then fills every property the chosen layout needs.
        /// </summary>
        public void BuildNotificationPopup(NotificationPopupEventArgs args)
        {
            // Only the popup type picks the layout; args.Data is consulted solely by the Custom
            // case.
            NotificationPopupType prompt = args.NotificationPopupType;

            #region Reset PopupHandler (just in case)

            // GetInvocationList returns a new array, so removing handlers while iterating it does
            // not disturb the loop; the null-conditional yields null when nobody is subscribed.
            var handlers = NotificationClosed?.GetInvocationList();
            if (handlers != null)
            {
                // Removing each delegate in turn leaves NotificationClosed null afterwards, so a
                // response from the previous popup cannot reach the new caller's handler and vice
                // versa.
                foreach(var handler in handlers)
                {
                    // The invocation list is typed as Delegate, so each entry is cast back to the
                    // event's handler type for the removal to match.
                    NotificationClosed -= (EventHandler<MessageBoxResult>) handler;
                }
            }

            #endregion

            #region Select preset popup based on NotificationPopup prompt type

            // Every case ends with break and the default case catches any type not listed, so each
            // call applies exactly one layout, except Custom with null data, which applies none.
            switch (prompt)
            {

                #region Custom

                // The only case whose texts come from the caller instead of the localized
                // resources.
                case NotificationPopupType.Custom:

                        // With null Data no helper runs, so header, body, buttons and visibility
                        // all keep the values of the previous popup.
                        if (args.Data != null)
                        {
                            // The header, body and single button text are taken unchanged from the
                            // custom data; no localization is applied to them.
                            CustomNotificationPopupData customData = args.Data;
                            // Reports OK when its single button is pressed.
                            OneButtonPopup(customData.HeaderText, customData.BodyText, customData.Button1Text, RespondOK);
                        }

                        break;

                #endregion

                #region CompilationFailed

                // One-button layouts like this one report OK through RespondOK; the subscriber
                // learns only that the message was dismissed.
                case NotificationPopupType.CompilationFailed:
                    OneButtonPopup(CultureManager.GetLocalizedString("Notify_Header_CompilationFailed"),
                                   CultureManager.GetLocalizedString("Notify_Body_CompilationFailed"),
                                   CultureManager.GetLocalizedString("GeneralText_Close"), RespondOK);
                    break;

                #endregion

                #region ConnectionLost

                // Button 1 is No and button 2 is Yes, so subscribers receive No or Yes
                // respectively.
                case NotificationPopupType.ConnectionLost:
                    TwoButtonPopup(CultureManager.GetLocalizedString("Notify_Header_ConnectionLost"),
                                   CultureManager.GetLocalizedString("Notify_Body_ConnectionLost"),
                                   CultureManager.GetLocalizedString("GeneralText_No"), RespondNo,
                                   CultureManager.GetLocalizedString("GeneralText_Yes"), RespondYes);
                    break;

                #endregion

                #region DriveInitializationFailed

                // Same close-only layout as the compilation failure, with its own header and body
                // resources.
                case NotificationPopupType.InitializationFailed:
                    OneButtonPopup(CultureManager.GetLocalizedString("Notify_Header_InitFailed"),
                                   CultureManager.GetLocalizedString("Notify_Body_InitFailed"),
                                   CultureManager.GetLocalizedString("GeneralText_Close"), RespondOK);
                    break;

                #endregion

                #region ConnectionOpenFailed

                // The close button reports No and the second button, whose text comes from its own
                // resource, reports Yes.
                case NotificationPopupType.ConnectionOpenFailed:
                    TwoButtonPopup(CultureManager.GetLocalizedString("Notify_Header_ConnectionOpenFailed"),
                                   CultureManager.GetLocalizedString("Notify_Body_ConnectionOpenFailed"),
                                   CultureManager.GetLocalizedString("GeneralText_Close"), RespondNo,
                                   CultureManager.GetLocalizedString("Notify_Button1_ConnectionOpenFailed"), RespondYes);
                    break;

                #endregion

                #region DifferentProgramDetected

                // The two different-program cases share a header resource and differ only in body
                // text; both map No and Yes directly.
                case NotificationPopupType.MonitorDifferentProgramDetected:
                    TwoButtonPopup(CultureManager.GetLocalizedString("Notify_Header_DifferentProgramDetected"),
                                   CultureManager.GetLocalizedString("Notify_Body_DifferentProgramDetectedForMonitoring"),
                                   CultureManager.GetLocalizedString("GeneralText_No"), RespondNo,
                                   CultureManager.GetLocalizedString("GeneralText_Yes"), RespondYes);
                    break;
                // Download variant of the case above, with the same buttons and results.
                case NotificationPopupType.DownloadDifferentProgramDetected:
                    TwoButtonPopup(CultureManager.GetLocalizedString("Notify_Header_DifferentProgramDetected"),
                                   CultureManager.GetLocalizedString("Notify_Body_DifferentProgramDetected"),
                                   CultureManager.GetLocalizedString("GeneralText_No"), RespondNo,
                                   CultureManager.GetLocalizedString("GeneralText_Yes"), RespondYes);
                    break;

                #endregion

                #region DifferentApplicationDetected

                // The only four-button layout: Cancel reports Cancel, and the three case-specific
                // buttons report Yes, No and OK in that order, so a subscriber distinguishes the
                // choices by those four results.
                case NotificationPopupType.DifferentApplicationDetected:
                    FourButtonPopup(CultureManager.GetLocalizedString("Notify_Header_DifferentRelatedParametersDetected"),
                                    CultureManager.GetLocalizedString("Notify_Body_DifferentRelatedParametersDetected"),
                                    CultureManager.GetLocalizedString("GeneralText_Cancel"), RespondCancel,
                                    CultureManager.GetLocalizedString("Notify_Button1_DifferentRelatedParametersDetected"), RespondYes,
                                    CultureManager.GetLocalizedString("Notify_Button2_DifferentRelatedParametersDetected"), RespondNo,
                                    CultureManager.GetLocalizedString("Notify_Button3_DifferentRelatedParametersDetected"), RespondOK);
                    break;

                #endregion

                #region DwezIsDisabled

                // Plain No/Yes question mapping to No and Yes.
                case NotificationPopupType.DwezIsDisabled:
                    TwoButtonPopup(CultureManager.GetLocalizedString("Notify_Header_DwezDisabled"),
                                   CultureManager.GetLocalizedString("Notify_Body_DwezDisabled"),
                                   CultureManager.GetLocalizedString("GeneralText_No"), RespondNo,
                                   CultureManager.GetLocalizedString("GeneralText_Yes"), RespondYes);
                    break;

                #endregion

                #region DwezEnableFailed

                // Single button labelled with the OK text rather than Close, still reporting OK.
                case NotificationPopupType.DwezEnableFailed:
                    OneButtonPopup(CultureManager.GetLocalizedString("Notify_Header_DwezEnableFailed"),
                                   CultureManager.GetLocalizedString("Notify_Body_DwezEnableFailed"),
                                   CultureManager.GetLocalizedString("GeneralText_OK"), RespondOK);
                    break;

                #endregion

                #region DwezEraseProgram

                // The No button reports Cancel, not No. The Yes button goes through RespondYN, so
                // it reports Yes when the checkbox is ticked and No when it is not, which lets a
                // subscriber tell three outcomes apart: Cancel, Yes with the box ticked, Yes
                // without it.
                case NotificationPopupType.DwezEraseProgram:
                    TwoButtonPopup(CultureManager.GetLocalizedString("Notify_Header_EraseProgram"),
                                   CultureManager.GetLocalizedString("Notify_Body_EraseProgram"),
                                   CultureManager.GetLocalizedString("GeneralText_No"), RespondCancel,
                                   CultureManager.GetLocalizedString("GeneralText_Yes"), RespondYN,
                                   CultureManager.GetLocalizedString("Notify_CheckBox_EraseParmaters"));
                    break;

                #endregion

                #region UnsavedChanges

                // Cancel, No and Yes map to Cancel, No and Yes in button order 1, 2, 3.
                case NotificationPopupType.ConnectionUnsavedChanges:
                    ThreeButtonPopup(CultureManager.GetLocalizedString("Notify_Header_UnsavedChanges"),
                                     CultureManager.GetLocalizedString("Notify_Body_UnsavedChanges"),
                                     CultureManager.GetLocalizedString("GeneralText_Cancel"), RespondCancel,
                                     CultureManager.GetLocalizedString("GeneralText_No"), RespondNo,
                                     CultureManager.GetLocalizedString("GeneralText_Yes"), RespondYes);
                    break;

                // Reuses the unsaved-changes header and three-button mapping with a body specific
                // to conversion.
                case NotificationPopupType.ConvertProject:
                    ThreeButtonPopup(CultureManager.GetLocalizedString("Notify_Header_UnsavedChanges"),
                                     CultureManager.GetLocalizedString("Notify_Body_UnsavedChangesOnProductConversion"),
                                     CultureManager.GetLocalizedString("GeneralText_Cancel"), RespondCancel,
                                     CultureManager.GetLocalizedString("GeneralText_No"), RespondNo,
                                     CultureManager.GetLocalizedString("GeneralText_Yes"), RespondYes);
                    break;

                #endregion

                #region ExternalFileUnsavedChanges

                // Same Cancel/No/Yes mapping as the unsaved-changes prompts, with header and body
                // from the external-file resources.
                case NotificationPopupType.ExternalFileUnsavedChanges:
                    ThreeButtonPopup(CultureManager.GetLocalizedString("ExternalFile_SaveBeforeClose_Header"),
                                     CultureManager.GetLocalizedString("ExternalFile_SaveBeforeClose_Body"),
                                     CultureManager.GetLocalizedString("GeneralText_Cancel"), RespondCancel,
                                     CultureManager.GetLocalizedString("GeneralText_No"), RespondNo,
                                     CultureManager.GetLocalizedString("GeneralText_Yes"), RespondYes);
                    break;

                #endregion

                #region DeviceListUnavailable (CmServer)

                // Close reports Cancel and Retry reports Yes, so a subscriber treats Yes as the
                // request to try again.
                case NotificationPopupType.DeviceListUnavailable:
                    TwoButtonPopup(CultureManager.GetLocalizedString("Notify_Header_CmServerDeviceListNoUnavailable"),
                                   CultureManager.GetLocalizedString("Notify_Body_CmServerDeviceListNoUnavailable"),
                                   CultureManager.GetLocalizedString("GeneralText_Close"), RespondCancel,
                                   CultureManager.GetLocalizedString("GeneralText_Retry"), RespondYes);
                    break;

                #endregion
                #region DeletingLastProUser (DWEZServer)

                // Both button texts are case-specific; the resource named with Button2 is placed
                // as button 1 and reports No, and the one named with Button1 is placed as button 2
                // and reports Yes.
                case NotificationPopupType.DeletingLastProUser:
                    TwoButtonPopup(CultureManager.GetLocalizedString("Notify_Header_DeletingLastProUser"),
                                   CultureManager.GetLocalizedString("Notify_Body_DeletingLastProUser"),
                                   CultureManager.GetLocalizedString("Notify_Button2_DeletingLastProUser"), RespondNo,
                                   CultureManager.GetLocalizedString("Notify_Button1_DeletingLastProUser"), RespondYes);
                    break;

                #endregion

                #region UnsupportedDrive

                // The body is a localized template filled by string.Format with the drive model's
                // DatabaseName as argument 0 and the drive platform as argument 1.
                case NotificationPopupType.DriveCommunicationNotSupported:
                    OneButtonPopup(CultureManager.GetLocalizedString("Notify_Header_UnsupportedDrive"),
                                   string.Format(CultureManager.GetLocalizedString("Notify_Body_UnsupportedDrive"),
                                                 DriveStateEngine?.GetDriveModel()?.DatabaseName ?? "Unknown",
                                                 DriveStateEngine?.GetDrivePlatform() ?? DrivePlatform.None),
                                   CultureManager.GetLocalizedString("GeneralText_Close"), RespondOK);
                    break;

                #endregion

                #region DriveSessionErrors

                // Close-only message reporting OK.
                case NotificationPopupType.ConnectionDriveModelMismatch:
                    OneButtonPopup(CultureManager.GetLocalizedString("Notify_Header_ConnectionDriveModelMismatch"),
                                   CultureManager.GetLocalizedString("Notify_Body_ConnectionDriveModelMismatch"),
                                   CultureManager.GetLocalizedString("GeneralText_Close"), RespondOK);
                    break;

                // Fills the body template with the engine's platform as argument 0 and the
                // project's selected platform as argument 1.
                case NotificationPopupType.ConnectionPlatformMismatch:
                    OneButtonPopup(CultureManager.GetLocalizedString("Notify_Header_ConnectionPlatformMismatch"),
                                   string.Format(CultureManager.GetLocalizedString("Notify_Body_ConnectionPlatformMismatch"),
                                                 DriveStateEngine.GetDrivePlatform(), Session.ProjectInfo.SelectedPlatform),
                                   CultureManager.GetLocalizedString("GeneralText_Close"), RespondOK);
                    break;

                #endregion

                #region CorruptFile

                // Close-only message reporting OK.
                case NotificationPopupType.CorruptFile:
                    OneButtonPopup(CultureManager.GetLocalizedString("Notify_Header_CorruptFile"),
                                   CultureManager.GetLocalizedString("Notify_Body_CorruptFile"),
                                   CultureManager.GetLocalizedString("GeneralText_Close"), RespondOK);
                    break;

                #endregion

                #region DwezDisableFailed

                // This and the following write failures share the Download_Failed header and
                // differ only in their body resource.
                case NotificationPopupType.DwezDisableFailed:
                    OneButtonPopup(CultureManager.GetLocalizedString("Download_Failed"),
                                   CultureManager.GetLocalizedString("Notify_Body_DwezDisableFailed"),
                                   CultureManager.GetLocalizedString("GeneralText_Close"), RespondOK);
                    break;

                #endregion

                #region ConnectionParametersWriteFailed

                // Same Download_Failed header and close-only layout, with its own body.
                case NotificationPopupType.ConnectionParametersWriteFailed:
                    OneButtonPopup(CultureManager.GetLocalizedString("Download_Failed"),
                                   CultureManager.GetLocalizedString("Notify_Body_ConnectionParametersWriteFailed"),
                                   CultureManager.GetLocalizedString("GeneralText_Close"), RespondOK);
                    break;

                #endregion

                #region ProgramIdWriteFailed

                // Same Download_Failed header and close-only layout, with its own body.
                case NotificationPopupType.ProgramIdWriteFailed:
                    OneButtonPopup(CultureManager.GetLocalizedString("Download_Failed"),
                                   CultureManager.GetLocalizedString("Notify_Body_ProgramIdWriteFailed"),
                                   CultureManager.GetLocalizedString("GeneralText_Close"), RespondOK);
                    break;

                #endregion

                #region Md5WriteFailed

                // Same Download_Failed header and close-only layout, with its own body.
                case NotificationPopupType.MD5WriteFailed:
                    OneButtonPopup(CultureManager.GetLocalizedString("Download_Failed"),
                                   CultureManager.GetLocalizedString("Notify_Body_Md5WriteFailed"),
                                   CultureManager.GetLocalizedString("GeneralText_Close"), RespondOK);
                    break;

                #endregion

                #region EnterCommandWriteFailed

                // Uses the Download_Alert header instead of Download_Failed, shared with the
                // re-enable failure below.
                case NotificationPopupType.EnterCommandWriteFailed:
                    OneButtonPopup(CultureManager.GetLocalizedString("Download_Alert"),
                                   CultureManager.GetLocalizedString("Notify_Body_EnterCommandWriteFailed"),
                                   CultureManager.GetLocalizedString("GeneralText_Close"), RespondOK);
                    break;

                #endregion

                #region DwezReenableFailed

                // Same Download_Alert header as the case above, with its own body.
                case NotificationPopupType.DwezReenableFailed:
                    OneButtonPopup(CultureManager.GetLocalizedString("Download_Alert"),
                                   CultureManager.GetLocalizedString("Notify_Body_DwezReenableFailed"),
                                   CultureManager.GetLocalizedString("GeneralText_Close"), RespondOK);
                    break;

                #endregion

                #region DownloadAborted

                // Close-only message reporting OK.
                case NotificationPopupType.DownloadAborted:
                    OneButtonPopup(CultureManager.GetLocalizedString("Notify_Header_DownloadAborted"),
                                   CultureManager.GetLocalizedString("Notify_Body_DownloadAborted"),
                                   CultureManager.GetLocalizedString("GeneralText_Close"), RespondOK);
                    break;

                #endregion

                #region DownloadSuccessful

                // Uses the same one-button layout and OK result as the failure messages.
                case NotificationPopupType.DownloadSuccessful:
                    OneButtonPopup(CultureManager.GetLocalizedString("Notify_Header_DownloadSuccessful"),
                                   CultureManager.GetLocalizedString("Notify_Body_DownloadSuccessful"),
                                   CultureManager.GetLocalizedString("GeneralText_Close"), RespondOK);
                    break;

                #endregion

                #region DownloadNoConnect

                // Shares the Download_Failed header with the write failures.
                case NotificationPopupType.DownloadNoConnect:
                    OneButtonPopup(CultureManager.GetLocalizedString("Download_Failed"),
                                   CultureManager.GetLocalizedString("Notify_Body_DownloadWithoutConnect"),
                                   CultureManager.GetLocalizedString("GeneralText_Close"), RespondOK);
                    break;

                #endregion

                #region NotificationPopup_RelatedParametersReadFailed

                // Also uses the Download_Failed header.
                case NotificationPopupType.RelatedParametersFailed:
                    OneButtonPopup(CultureManager.GetLocalizedString("Download_Failed"),
                                   CultureManager.GetLocalizedString("Notify_Body_RelatedParametersReadFailed"),
                                   CultureManager.GetLocalizedString("GeneralText_Close"), RespondOK);
                    break;

                #endregion

                #region UserIdWriteFailed

                // Also uses the Download_Failed header.
                case NotificationPopupType.UserIdWriteFailed:
                    OneButtonPopup(CultureManager.GetLocalizedString("Download_Failed"),
                                   CultureManager.GetLocalizedString("Notify_Body_UserIdWriteFailed"),
                                   CultureManager.GetLocalizedString("GeneralText_Close"), RespondOK);
                    break;

                #endregion

                #region ScanTimeWriteFailed

                // Also uses the Download_Failed header.
                case NotificationPopupType.ScanTimeWriteFailed:
                    OneButtonPopup(CultureManager.GetLocalizedString("Download_Failed"),
                                   CultureManager.GetLocalizedString("Notify_Body_ScanTimeWriteFailed"),
                                   CultureManager.GetLocalizedString("GeneralText_Close"), RespondOK);
                    break;

                #endregion

                #region MissingInternalFiles

                // From here on most cases are close-only messages with their own header and body
                // resources, all reporting OK.
                case NotificationPopupType.MissingInternalFiles:
                    OneButtonPopup(CultureManager.GetLocalizedString("Notify_Header_MissingFiles"),
                                   CultureManager.GetLocalizedString("Notify_Body_MissingFiles"),
                                   CultureManager.GetLocalizedString("GeneralText_Close"), RespondOK);
                    break;

                #endregion

                #region InvalidCredentials

                // Close-only message reporting OK.
                case NotificationPopupType.InvalidPassword:
                    OneButtonPopup(CultureManager.GetLocalizedString("Notify_Header_InvalidPassword"),
                                   CultureManager.GetLocalizedString("Notify_Body_InvalidPassword"),
                                   CultureManager.GetLocalizedString("GeneralText_Close"), RespondOK);
                    break;

                #endregion

                #region NotAuthorized

                // Close-only message reporting OK.
                case NotificationPopupType.ProFileAuthorizationFailed:
                    OneButtonPopup(CultureManager.GetLocalizedString("Notify_Header_NotAuthorizedToOpenProFile"),
                                   CultureManager.GetLocalizedString("Notify_Body_NotAuthorizedToOpenProFile"),
                                   CultureManager.GetLocalizedString("GeneralText_Close"), RespondOK);
                    break;

                #endregion

                #region DecompileAuthorizationFailed

                // Close-only message reporting OK.
                case NotificationPopupType.DecompileAuthorizationFailed:
                    OneButtonPopup(CultureManager.GetLocalizedString("Notify_Header_NotAuthorizedToDecompile"),
                                   CultureManager.GetLocalizedString("Notify_Body_NotAuthorizedToDecompile"),
                                   CultureManager.GetLocalizedString("GeneralText_Close"), RespondOK);
                    break;

                #endregion

                #region CompileCheckFailed

                // Close-only message reporting OK.
                case NotificationPopupType.CompileCheckFailed:
                    OneButtonPopup(CultureManager.GetLocalizedString("Notify_Header_CompileCheckFailed"),
                                   CultureManager.GetLocalizedString("Notify_Body_CompileCheckFailed"),
                                   CultureManager.GetLocalizedString("GeneralText_Close"), RespondOK);
                    break;

                #endregion

                #region SubroutinePortsMaxed

                // Close-only message reporting OK.
                case NotificationPopupType.SubroutinePortsMaxed:
                    OneButtonPopup(CultureManager.GetLocalizedString("Notify_Header_NoAvailableSubroutinePorts"),
                                   CultureManager.GetLocalizedString("Notify_Body_NoAvailableSubroutinePorts"),
                                   CultureManager.GetLocalizedString("GeneralText_Close"), RespondOK);
                    break;

                #endregion

                #region MonitorError

                // Close-only message reporting OK.
                case NotificationPopupType.MonitorError:
                    OneButtonPopup(CultureManager.GetLocalizedString("Notify_Header_MonitorError"),
                                   CultureManager.GetLocalizedString("Notify_Body_MonitorError"),
                                   CultureManager.GetLocalizedString("GeneralText_Close"), RespondOK);
                    break;

                #endregion

                #region DriveWriteFailed

                // Close-only message reporting OK.
                case NotificationPopupType.DriveWriteFailed:
                    OneButtonPopup(CultureManager.GetLocalizedString("Notify_Header_DriveWriteFailed"),
                                   CultureManager.GetLocalizedString("Notify_Body_DriveWriteFailed"),
                                   CultureManager.GetLocalizedString("GeneralText_Close"), RespondOK);
                    break;

                #endregion

                #region SetParameterFailed

                // Close-only message reporting OK.
                case NotificationPopupType.SetParameterFailed:
                    OneButtonPopup(CultureManager.GetLocalizedString("Notify_Header_SetParameterFailed"),
                                   CultureManager.GetLocalizedString("Notify_Body_SetParameterFailed"),
                                   CultureManager.GetLocalizedString("GeneralText_Close"), RespondOK);
                    break;

                #endregion

                #region SetSimulatedValueFailed

                // Close-only message reporting OK.
                case NotificationPopupType.SetSimulatedValueFailed:
                    OneButtonPopup(CultureManager.GetLocalizedString("Notify_Header_SetSimulatedValueFailed"),
                                   CultureManager.GetLocalizedString("Notify_Body_SetSimulatedValueFailed"),
                                   CultureManager.GetLocalizedString("GeneralText_Close"), RespondOK);
                    break;

                #endregion

                #region ParameterTranslationUnavailable

                // The enum name and the resource keys differ here; the texts come from the
                // selected-language resources.
                case NotificationPopupType.ParameterTranslationUnavailable:
                    OneButtonPopup(CultureManager.GetLocalizedString("Notify_Header_SelectedLanguageAlert"),
                                   CultureManager.GetLocalizedString("Notify_Body_SelectedLanguageAlert"),
                                   CultureManager.GetLocalizedString("GeneralText_Close"), RespondOK);
                    break;

                #endregion

                #region InvalidRegister

                // Close-only message reporting OK.
                case NotificationPopupType.InvalidRegister:
                    OneButtonPopup(CultureManager.GetLocalizedString("Notify_Header_InvalidRegister"),
                                   CultureManager.GetLocalizedString("Notify_Body_InvalidRegister"),
                                   CultureManager.GetLocalizedString("GeneralText_Close"), RespondOK);
                    break;

                #endregion

                #region RegisterOutOfRange

                // Close-only message reporting OK.
                case NotificationPopupType.RegisterOutOfRange:
                    OneButtonPopup(CultureManager.GetLocalizedString("Notify_Header_RegisterValueOutOfRange"),
                                   CultureManager.GetLocalizedString("Notify_Body_RegisterValueOutOfRange"),
                                   CultureManager.GetLocalizedString("GeneralText_Close"), RespondOK);
                    break;

                #endregion

                #region DriveRunningWriteNotAllowed

                // Close-only message reporting OK.
                case NotificationPopupType.DriveRunningWhileWriteAction:
                    OneButtonPopup(CultureManager.GetLocalizedString("Notify_Header_DriveRunningWhileWrite"),
                                   CultureManager.GetLocalizedString("Notify_Body_DriveRunningWhileWrite"),
                                   CultureManager.GetLocalizedString("GeneralText_Close"), RespondOK);
                    break;

                #endregion

                #region UnderVoltage

                // Close-only message reporting OK.
                case NotificationPopupType.UnderVoltage:
                    OneButtonPopup(CultureManager.GetLocalizedString("Notify_Header_UnderVoltage"),
                                   CultureManager.GetLocalizedString("Notify_Body_UnderVoltage"),
                                   CultureManager.GetLocalizedString("GeneralText_Close"), RespondOK);
                    break;

                #endregion

                #region WriteInProgress

                // Close-only message reporting OK.
                case NotificationPopupType.WriteInProgress:
                    OneButtonPopup(CultureManager.GetLocalizedString("Notify_Header_AnotherWriteInProgress"),
                                   CultureManager.GetLocalizedString("Notify_Body_AnotherWriteInProgress"),
                                   CultureManager.GetLocalizedString("GeneralText_Close"), RespondOK);
                    break;

                #endregion

                #region PasswordUnauthorized

                // The texts come from the project-user resources, not from resources named after
                // the enum value.
                case NotificationPopupType.PasswordUnauthorized:
                    OneButtonPopup(CultureManager.GetLocalizedString("Notify_Header_ProjectUserNotRegistered"),
                                   CultureManager.GetLocalizedString("Notify_Body_ProjectUserNotRegistered"),
                                   CultureManager.GetLocalizedString("GeneralText_Close"), RespondOK);
                    break;

                #endregion

                #region SubroutinesWithinSubroutines

                // Close-only message reporting OK.
                case NotificationPopupType.SubroutinesWithinSubroutines:
                    OneButtonPopup(CultureManager.GetLocalizedString("Notify_Header_SubroutinesWithinSubroutines"),
                                   CultureManager.GetLocalizedString("Notify_Body_SubroutinesWithinSubroutines"),
                                   CultureManager.GetLocalizedString("GeneralText_Close"), RespondOK);
                    break;

                #endregion

                #region MaxConnectionsReached

                // Close-only message reporting OK.
                case NotificationPopupType.MaxConnectionsReached:
                    OneButtonPopup(CultureManager.GetLocalizedString("Notify_Header_MaxConnectionsReached"),
                                   CultureManager.GetLocalizedString("Notify_Body_MaxConnectionsReached"),
                                   CultureManager.GetLocalizedString("GeneralText_Close"), RespondOK);
                    break;

                #endregion

                #region EraseDriveProgramSuccessful

                // A success message, still shown with the one-button layout and the OK result.
                case NotificationPopupType.EraseDriveProgramSuccessful:
                    OneButtonPopup(CultureManager.GetLocalizedString("Notify_Header_EraseDriveProgramSuccessful"),
                                   CultureManager.GetLocalizedString("Notify_Body_EraseDriveProgramSuccessful"),
                                   CultureManager.GetLocalizedString("GeneralText_Close"), RespondOK);
                    break;

                #endregion

                #region EraseDriveProgramFailed

                // Close-only message reporting OK.
                case NotificationPopupType.EraseDriveProgramFailed:
                    OneButtonPopup(CultureManager.GetLocalizedString("Notify_Header_EraseDriveProgramFailed"),
                                   CultureManager.GetLocalizedString("Notify_Body_EraseDriveProgramFailed"),
                                   CultureManager.GetLocalizedString("GeneralText_Close"), RespondOK);
                    break;

                #endregion

                #region SecondaryUserMustBePro

                // Close-only message reporting OK.
                case NotificationPopupType.SecondaryUserMustBePro:
                    OneButtonPopup(CultureManager.GetLocalizedString("Notify_Header_SecondaryUserMustBePro"),
                                   CultureManager.GetLocalizedString("Notify_Body_SecondaryUserMustBePro"),
                                   CultureManager.GetLocalizedString("GeneralText_Close"), RespondOK);
                    break;

                #endregion

                #region PdfExportFailed

                // Close-only message reporting OK.
                case NotificationPopupType.PdfExportFailed:
                    OneButtonPopup(CultureManager.GetLocalizedString("Notify_Header_PdfExportFailed"),
                                   CultureManager.GetLocalizedString("Notify_Body_PdfExportFailed"),
                                   CultureManager.GetLocalizedString("GeneralText_Close"), RespondOK);
                    break;

                #endregion

                #region ExcelExportFailed

                // Close-only message reporting OK.
                case NotificationPopupType.ExcelExportFailed:
                    OneButtonPopup(CultureManager.GetLocalizedString("Notify_Header_ExcelExportFailed"),
                                   CultureManager.GetLocalizedString("Notify_Body_ExcelExportFailed"),
                                   CultureManager.GetLocalizedString("GeneralText_Close"), RespondOK);
                    break;

                #endregion

                #region CreateDirectoryFailed

                // Close-only message reporting OK.
                case NotificationPopupType.CreateDirectoryFailed:
                    OneButtonPopup(CultureManager.GetLocalizedString("Notify_Header_CreateDirectoryFailed"),
                                   CultureManager.GetLocalizedString("Notify_Body_CreateDirectoryFailed"),
                                   CultureManager.GetLocalizedString("GeneralText_Close"), RespondOK);
                    break;

                #endregion

                #region InvalidPathDetected

                // The project and subroutine path cases share one header resource and differ only
                // in body.
                case NotificationPopupType.InvalidProjectPathDetected:
                    OneButtonPopup(CultureManager.GetLocalizedString("Notify_Header_InvalidPathDetected"),
                                   CultureManager.GetLocalizedString("Notify_Body_InvalidPathDetected"),
                                   CultureManager.GetLocalizedString("GeneralText_Close"), RespondOK);
                    break;

                // Subroutine variant of the invalid path message, with the same header.
                case NotificationPopupType.InvalidSubroutinePathDetected:
                    OneButtonPopup(CultureManager.GetLocalizedString("Notify_Header_InvalidPathDetected"),
                                   CultureManager.GetLocalizedString("Notify_Body_InvalidSubroutinePathDetected"),
                                   CultureManager.GetLocalizedString("GeneralText_Close"), RespondOK);
                    break;

                #endregion

                #region HelpFileNotFound

                // Close-only message reporting OK.
                case NotificationPopupType.HelpFileNotFound:
                    OneButtonPopup(CultureManager.GetLocalizedString("Notify_Header_HelpFileNotFound"),
                                   CultureManager.GetLocalizedString("Notify_Body_HelpFileNotFound"),
                                   CultureManager.GetLocalizedString("GeneralText_Close"), RespondOK);
                    break;

                #endregion

                #region OverwriteSubroutine

                // No/Yes question mapping to No and Yes.
                case NotificationPopupType.OverwriteSubroutine:
                    TwoButtonPopup(CultureManager.GetLocalizedString("Notify_Header_OverwriteSubroutine"),
                                   CultureManager.GetLocalizedString("Notify_Body_OverwriteSubroutine"),
                                   CultureManager.GetLocalizedString("GeneralText_No"), RespondNo,
                                   CultureManager.GetLocalizedString("GeneralText_Yes"), RespondYes);
                    break;

                #endregion

                #region SubroutineTypeChange

                // No/Yes question mapping to No and Yes.
                case NotificationPopupType.SubroutineSyncTypeChange:
                    TwoButtonPopup(CultureManager.GetLocalizedString("Notify_Header_SubroutineTypeChange"),
                                   CultureManager.GetLocalizedString("Notify_Body_SubroutineTypeChange"),
                                   CultureManager.GetLocalizedString("GeneralText_No"), RespondNo,
                                   CultureManager.GetLocalizedString("GeneralText_Yes"), RespondYes);
                    break;

                #endregion

                #region DecompileFailed

                case NotificationPopupType.DecompileFailed:
                    OneButtonPopup(CultureManager.GetLocalizedString("Notify_Header_DecompileFailed"),
                                   CultureManager.GetLocalizedString("Notify_Body_DecompileFailed"),
                                   CultureManager.GetLocalizedString("GeneralText_Close"), RespondOK);
                    break;

                // Variant of the case above with its own body.
                case NotificationPopupType.DecompileFailedNoConnectors:
                    OneButtonPopup(CultureManager.GetLocalizedString("Notify_Header_DecompileFailed"),
                                   CultureManager.GetLocalizedString("Notify_Body_DecompileFailedNoConnectors"),
                                   CultureManager.GetLocalizedString("GeneralText_Close"), RespondOK);
                    break;

                #endregion

                #region ConversionErrorsDetected

                // Close-only message reporting OK.
                case NotificationPopupType.ConversionErrorsDetected:
                    OneButtonPopup(CultureManager.GetLocalizedString("Notify_Header_ConversionErrorsDetected"),
                                   CultureManager.GetLocalizedString("Notify_Body_ConversionErrorsDetected"),
                                   CultureManager.GetLocalizedString("GeneralText_Close"), RespondOK);
                    break;

                #endregion

                #region DownloadInProgress

                // Button order is reversed compared with the other two-button prompts: button 1,
                // the confirm-close button, reports Yes and button 2 reports Cancel.
                case NotificationPopupType.DownloadInProgress:
                    TwoButtonPopup(CultureManager.GetLocalizedString("Update_DownloadInProgress"),
                                   CultureManager.GetLocalizedString("Update_ConfirmClose"),
                                   CultureManager.GetLocalizedString("Update_ConfirmButtonClose"), RespondYes,
                                   CultureManager.GetLocalizedString("Update_ConfirmButtonCancel"), RespondCancel);
                    break;

                #endregion

                #region AutoUpdateFailed

                // Close-only message reporting OK.
                case NotificationPopupType.AutoUpdateFailed:
                    OneButtonPopup(CultureManager.GetLocalizedString("Notify_Header_AutoUpdateFailed"),
                                   CultureManager.GetLocalizedString("Notify_Body_AutoUpdateFailed"),
                                   CultureManager.GetLocalizedString("GeneralText_Close"), RespondOK);
                    break;

                #endregion

                #region ModelFileMissing

                // The layout is always one button; only the texts depend on whether the open
                // project is flagged as legacy.
                case NotificationPopupType.ModelFileMissing:
                    // Needs Session.ProjectInfo to be set, since it is read without
                    // null-conditional access.
                    if (Session.ProjectInfo.LegacyProject)
                    {
                        OneButtonPopup(CultureManager.GetLocalizedString("Notify_Header_InvalidLegacyFile"),
                                       string.Format(CultureManager.GetLocalizedString("Notify_Body_InvalidLegacyFile"), Session.ProjectInfo.DriveModel),
                                       CultureManager.GetLocalizedString("GeneralText_Close"), RespondOK);
                    }
                    else
                    {
                        OneButtonPopup(CultureManager.GetLocalizedString("Notify_Header_MissingDriveModelFiles"),
                                       string.Format(CultureManager.GetLocalizedString("Notify_Body_MissingDriveModelFiles"), Session.ProjectInfo.DriveModel, Session.ProjectInfo.SelectedPlatform ?? CultureManager.GetLocalizedString("GeneralText_None")),
                                       CultureManager.GetLocalizedString("GeneralText_Close"), RespondOK);
                    }

                    break;

                #endregion

                #region ProjectNotLoadedForSimulation

                // Close-only message reporting OK.
                case NotificationPopupType.ProjectNotLoadedForSimulation:
                    OneButtonPopup(CultureManager.GetLocalizedString("Notify_Header_SimulationModeNoProject"),
                                   CultureManager.GetLocalizedString("Notify_Body_SimulationModeNoProject"),
                                   CultureManager.GetLocalizedString("GeneralText_Close"), RespondOK);
                    break;

                #endregion

                #region RenameFile

                // Close-only message reporting OK.
                case NotificationPopupType.RenameFile:
                    OneButtonPopup(CultureManager.GetLocalizedString("Notify_Header_RenameFile"),
                                   CultureManager.GetLocalizedString("Notify_Body_RenameFile"),
                                   CultureManager.GetLocalizedString("GeneralText_Close"), RespondOK);
                    break;

                #endregion

                #region RenameDirectory

                // Close-only message reporting OK.
                case NotificationPopupType.RenameDirectory:
                    OneButtonPopup(CultureManager.GetLocalizedString("Notify_Header_RenameDirectory"),
                                   CultureManager.GetLocalizedString("Notify_Body_RenameDirectory"),
                                   CultureManager.GetLocalizedString("GeneralText_Close"), RespondOK);
                    break;

                #endregion

                #region UpdateFileDeletedOnServer

                // Close-only message reporting OK.
                case NotificationPopupType.UpdateFileDeletedOnServer:
                    OneButtonPopup(CultureManager.GetLocalizedString("Notify_Header_UpdateFileDeleted"),
                                   CultureManager.GetLocalizedString("Notify_Body_UpdateFileDeleted"),
                                   CultureManager.GetLocalizedString("GeneralText_Close"), RespondOK);
                    break;

                #endregion
                #region UnauthorizedFileAccess
                // Close-only message reporting OK.
                case NotificationPopupType.UnauthorizedFileAccess:
                    OneButtonPopup(CultureManager.GetLocalizedString("Notify_Header_UnauthorizedFileAccess"),
                        CultureManager.GetLocalizedString("Notify_Body_UnauthorizedFileAccess"),
                        CultureManager.GetLocalizedString("GeneralText_Close"), RespondOK);
                    break;
                    #endregion
                #endregion

                #region Default

                // Any popup type without its own case lands here and shows the generic default
                // texts with a single Close button reporting OK.
                default:
                    OneButtonPopup(CultureManager.GetLocalizedString("Notify_Header_default"),
                                   CultureManager.GetLocalizedString("Notify_Body_default"),
                                   CultureManager.GetLocalizedString("GeneralText_Close"), RespondOK);
                    break;

                #endregion

            }
        }


        /// <summary>
        /// Shows only button 1. It turns every other visibility flag and the checkbox off, so a
        /// previous multi-button popup does not leak through; the old texts and commands of buttons
        /// 2 to 4 stay in place but hidden.
        /// </summary>
        private void OneButtonPopup(string header, string body,
                                    string button1Text, ICommand button1Command)
        {
            // Header and body are written before the buttons and flags, so bindings see the new
            // texts even though all properties change within the same call.
            HeaderText = header;
            BodyText = body;
            Button1Text = button1Text;
            Button1Command = button1Command;

            // Each flag is assigned even when already false; SetProperty receives the same value
            // in that case.
            Button2Visible = false;
            Button3Visible = false;
            Button4Visible = false;
            CheckBoxVisible = false;
        }

        /// <summary>
        /// Shows buttons 1 and 2 with the checkbox hidden. Button 1 is the first text and command
        /// pair, which most callers use for the negative answer.
        /// </summary>
        private void TwoButtonPopup(string header, string body,
                                    string button1Text, ICommand button1Command,
                                    string button2Text, ICommand button2Command)
        {
            HeaderText = header;
            BodyText = body;
            Button1Text = button1Text;
            Button1Command = button1Command;
            Button2Text = button2Text;
            Button2Command = button2Command;

            // Buttons 3 and 4 and the checkbox are switched off explicitly so a previous three- or
            // four-button popup or a checkbox prompt does not stay visible.
            Button2Visible = true;
            Button3Visible = false;
            Button4Visible = false;
            CheckBoxVisible = false;
        }

        /// <summary>
        /// Same as the two-button layout but also shows the checkbox; only the erase-program case
        /// calls it, pairing it with RespondYN so the checkbox decides the reported result.
        /// </summary>
        private void TwoButtonPopup(string header, string body,
                                    string button1Text, ICommand button1Command,
                                    string button2Text, ICommand button2Command, 
                                    string CheckBoxText)
        {
            HeaderText = header;
            BodyText = body;
            Button1Text = button1Text;
            Button1Command = button1Command;
            Button2Text = button2Text;
            Button2Command = button2Command;

            Button2Visible = true;
            Button3Visible = false;
            Button4Visible = false;
            // The checkbox is shown, but IsChecked keeps whatever value it already had.
            CheckBoxVisible = true;

            // The parameter has the same name as the property, so this. is needed to reach the
            // property; without it the parameter would only be assigned to itself.
            this.CheckBoxText = CheckBoxText;
        }

        /// <summary>
        /// Shows buttons 1 to 3 with the checkbox hidden; the unsaved-changes prompts call it with
        /// Cancel, No and Yes in that order.
        /// </summary>
        private void ThreeButtonPopup(string header, string body,
                                      string button1Text, ICommand button1Command,
                                      string button2Text, ICommand button2Command,
                                      string button3Text, ICommand button3Command)
        {
            HeaderText = header;
            BodyText = body;
            Button1Text = button1Text;
            Button1Command = button1Command;
            Button2Text = button2Text;
            Button2Command = button2Command;
            Button3Text = button3Text;
            Button3Command = button3Command;

            // Buttons 2 and 3 are shown, while button 4 and the checkbox are turned off in case a
            // previous popup used them.
            Button2Visible = true;
            Button3Visible = true;
            Button4Visible = false;
            CheckBoxVisible = false;
        }

        /// <summary>
        /// Shows all four buttons with the checkbox hidden; the only caller is the
        /// different-application case.
        /// </summary>
        private void FourButtonPopup(string header, string body,
                                     string button1Text, ICommand button1Command,
                                     string button2Text, ICommand button2Command,
                                     string button3Text, ICommand button3Command, 
                                     string button4Text, ICommand button4Command)
        {
            HeaderText = header;
            BodyText = body;
            Button1Text = button1Text;
            Button1Command = button1Command;
            Button2Text = button2Text;
            Button2Command = button2Command;
            Button3Text = button3Text;
            Button3Command = button3Command;
            Button4Text = button4Text;
            Button4Command = button4Command;


            // Every button flag is set true and only the checkbox is hidden, so all four text and
            // command pairs set above are visible at once.
            Button2Visible = true;
            Button3Visible = true;
            Button4Visible = true;
            CheckBoxVisible = false;
        }
        #endregion

    }
}
