/*
 * Shows a local PDF one page at a time. The file path and title come from the "path" and "title"
 * intent extras. A PdfRenderer opens the file, and the CurrentPage setter is the single place that
 * updates the buttons, renders the page and updates the page label. RenderPage scales each page to
 * the screen width and keeps exactly one live bitmap, which it frees on the next render. OnDestroy
 * releases both the renderer and that bitmap.
 */
using System;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Graphics;
using Android.Graphics.Pdf;
using Android.OS;
using Android.Views;
using Android.Widget;
using Foundation;
using Java.IO;
using File = Java.IO.File;
using BrilaNor.Core.TinyIoC;
using BrilaNor.XNative.Droid.Utils;

namespace BrilaNor.XNative.Droid.Activities {
    [Activity(Label = "PdfViewer", ScreenOrientation = ScreenOrientation.Portrait)]
    public class PdfViewer : BaseActivity
    {
        private readonly ILogger logger;

        private Com.Ixnenex.Zoomage.ZoomageView zoomageView;
        private LinearLayout buttonsLayout;
        private Button previousButton;
        private Button nextButton;
        private TextView pageText;
        
        private PdfRenderer pdfRenderer;
        private Bitmap currentBitmap;
        private int totalPageCount;
        private int currentPage;
        private int width;

        public PdfViewer() {
            logger = CoreIocContainer.Resolve<ILogger>();
        }

        /// <summary>
        /// The setter uses the buttons, the renderer and the label, so it is only safe after
        /// OnCreate has looked them up and opened the file.
        /// </summary>
        int CurrentPage {
            get => currentPage;
            set
            {
                currentPage = value;
                // Enabling only in-range moves keeps the click handlers inside
                // 0..totalPageCount-1. For example, with 3 pages and value 2, Previous is enabled,
                // Next is disabled and the label reads "3/3".
                previousButton.Enabled = value > 0;
                nextButton.Enabled = value < totalPageCount - 1;

                // PdfRenderer allows only one open page at a time, so RenderPage closes the page
                // it receives.
                RenderPage(pdfRenderer.OpenPage(value), width);
                pageText.Text = $"{CurrentPage + 1}/{totalPageCount}";
            }
        }
        
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            SetContentView(Resource.Layout.viewPdfLayout);

            var path = Intent.GetStringExtra("path");
            width = this.ScreenWidth();

            zoomageView = FindViewById<Com.Ixnenex.Zoomage.ZoomageView>(Resource.Id.imageView);
            buttonsLayout = FindViewById<LinearLayout>(Resource.Id.buttonsLayout);
            pageText = FindViewById<TextView>(Resource.Id.currentPage);
            previousButton = FindViewById<Button>(Resource.Id.previousButton);
            nextButton = FindViewById<Button>(Resource.Id.nextButton);
            var closeButton = FindViewById<ImageButton>(Resource.Id.btnPdfClose);
            var titleView = FindViewById<TextView>(Resource.Id.titleView);

            previousButton.SetOnClickListener(new ClickListener(() =>
            {
                CurrentPage--;
            }));
            
            nextButton.SetOnClickListener(new ClickListener(() =>
            {
                CurrentPage++;
            }));

            closeButton.SetOnClickListener(new ClickListener(Finish));
            
            titleView.Text = Intent.GetStringExtra("title");

            try {
                // A missing file or an invalid PDF is only logged. The view then stays empty, and
                // pdfRenderer may remain null.
                var descriptor = ParcelFileDescriptor.Open(new File(path ), ParcelFileMode.ReadOnly);
                pdfRenderer = new PdfRenderer(descriptor);
                totalPageCount = pdfRenderer.PageCount;
                CurrentPage = 0;
                // A single-page document needs no navigation, so the button row is hidden.
                buttonsLayout.Visibility = totalPageCount > 1 ? ViewStates.Visible : ViewStates.Gone;
            } catch (Exception e) {
                logger.Error(e, "Could not open PDF");
            }
        }

        private void RenderPage(PdfRenderer.Page page, int width)
        {
            // The previous page's bitmap is freed before the next one is allocated, keeping at
            // most one full-page bitmap in memory.
            currentBitmap?.Recycle();
            currentBitmap?.Dispose();
            Bitmap bitmap = null;
            try
            {
                // The page's aspect ratio is preserved at the screen width. For example, a 612x792
                // page at width 1080 gives 1080/612*792 ≈ 1397.6, truncated to 1397.
                float height = width / (float)page.Width * page.Height;
                bitmap = Bitmap.CreateBitmap(width, (int)height, Bitmap.Config.Argb8888);
                page.Render(bitmap, null, null, PdfRenderMode.ForDisplay);
                zoomageView.SetImageBitmap(bitmap);
            }
            finally
            {
                // The page is closed even if rendering fails, so the next OpenPage call is not
                // blocked.
                page.Close();
                page.Dispose();
                
                // currentBitmap tracks the bitmap now shown, so the next render or OnDestroy can
                // free it.
                if (bitmap != null)
                    currentBitmap = bitmap;
            }
        }
        
        protected override void OnDestroy()
        {
            base.OnDestroy();
            pdfRenderer?.Close();
            pdfRenderer?.Dispose();
            currentBitmap?.Recycle();
            currentBitmap?.Dispose();
        }
    }
}
