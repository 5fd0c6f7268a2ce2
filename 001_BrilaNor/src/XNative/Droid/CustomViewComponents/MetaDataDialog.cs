/*
 * Bottom sheet that shows photo, audio and note counts and swaps in a child fragment for the
 * chosen type. A MetadataPresenter holds this dialog as its view. The presenter is created with
 * the dialog, initialised on every OnStart and cleaned up when the view is destroyed. Button taps
 * go only to the presenter. The count setters, show methods and SetAutomationIds write to views
 * that exist only after OnCreateView.
 */
using System;
using Android.OS;
using Android.Views;
using Android.Widget;
using AndroidX.Fragment.App;
using Google.Android.Material.BottomSheet;
using BrilaNor.XNative.Droid.Fragments.Routes.MetaData;
using System.Text.Json;
using BrilaNor.XNative.Droid.Services;
using BrilaNor.Core.Presenters.Metadata;

namespace BrilaNor.XNative.Droid.CustomViewComponents
{
    public class MetaDataDialog : BottomSheetDialogFragment, IMetadataView
    {
        /// <summary>
        /// Each Lazy creates its fragment on first show and then reuses it, so switching back to a
        /// tab reattaches the same instance.
        /// </summary>
        readonly Lazy<PhotoFragment> photoFragment;
        readonly Lazy<AudioFragment> audioFragment;
        readonly Lazy<NoteFragment> noteFragment;
        TextView photoCountText, audioCountText, noteCountText;

        private readonly MetadataPresenter presenter;

        public MetaDataDialog()
        {
            audioFragment = new Lazy<AudioFragment>(() => new AudioFragment());
            photoFragment = new Lazy<PhotoFragment>(() => new PhotoFragment());
            noteFragment = new Lazy<NoteFragment>(() => new NoteFragment());

            // The presenter is built before any view exists, so it must not touch the view until
            // InitView.
            presenter = new MetadataPresenter(this);
        }

        public override void OnStart()
        {
            base.OnStart();
            // OnStart follows OnCreateView in the fragment lifecycle, so the count text views are
            // already assigned. This runs again whenever the dialog restarts.
            presenter.InitView();
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            var view = inflater.Inflate(Resource.Layout.metadata_layout, container, false);

            photoCountText = view.FindViewById<TextView>(Resource.Id.photo_count);
            audioCountText = view.FindViewById<TextView>(Resource.Id.audio_count);
            noteCountText = view.FindViewById<TextView>(Resource.Id.note_count);

            var photoButton = view.FindViewById<LinearLayout>(Resource.Id.photo_button);
            var audioButton = view.FindViewById<LinearLayout>(Resource.Id.audio_button);
            var noteButton = view.FindViewById<LinearLayout>(Resource.Id.note_button);

            photoButton.Click += (s, e) => presenter.PhotosButtonTapped();
            audioButton.Click += (s, e) => presenter.AudioButtonTapped();
            noteButton.Click += (s, e) => presenter.NotesButtonTapped();

            return view;
        }

        public override void OnDestroyView()
        {
            base.OnDestroyView();

            // Cleanup runs when the view is destroyed, but the presenter object itself is kept. A
            // later OnStart calls InitView again.
            presenter.Cleanup();
        }

        public void SetPhotoCount(string count)
        {
            photoCountText.Text = count;
        }

        public void SetAudioCount(string count)
        {
            audioCountText.Text = count;
        }

        public void SetNoteCount(string count)
        {
            noteCountText.Text = count;
        }

        public void ShowNotes()
        {
            ShowFragment(noteFragment.Value);
        }

        public void ShowAudio()
        {
            ShowFragment(audioFragment.Value);
        }

        public void ShowPhotos()
        {
            ShowFragment(photoFragment.Value);
        }

        private void ShowFragment(Fragment fragment)
        {
            var transaction = this.ChildFragmentManager.BeginTransaction();
            // Replace removes whatever fragment is in the container. Commit schedules the change
            // rather than applying it immediately.
            transaction.Replace(Resource.Id.container, fragment);
            transaction.Commit();
        }

        public void SetAutomationIds(string photoCountValueId, string audioCountValueId, string noteCountValueId)
        {
            // The given strings are stored as ContentDescription on the three count views.
            photoCountText.ContentDescription = photoCountValueId;
            audioCountText.ContentDescription = audioCountValueId;
            noteCountText.ContentDescription = noteCountValueId;
        }
    }
}
