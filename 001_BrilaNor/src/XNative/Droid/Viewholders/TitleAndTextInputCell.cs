/*
 * Row with a title and an editable value that reports every text change to OnTextChanged. It
 * closes the keyboard and clears focus when the user presses Done or Next. Callers set the row tap
 * through OnRowClicked, the maximum length through SetTextInputLength and the side images through
 * Configuration.
 */
using Android.Text;
using Android.Views;
using Android.Views.InputMethods;
using Android.Widget;
using AndroidX.RecyclerView.Widget;
using System;

namespace BrilaNor.XNative.Droid.Viewholders
{
    public class TitleAndTextInputCell : RecyclerView.ViewHolder, View.IOnClickListener
    {
        public readonly TextView TitleText;
        public readonly EditText ValueEditText;
        readonly ImageView LeftImageView;
        readonly ImageView RightImageView;

        public Action<int> OnRowClicked;
        public Action<string> OnTextChanged;

        public void SetTextInputLength(int maxCharacters)
        {
            // Replaces any filters already on the field with this single length filter, so input
            // beyond maxCharacters is cut off.
            ValueEditText.SetFilters(new IInputFilter[] { new InputFilterLengthFilter(maxCharacters) });
        }

        public TitleAndDescriptionCellConfiguration Configuration
        {
            set
            {
                // This cell has no description flag; only the two images respond to Configuration.
                LeftImageView.Visibility = value.HasFlag(TitleAndDescriptionCellConfiguration.LeftImage).ToVisibility();
                RightImageView.Visibility = value.HasFlag(TitleAndDescriptionCellConfiguration.RightImage).ToVisibility();
            }
        }

        public static TitleAndTextInputCell Create(ViewGroup parent)
        {
            return new TitleAndTextInputCell(LayoutInflater.FromContext(parent.Context).Inflate(Resource.Layout.title_and_textinput_cell, parent, false));
        }

        private TitleAndTextInputCell(View parent) : base(parent)
        {
            TitleText = ItemView.FindViewById<TextView>(Resource.Id.titleTextView);
            ValueEditText = ItemView.FindViewById<EditText>(Resource.Id.valueEditText);
            LeftImageView = ItemView.FindViewById<ImageView>(Resource.Id.leftImageButton);
            RightImageView = ItemView.FindViewById<ImageView>(Resource.Id.rightImageButton);

            ItemView.SetOnClickListener(this);

            //used to capture the text value generally when done editing but also on other edit events such as text pasted in the middle or sides of preexisting text
            ValueEditText.TextChanged += (s, e) =>
            {
                // Fires for every change to the text, including text set in code, so OnTextChanged
                // also runs when a value is filled in programmatically.
                OnTextChanged?.Invoke((s as EditText).Text);
            };

            ValueEditText.EditorAction += (s, e) =>
            {
                // Any other editor action is left untouched.
                if (e.ActionId == ImeAction.Done || e.ActionId == ImeAction.Next)
                    {
                        HideKeyboard((View)s, parent.Context);
                        (s as EditText).ClearFocus();
                    }
            };
        }

        /// <summary>
        /// Gets the input method manager from the given context, hides the keyboard for the view's
        /// window, then clears the view's focus.
        /// </summary>
        private void HideKeyboard(View v, Android.Content.Context c)
        {
            var inputMethodManager = c?.GetSystemService(Android.Content.Context.InputMethodService) as Android.Views.InputMethods.InputMethodManager;
            inputMethodManager.HideSoftInputFromWindow(v.WindowToken, 0);
            v.ClearFocus();
        }

        public void OnClick(View view)
        {
            // Row taps report LayoutPosition; a null OnRowClicked ignores them.
            OnRowClicked?.Invoke(LayoutPosition);
        }
    }
}
