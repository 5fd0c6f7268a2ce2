/*
 * Builds the form for a new support ticket or a reply: subject, message, an include-logs switch,
 * photo attachments and a send button. Input flows into the presenter as it happens: text on every
 * change, the switch and buttons on click. The presenter drives the screen back through the
 * ICreateTicketView callbacks, such as OnInitNewRequest, OnInitReply, OnRefreshAttachedFiles and
 * SetIsSending. Photos come from the camera or the library through MediaPicker, are re-encoded as
 * JPEG with their EXIF orientation kept, and are handed to the presenter by path and content type.
 * Fields are bound in OnCreateView, and InitView runs only afterwards in OnViewCreated.
 */
using Android.Graphics;
using Android.OS;
using Android.Text;
using Android.Views;
using Android.Widget;
using Foundation;
using Microsoft.Maui.Media;
using Microsoft.Maui.Storage;
using BrilaNor.Core.Presenters.More;
using BrilaNor.Core.TinyIoC;
using BrilaNor.Core.Utils;
using BrilaNor.XNative.Droid.Extensions;
using BrilaNor.XNative.Droid.Fragments;
using BrilaNor.XNative.Droid.Utils;
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using Path = System.IO.Path;

namespace BrilaNor.Droid.Fragments.More.Zendesk
{
    public class CreateTicketFragment : BaseFragment, ICreateTicketView, IPermissionView, ICameraAvailabilityCheck
    {
        private readonly CreateTicketPresenter presenter;

        private readonly ILogger logger;

        private TextView subjectTextField;
        private TextView messageTextField;
        private Button attachFilesButton;
        private LinearLayout attachmentsLayout;
        private Button sendButton;
        private Switch includeLogsSwitch;
        private ProgressBar progressBar;

        /// <summary>
        /// The logger is resolved from the shared IoC container once and kept for the fragment's
        /// lifetime.
        /// </summary>
        public CreateTicketFragment() : base()
        {
            this.presenter = new CreateTicketPresenter(this);
            this.logger = CoreIocContainer.Resolve<ILogger>();
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            View view = inflater.Inflate(Resource.Layout.fragment_support_create_ticket, container, false);

            this.Title = TK.Support.CreateTicketTitle.Translate();

            this.includeLogsSwitch = view.FindViewById<Switch>(Resource.Id.support_create_ticket_include_logs_switch);
            // Listens to Click rather than a checked-change event, so SetIncludeLogs can set the
            // switch from code without reporting back to the presenter; only user taps are
            // forwarded.
            this.includeLogsSwitch.Click += (sender, args) => presenter.OnIncludeLogsSwitchChanged(((Switch)sender).Checked);
            view.FindViewById<TextView>(Resource.Id.support_create_ticket_include_logs_field_name).Text = TK.More.SendLogs.Translate();

            this.sendButton = view.FindViewById<Button>(Resource.Id.support_create_ticket_send_button);
            this.sendButton.Text = TK.Support.SendButtonTitle.Translate();
            // The lambda awaits SendReport, so the UI thread is not blocked while the report is
            // sent.
            this.sendButton.Click += async(sender, args) => await presenter.SendReport();


            this.subjectTextField = view.FindViewById<TextView>(Resource.Id.support_create_ticket_field);
            // Each change copies the whole field text into the presenter, so Subject and
            // Description track what is on screen, including text set from code.
            this.subjectTextField.TextChanged += (sender, args) => presenter.Subject = this.subjectTextField.Text;

            this.messageTextField = view.FindViewById<TextView>(Resource.Id.support_create_ticket_message);
            this.messageTextField.TextChanged += (sender, args) => presenter.Description = this.messageTextField.Text;

            this.attachFilesButton = view.FindViewById<Button>(Resource.Id.support_create_ticket_attach_button);
            this.attachFilesButton.Click += (sender, args) => presenter.PromptAttachFile();

            this.attachmentsLayout = view.FindViewById<LinearLayout>(Resource.Id.support_create_ticket_attachments_layout);
            this.progressBar = view.FindViewById<ProgressBar>(Resource.Id.progress_bar);

            return view;
        }

        public override void OnViewCreated(View view, Bundle savedInstanceState)
        {
            base.OnViewCreated(view, savedInstanceState);

            this.presenter.InitView();
        }


        public void OnInitNewRequest(XString subject, XString description, XString attachFiles, XString send)
        {
            LayoutControls(subject, description, attachFiles, send);

            // A new request gets an editable subject on white, which undoes the grey that a reply
            // sets.
            this.subjectTextField.Enabled = true;
            this.subjectTextField.SetBackgroundColor(Color.White);
        }

        public void OnInitReply(XString subject, XString description, XString attachFiles, XString send)
        {
            LayoutControls(subject, description, attachFiles, send);

            // For a reply the subject is fixed: the field is disabled, greyed to RGB 246,246,246
            // and filled from presenter.Subject. Setting Text fires TextChanged, which writes the
            // same value back.
            this.subjectTextField.Enabled = false;
            this.subjectTextField.SetBackgroundColor(new Color(246, 246, 246));
            this.subjectTextField.Text = presenter.Subject;
        }

        public void OnRefreshAttachedFiles(List<string> items)
        {
            // The list is rebuilt from scratch: all rows are removed, then one row per path is
            // added in list order, so row i shows items[i]. An empty list leaves no rows.
            this.attachmentsLayout.RemoveAllViews();

            int i = 0;
            foreach (var item in items)
            {
                var attachmentView = CreateAttachment(item);
                this.attachmentsLayout.AddView(attachmentView, i);
                i++;
            }
        }

        public void SetSendButtonEnabled(bool isEnabled)
        {
            // The null check turns this into a no-op until OnCreateView has bound the button.
            if (this.sendButton != null)
            {
                this.sendButton.Enabled = isEnabled;
            }
        }

        public async void OnPromptAttachFile(XString takePhoto, XString photoLibrary, XString cancel)
        {
            if (this.Context == null)
            {
                return;
            }

            // The choices depend on the device. With camera capture, index 0 is take photo and
            // index 1 is the library; without it, the library is the only entry, at index 0.
            List<string> options = new List<string>();

            bool isCaptureSupported = MediaPicker.IsCaptureSupported;
            if (isCaptureSupported)
            {
                options.Add(takePhoto.Translate());
            }

            options.Add(photoLibrary.Translate());

            var index = await this.Context.ShowOptionsDialog(options.ToArray());

            // Without capture support, index 0 means the library, so it is remapped to 1. For
            // example, a tap on the single entry returns 0, becomes 1 and opens the library. Any
            // other returned index matches no case and does nothing.
            if (!isCaptureSupported && index == 0)
            {
                index = 1;
            }

            switch (index)
            {
                case 0:
                    await TakePhoto();
                    break;
                case 1:
                    await SelectPhotoFromLibrary();
                    break;
            }
        }

        public void OnTicketUpdated()
        {
            this.NavigationService.NavigateTo(new CreateTicketConfirmationFragment(), false);
        }

        public void OnPromptRemoveAttachmentAtIndex(XString title, XString message, XString delete, XString cancel, int index, Action<int> deleteAction)
        {
            // The delete action runs with the index passed in, and only from the positive button;
            // the negative button has no handler.
            this.Context.ShowPromptDialogPositiveNegative(title, message, delete, cancel, () =>
            {
                deleteAction?.Invoke(index);
            }, null);
        }

        public void OnShowMaximumAttachmentsReached(XString limitReached, XString uploadLimitReached)
        {
            var context = this.Context;
            // Returns quietly when the fragment is detached and has no Context to show the alert
            // in.
            if (context == null)
            {
                return;
            }

            this.Context.ShowAlert(limitReached, uploadLimitReached);
        }

        public void OnEnableControls(bool enabled)
        {
            // All four inputs are toggled together, while the include-logs switch keeps its state.
            this.subjectTextField.Enabled = enabled;
            this.messageTextField.Enabled = enabled;
            this.sendButton.Enabled = enabled;
            this.attachFilesButton.Enabled = enabled;
        }

        public void SetIsSending(bool isSending)
        {
            // Invisible rather than Gone keeps each hidden view's space reserved in the layout.
            this.sendButton.Visibility = isSending ? ViewStates.Invisible : ViewStates.Visible;
            this.progressBar.Visibility = isSending ? ViewStates.Visible : ViewStates.Invisible;
        }
        /// <summary>
        /// Sets the captions of the attach and send buttons, which new requests and replies share.
        /// </summary>
        private void LayoutControls(XString subject, XString description, XString attachFiles, XString send)
        {
            attachFilesButton.Text = attachFiles.Translate();
            sendButton.Text = send.Translate();
        }

        /// <summary>
        /// A null pick result returns without attaching anything. Failures are only logged, with no
        /// alert, unlike TakePhoto.
        /// </summary>
        private async Task SelectPhotoFromLibrary()
        {
            try
            {
                var photoFileFullPath = await MediaPicker.PickPhotoAsync();
                if (photoFileFullPath == null)
                {
                    return;
                }

                var result = await CompressedJPEG(photoFileFullPath);
                if (result != null)
                {
                    this.presenter.AttachFile(result.FullPath, result.ContentType);
                }
            }
            catch (Exception e)
            {
                this.logger.Error($"Could not select photo from library: { e.Message }");
            }
        }

        private async Task TakePhoto()
        {
            try
            {
                // The camera check comes first and short-circuits, so permission is requested only
                // on a device that has a camera.
                if (!CameraUtils.CheckCameraAvailable(this) || !await PermissionUtils.CheckAndRequestPermission(new CameraPermission(this)))
				{
                    return;
                }

                var photoFileFullPath = await MediaPicker.CapturePhotoAsync();

                if (photoFileFullPath != null)
                {
                    FileResult file = await CompressedJPEG(photoFileFullPath);
                    this.presenter.AttachFile(file.FullPath, file.ContentType);
                }
            }
            catch (Exception e)
            {
                // Any failure shows a cannot-take-photo alert when a Context is available, and is
                // then logged.
                var context = this.Context;
                if (context != null)
                {
                    context.ShowAlert(TK.Support.CannotTakePhotoTitle.Translate(), TK.Support.CannotTakePhotoMessage.Translate(), TK.OKButtonTitle.Translate());
                }
                this.logger.Error($"Could not take photo: { e.Message }");
            }
        }

        /// <summary>
        /// Each row's remove button finds its position with IndexOfChild when it is tapped, rather
        /// than capturing it at creation, so the index stays correct after earlier rows go.
        /// GenerateViewId gives each inflated row its own id.
        /// </summary>
        private View CreateAttachment(string path)
        {
            View attachment = LayoutInflater.FromContext(this.Context).Inflate(Resource.Layout.view_ticket_attachment_item, attachmentsLayout, false);
            attachment.Id = View.GenerateViewId();

            var tv = attachment.FindViewById<TextView>(Resource.Id.attachment_item_text_view);
            tv.Text = Path.GetFileName(path);

            var crossButton = attachment.FindViewById<ImageButton>(Resource.Id.attachment_cross_button);
            crossButton.Click += (sender, args) =>
            {
                presenter.PromptRemoveAttachmentAtIndex(attachmentsLayout.IndexOfChild(attachment));
            };

            return attachment;
        }

        /// <summary>
        /// Decodes the image to a bitmap and reads its EXIF Orientation first, because re-encoding
        /// through Bitmap.Compress writes no EXIF data. The source file is then deleted and a JPEG
        /// at quality 70 is written to the same path with a .jpg extension; for example,
        /// /cache/IMG_1.png becomes /cache/IMG_1.jpg, and a .jpg source is replaced in place. The
        /// saved orientation, if present, is copied onto the new file.
        /// </summary>
        private async Task<FileResult> CompressedJPEG(FileResult fileResult)
        {
            var bitmap = await BitmapFactory.DecodeFileAsync(fileResult.FullPath);

            var exifInterface = new Android.Media.ExifInterface(fileResult.FullPath);
            var orientation = exifInterface.GetAttribute("Orientation");

            System.IO.File.Delete(fileResult.FullPath);
            string outputFile = Path.ChangeExtension(fileResult.FullPath, "jpg");

            using (var outputFileStream = new FileStream(outputFile, FileMode.Create))
            {
                await bitmap.CompressAsync(Android.Graphics.Bitmap.CompressFormat.Jpeg, 70, outputFileStream);
            }

            if (orientation != null)
            {
                exifInterface = new Android.Media.ExifInterface(outputFile);
                exifInterface.SetAttribute("Orientation", orientation);
                exifInterface.SaveAttributes();
            }

            return new FileResult(outputFile, "image/jpeg");
        }

        #region IPermissionView

        /// <summary>
        /// Shows the permission rationale through the host activity and returns its task, so the
        /// caller can await it.
        /// </summary>
        public Task OnShowRationaleForPermissionRequest(XString rationale) => this.Activity.ShowPermissionRationale(rationale);

        public void OnShowPermissionDeniedAlert(XString title, XString message) => ((Android.Content.Context)this.Activity).ShowAlert(title, message);

        #endregion

        #region ICameraAvailabilityCheck

        /// <summary>
        /// FeatureCameraAny counts either a front or a back camera as available.
        /// </summary>
        public bool IsCameraAvailable() => this.Activity.PackageManager.HasSystemFeature(Android.Content.PM.PackageManager.FeatureCameraAny);

        public void ShowNoCameraAvailableAlert() => ((Android.Content.Context)this.Activity).ShowAlert(TK.Unsorted.CameraUnavailable);

        #endregion

        public void SetIncludeLogs(bool include) => this.includeLogsSwitch.Checked = include;

        /// <summary>
        /// Automation ids go into ContentDescription, where UI tests can locate the controls.
        /// </summary>
        public void SetAutomationIds(string sendButtonId, string subjectFieldId, string includeLogsSwitchId, string descriptionFieldId)
        {
            this.sendButton.ContentDescription = sendButtonId;
            this.subjectTextField.ContentDescription = subjectFieldId;
            this.includeLogsSwitch.ContentDescription = includeLogsSwitchId;
            this.messageTextField.ContentDescription = descriptionFieldId;
        }
    }
}
