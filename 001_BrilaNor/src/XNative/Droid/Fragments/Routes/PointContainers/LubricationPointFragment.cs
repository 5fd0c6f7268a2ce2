/*
 * Shows a lubrication point: the machine state to set, the instructions, the lubricant, and the
 * planned amount with its unit. It also takes the actual amount the user types. OnCreateView
 * builds a LubricationPresenter on this fragment, which implements the view interfaces. OnResume
 * subscribes to the activity's additional-info action, switches the soft input mode to resize and
 * awaits Init; OnPause invalidates the presenter and undoes both. The typed amount reaches the
 * presenter only when the input loses focus. An optional asset image is kept with its coordinate
 * and set up again on every layout change once its bytes have arrived.
 */
namespace BrilaNor.XNative.Droid.Fragments.Routes.PointContainers;

using Activities.Routes;
using Core.Models;
using Core.Models.Enums;
using Core.Presenters;
using Core.Utils;
using Extensions;
using Google.Android.Material.TextField;
using Android.Content;
using Android.OS;
using Android.Views;
using Android.Widget;
using Math = System.Math;

public class LubricationPointFragment : PointFragmentBase, TextView.IOnEditorActionListener, View.IOnLayoutChangeListener, ILubricationView, ILubricationViewBatchUpdate
{
    /// <summary>
    /// Fraction of the fragment view's height given to the asset image: a view 1000 px tall gives
    /// an image 300 px tall.
    /// </summary>
    private const float HeightMultiplier = 0.3f;

    private ImageView? machineOnOffIcon;
    private TextView? machineOnOffLabel;
    private View? instructionsWrapper;
    private TextView? instructions;
    private TextView? lubricant;
    private TextView? plannedAmount;
    /// <summary>
    /// Declared non-nullable but only assigned in OnCreateView, so view methods that touch it need
    /// the view to exist.
    /// </summary>
    private TextInputEditText ActualAmountInput { get; set; }
    private TextView? unit;
    private View? machineStateWrapper;
    private LinearLayout? MainParentLayout;
    private Button? toggleFlashlightButton;

    private LubricationPresenter? presenter;
    private string Lubricant { set => this.lubricant.Text = value; }
    private TextView? sensorInstructionTextView;
    /// <summary>
    /// Tracks whether the amount input has focus, so a focus loss can be told apart from a repeated
    /// focus gain.
    /// </summary>
    private bool IsFocused;

    /// <summary>
    /// The label and colour show the state to put the machine in: when the point must be off the
    /// label reads machine off with a red circle, and the reverse for must be on. Any other value leaves
    /// the wrapper hidden.
    /// </summary>
    private MachineState State
    {
        set
        {
            switch (value)
            {
                case MachineState.mustBeOff:
                    this.machineOnOffLabel.Text = TK.Points.Lubrication.MachineOff.Translate();
                    this.machineOnOffIcon.SetBackgroundResource(Resource.Drawable.background_circle_red);
                    this.machineStateWrapper.Visibility = ViewStates.Visible;
                    break;
                case MachineState.mustBeOn:
                    this.machineOnOffLabel.Text = TK.Points.Lubrication.MachineOn.Translate();
                    this.machineOnOffIcon.SetBackgroundResource(Resource.Drawable.background_circle_green);
                    this.machineStateWrapper.Visibility = ViewStates.Visible;
                    break;
            }
        }
    }

    private string Unit { set => this.unit.Text = value; }

    private string Instructions
    {
        set
        {
            // Blank or whitespace-only instructions hide the wrapper, but the text is still
            // assigned.
            this.instructionsWrapper.Visibility = string.IsNullOrWhiteSpace(value) ? ViewStates.Gone : ViewStates.Visible;
            this.instructions.Text = value;
        }
    }

    /// <summary>
    /// ToString uses the current culture, so 2.5 shows as "2,5" under a comma-decimal culture.
    /// </summary>
    private double PlannedAmount { set => this.plannedAmount.Text = value.ToString(); }

    public void HideKeyboard()
    {
        // Moving focus to the parent layout, when it takes focus, makes the amount input lose
        // focus, which sends its text to the presenter through ActualAmountOnFocusChange.
        this.MainParentLayout.RequestFocus();
        this.HideKeyboard(this.View);
    }

    private void EnableNavigation(bool enable)
    {
        this.PointsActivity?.EnableNavigation(enable);
    }

    /// <summary>
    /// Kept so OnLayoutChange can set the image up again and the full-screen viewer gets the same
    /// coordinate.
    /// </summary>
    private byte[] imageData;
    private XYCoordinate coordinate;

    public override View OnCreateView(LayoutInflater inflater, ViewGroup? container, Bundle? savedInstanceState)
    {
        var view = inflater.Inflate(Resource.Layout.FragmentLubricationPoint, container, false);

        this.MainParentLayout = view.FindViewById<LinearLayout>(Resource.Id.lubricationFragment_mainParentLayout)!;
        this.machineOnOffIcon = view.FindViewById<ImageView>(Resource.Id.lubricationFragment_machineIcon)!;
        this.machineOnOffLabel = view.FindViewById<TextView>(Resource.Id.lubricationFragment_machineLabel)!;
        this.instructions = view.FindViewById<TextView>(Resource.Id.lubricationFragment_instructions)!;
        this.lubricant = view.FindViewById<TextView>(Resource.Id.lubricationFragment_lubricant)!;
        this.plannedAmount = view.FindViewById<TextView>(Resource.Id.lubricationFragment_plannedAmount)!;
        this.ActualAmountInput = view.FindViewById<TextInputEditText>(Resource.Id.lubricationFragment_actualAmountInput)!;
        this.machineStateWrapper = view.FindViewById<View>(Resource.Id.lubricationFragment_machineStateView)!;
        this.unit = view.FindViewById<TextView>(Resource.Id.lubricationFragment_unit)!;
        this.assetImageView = view.FindViewById<ImageView>(Resource.Id.assetImage)!;
        this.assetImageViewGroup = view.FindViewById<LinearLayout>(Resource.Id.assetImageGroup)!;
        // The image group, flashlight button, machine state and sensor info start hidden; the
        // presenter's view calls show them as needed.
        this.assetImageViewGroup.Visibility = ViewStates.Gone;

        this.instructionsWrapper = view.FindViewById<View>(Resource.Id.lubricationFragment_instructionsWrapper);
        this.toggleFlashlightButton = view.FindViewById<Button>(Resource.Id.toggleFlashlightButton);
        this.toggleFlashlightButton.Visibility = ViewStates.Gone;
        this.toggleFlashlightButton.Click += this.ToggleFlashlightButton_Click;
        this.machineStateWrapper.Visibility = ViewStates.Gone;
        this.sensorInstructionTextView = view.FindViewById<TextView>(Resource.Id.lubricationFragment_sensorInfo);
        this.sensorInstructionTextView.Visibility = ViewStates.Gone;

        // The presenter is created here, so OnResume, OnPause and OnDestroy rely on OnCreateView
        // having run first.
        this.presenter = new LubricationPresenter(this);
        
        // Layout changes re-run the asset image setup; the listener is removed again in OnDestroy.
        view.AddOnLayoutChangeListener(this);

        this.ActualAmountInput.SetOnEditorActionListener(this);
        this.ActualAmountInput.FocusChange += this.ActualAmountOnFocusChange;
        // A fixed content description, used as the image's accessibility and automation text.
        this.assetImageView.ContentDescription = "Asset.image_asset";
        this.assetImageView.Click += this.OnAssetImageViewClicked;

        return view;
    }

    private void ActualAmountOnFocusChange(object? sender, View.FocusChangeEventArgs e)
    {
        // Gaining focus only sets the flag. Losing focus clears it, sends the typed text to the
        // presenter and hides the keyboard. In both cases the presenter is then told whether
        // editing is in progress.
        if(e.HasFocus && !IsFocused)
        {
            this.IsFocused = true;
        }
        else if(!e.HasFocus)
        {
            this.IsFocused = false;
            var view = sender as TextInputEditText;
            this.presenter.OnActualAmountChanged(view?.Text);
            this.HideKeyboard(view);
        }
        this.presenter.SetIsEditing(e.HasFocus);
    }
    private async void ToggleFlashlightButton_Click(object? sender, EventArgs e)
    {
        await this.presenter.ToggleFlashlight();
    }

    private void OnAssetImageViewClicked(object? sender, EventArgs e)
    {
        // Uses the fragment's activity, so it requires the fragment to be attached when the image
        // is tapped.
        Utils.FullScreenAssetImageHelper.OpenFullScreenImage(Activity!.SupportFragmentManager, assetImageView, coordinate);
    }

    public override void OnDestroyView()
    {
        base.OnDestroyView();
        if (this.assetImageView != null)
        {
            // Detaches the click handler added in OnCreateView once the view is torn down.
            this.assetImageView.Click -= this.OnAssetImageViewClicked;
        }
    }

    public override async void OnResume()
    {
        base.OnResume();

        if(this.PointsActivity is not null)
        {
            // Subscribing here and unsubscribing in OnPause pairs the two, so only the resumed
            // fragment handles the action and it is never added twice.
            this.PointsActivity.AdditionalInfoClickedAction += this.AdditionalInfoClicked;
            
            // AdjustResize shrinks the layout while the keyboard is open so the input stays
            // visible; OnPause restores AdjustNothing.
            this.PointsActivity.SetWindowInputMode(SoftInput.AdjustResize);
        }

        await this.presenter.Init();
    }

    public override void OnDestroy()
    {
        this.View?.RemoveOnLayoutChangeListener(this);
        // The presenter is disposed only here, after the layout listener is removed.
        this.presenter.Dispose();

        base.OnDestroy();
    }

    public override void OnPause()
    {
        // The presenter is invalidated before the activity callbacks are detached.
        this.presenter.Invalidate();

        if(this.PointsActivity is not null)
        {
            this.PointsActivity.AdditionalInfoClickedAction -= this.AdditionalInfoClicked;
            
            this.PointsActivity.SetWindowInputMode(SoftInput.AdjustNothing);
        }

        base.OnPause();
    }

    private void AdditionalInfoClicked()
    {
        // Hands over ShowOptions so the presenter decides what options to show.
        this.presenter.OnAdditionalInformationTapped(this.ShowOptions);
    }
    public bool OnEditorAction(TextView v, Android.Views.InputMethods.ImeAction actionId, KeyEvent e)
    {
        if(actionId == Android.Views.InputMethods.ImeAction.Done)
        {
            // Hiding the keyboard and clearing focus triggers the focus-loss branch above, which
            // submits the amount. The method returns true for every action, so the input reports
            // each one as handled.
            var imm = Context.GetSystemService(Context.InputMethodService) as Android.Views.InputMethods.InputMethodManager;
            imm.HideSoftInputFromWindow(v.WindowToken, 0);
            this.ActualAmountInput.ClearFocus();
        }
        return true;
    }

    public void OnLayoutChange(View v, int left, int top, int right, int bottom, int oldLeft, int oldTop, int oldRight, int oldBottom)
    {
        // Does nothing until SetAssetImage has stored bytes; after that, every layout pass sets
        // the image up again.
        if (imageData is not null)
            this.SetupAssetImage(imageData, coordinate);
    }

    public void BatchUpdate(Action<ILubricationViewBatchUpdate> action)
    {
        // The presenter applies all its updates first; then, when the layout sits in a ScrollView,
        // the view scrolls to the bottom once.
        action(this);

        if(this.MainParentLayout.Parent is ScrollView scrollView)
        {
            scrollView.FullScroll(FocusSearchDirection.Down);
        }
    }

    public void SetActualAmount(string actualAmount) 
    {
        ActualAmountInput.Text = actualAmount;
    }

    public void SetGreaseType(XString sensorInfo)
    {
        this.sensorInstructionTextView.Text = sensorInfo.Translate();
        this.sensorInstructionTextView.Visibility = ViewStates.Visible;
    }

    public void HideSensorInfo()
    {
        this.sensorInstructionTextView.Visibility = ViewStates.Gone;
    }

    public void ShowErrorMessage(XString title, XString message, XString okText, Action onDismissed)
    {
        // Any popup already showing is closed first, so the message replaces it.
        this.PointsActivity?.ClosePopup();
        this.PointsActivity?.ShowTextPopup(this.View, message?.Translate(), TK.OKButtonTitle.Translate(), title.Translate());

        onDismissed?.Invoke();
    }

    public void SetNavigationEnabled(bool enabled)
    {
        this.EnableNavigation(enabled);
    }

    public void ShowProgress(XString title)
    {
        // Passes the automation id from SetAutomationIds, which stays null if that method was
        // never called.
        this.PointsActivity?.ShowSpinnerPopup(this.View, title.Translate(), true,progressLubricationId);
    }

    public void HideProgress()
    {
        this.PointsActivity?.ClosePopup();
    }

    public void SetPlannedAmount(double amount, string unit)
    {
        this.PlannedAmount = amount;
        this.Unit = unit;
    }

    public void SetLubricant(string lubricant)
    {
        this.Lubricant = lubricant;
    }

    public void SetMachineState(MachineState? machineState)
    {
        // A null state leaves the label, icon and wrapper as they were.
        if (machineState is MachineState state)
            this.State = state;
    }

    public void SetAssetImage(byte[] bytes, XYCoordinate coordinate)
    {
        // The bytes and coordinate are stored before sizing, so a later layout change can set the
        // image up again with them.
        this.assetImageViewGroup.Visibility = ViewStates.Visible;
        this.imageData = bytes;
        this.coordinate = coordinate;
        this.SetImageHeight();
        this.SetupAssetImage(bytes, coordinate);
    }

    private void SetImageHeight()
    {
        // Before the view is laid out, Height is 0 and the image gets a height of 0 px.
        var imageMaxHeight = this.View.Height * LubricationPointFragment.HeightMultiplier;
        this.assetImageView.LayoutParameters = new LinearLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, (int)imageMaxHeight);
    }

    public void SetLubricationInstruction(string lubricationInstruction)
    {
        this.Instructions = lubricationInstruction;
    }

    /// <summary>
    /// Set by SetAutomationIds and used as the id of the progress spinner.
    /// </summary>
    private string? progressLubricationId;

    public void SetPointDescription(string? pointDescription)
    {
        this.PointsActivity?.SetPointDescription(pointDescription);
    }

    public void SetAlarmStatus(AlarmStatus alarmStatus)
    {
        // Not used
    }

    public void SetTextInputValue(string? value)
    {
        // Not used
    }

    public void SetTextInputFocused()
    {
        // Not used
    }

    public void SetTextInputPlaceHolder(string? placeholder)
    {
        // Not used
    }

    public void SetHasData(bool hasData)
    {
        // Not used
    }

    public void SetHasAdditionalFile()
    {
        // Not used
    }

    public void OnShowAdditionalFile(Core.Services.AssetImage.AdditionalFileVM? additionalFile)
    {
        // The null-forgiving operator passes a null file on unchanged.
        this.PointsActivity?.ShowAdditionalFile(additionalFile!);
    }

    public void OnDowloadingAdditionalFile(bool downloading)
    {
        this.PointsActivity?.SetLoadingAdditionalFiles(downloading);
    }

    public void NavigateToNextPoint()
    {
        // Posting to the UI thread means Continue runs there, whichever thread the presenter calls
        // from.
        this.Activity?.RunOnUiThread(() =>
        {
            this.PointsActivity?.Continue();
        });
    }

    public void ShowToggleFlashlightButton(bool show)
    {
        this.toggleFlashlightButton.Visibility = show ? ViewStates.Visible : ViewStates.Gone;
    }
    
    public void SetAutomationIds(string labelPlannedAmountId, string textFieldActualAmountId, string labelProgressLubricationId)
    {
        // The content descriptions double as automation ids for these views.
        this.plannedAmount.ContentDescription = labelPlannedAmountId;
        this.ActualAmountInput.ContentDescription = textFieldActualAmountId;
        this.progressLubricationId = labelProgressLubricationId;
    }

    public void AllowNavigation(bool allowNavigation)
    {
        this.PointsActivity?.EnableNavigation(allowNavigation);
    }
}
