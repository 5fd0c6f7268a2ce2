/*
 * A debug screen for a TLGB20 device that lets a user pick a raw command and an optional numeric
 * payload, send lubrication settings, or request one of four stored readings. Each request goes to
 * the presenter, which is built with this fragment as its view. Results come back through the On…
 * callbacks, and every callback appends text to one scrolling response view. Spinner choices are
 * kept in fields by the shared OnItemSelected handler. The buttons read those fields, so what a
 * button sends depends on the last selection made.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.OS;
using Android.Text;
using Android.Text.Method;
using Android.Views;
using Android.Widget;
using BrilaNor.Core.Presenters;
using BrilaNor.Droid;
using BrilaNor.XNative.Droid.Fragments;
using Sensor.Sensors.TLGB20.TLGB20Models;
using static Android.Widget.AdapterView;

namespace BrilaNor.Droid.Fragments.Devices.DeviceInfo.DeviceDebug
{
    public class TLGB20DebugFragment : BaseFragment, TLGB20DebugPresenter.ITLGB20DebugView, IOnItemSelectedListener
    {
        /// <summary>
        /// Views are looked up once in OnCreateView. Every handler below assumes that method has
        /// already run.
        /// </summary>
        Button cmdButton, readSettingButton, settingsButton;
        Spinner cmdSpinner, cmdValueSpinner, settingsUnitSpinner, readSettingSpinner;
        TextView responseTextView;
        EditText settingAmountEditText;
        /// <summary>
        /// Holds the last amount that parsed. Text that fails to parse leaves the previous value in
        /// place.
        /// </summary>
        float settingsAmount;
        LubricationUnit settingsUnit;

        ArrayAdapter<string> cmdValueAdapter;
        ArrayAdapter<string> unitAdapter;

        /// <summary>
        /// Presenter
        /// </summary>
        readonly TLGB20DebugPresenter presenter;

        public TLGB20DebugFragment()
            : base()
        {
            // The title and presenter are set in the constructor, so they exist before any view is
            // created.
            Title = "TLGB20 Debug";
            presenter = new TLGB20DebugPresenter(this);
        }

        /// <summary>
        /// The fragment's UI initialization
        /// </summary>
        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            var view = inflater.Inflate(Resource.Layout.fragment_tlgb20_debug, container, false);

            // cmd button
            cmdButton = view.FindViewById<Button>(Resource.Id.cmdButton);
            cmdButton.Click += CmdButton_Click;

            // cmd list
            cmdSpinner = view.FindViewById<Spinner>(Resource.Id.cmdSpinner);

            // The command spinner lists the map's keys as strings. Its positions must line up with
            // the Values array used in OnItemSelected.
            var dataAdapter = new ArrayAdapter<string>(Context, Android.Resource.Layout.SimpleSpinnerItem, presenter.CommandsMap.Keys.Select(k => k.ToString()).ToArray());

            dataAdapter.SetDropDownViewResource(Android.Resource.Layout.SimpleSpinnerItem);
            cmdSpinner.Adapter = dataAdapter;
            cmdSpinner.OnItemSelectedListener = this;

            // cmd value list
            cmdValueSpinner = view.FindViewById<Spinner>(Resource.Id.cmdValueSpinner);

            // Starts empty. It is replaced with a list of numbers each time a command is chosen.
            cmdValueAdapter = new ArrayAdapter<string>(Context, Android.Resource.Layout.SimpleSpinnerItem);
            cmdValueAdapter.SetDropDownViewResource(Android.Resource.Layout.SimpleSpinnerItem);
            cmdValueSpinner.Adapter = cmdValueAdapter;
            cmdValueSpinner.OnItemSelectedListener = this;

            // settings amount
            settingAmountEditText = view.FindViewById<EditText>(Resource.Id.settingAmountEditText);
            // ClassNumber on its own brings up a whole-number keypad, so a decimal point can't
            // normally be typed.
            settingAmountEditText.InputType = InputTypes.ClassNumber;
            settingAmountEditText.TextChanged += SettingAmountEditText_TextChanged;

            // settings unit
            settingsUnitSpinner = view.FindViewById<Spinner>(Resource.Id.settingsUnitSpinner);

            unitAdapter = new ArrayAdapter<string>(Context, Android.Resource.Layout.SimpleSpinnerItem);
            unitAdapter.SetDropDownViewResource(Android.Resource.Layout.SimpleSpinnerItem);
            // These labels must match the strings in the unit switch in OnItemSelected. Any label
            // that isn't matched falls through to Cm3.
            unitAdapter.AddAll(new List<string>() { "Gram", "Oz", "Cm3" });
            settingsUnitSpinner.Adapter = unitAdapter;
            settingsUnitSpinner.OnItemSelectedListener = this;

            // settings button
            settingsButton = view.FindViewById<Button>(Resource.Id.settingsButton);
            settingsButton.Click += SettingsButton_Click;

            // response output
            responseTextView = view.FindViewById<TextView>(Resource.Id.responseTextView);
            // Lets the response view scroll as callbacks keep appending lines.
            responseTextView.MovementMethod = new ScrollingMovementMethod();

            // read settings button
            readSettingButton = view.FindViewById<Button>(Resource.Id.readSettingButton);
            readSettingButton.Click += ReadSettingButton_Click;

            // read settings values
            readSettingSpinner = view.FindViewById<Spinner>(Resource.Id.readSettingSpinner);
            ArrayAdapter readSettingAdapter = new ArrayAdapter<string>(Context, Android.Resource.Layout.SimpleSpinnerItem);
            readSettingAdapter.SetDropDownViewResource(Android.Resource.Layout.SimpleSpinnerItem);
            // These labels are the case strings that ReadSettingButton_Click switches on, so the
            // two lists must be renamed together.
            readSettingAdapter.AddAll(new List<string>() { "Read lube configuration", "Flashlight status", "Grease density", "Gun color" });
            readSettingSpinner.Adapter = readSettingAdapter;
            readSettingSpinner.OnItemSelectedListener = this;

            return view;
        }

        /// <summary>
        /// Updated by the read-setting spinner. Until an item is selected, the switch below matches
        /// no case and the button does nothing.
        /// </summary>
        string readSettingValue = "";

        private async void ReadSettingButton_Click(object sender, EventArgs e)
        {
            switch (readSettingValue)
            {
                case "Read lube configuration":
                    await presenter.ReadConfiguration();
                    break;
                case "Flashlight status":
                    await presenter.IsFlashlightOn();
                    break;
                case "Grease density":
                    await presenter.GetGreaseDensity();
                    break;
                case "Gun color":
                    await presenter.GetGunColor();
                    break;
            }
        }

        private async void SettingsButton_Click(object sender, EventArgs e)
        {
            // Sends the most recent parsed amount and the selected unit. The unit stays at its
            // default enum value until the unit spinner reports a selection.
            await presenter.SendLubricationSettings(settingsAmount, settingsUnit);
        }

        /// <summary>
        /// Setting amount was changed
        /// </summary>
        private void SettingAmountEditText_TextChanged(object sender, Android.Text.TextChangedEventArgs e)
        {
            var settingsAmountSender = sender as EditText;
            var settingsAmountText = settingsAmountSender.Text;

            // When the field is empty or the text is unparsable, the last good amount is kept
            // rather than reset.
            if (float.TryParse(settingsAmountText, out float result))
            {
                settingsAmount = result;
            }
        }

        /// <summary>
        /// Cmd button was pressed
        /// </summary>
        private async void CmdButton_Click(object sender, EventArgs e)
        {
            // A value of -1 marks a command that takes no payload, and such a command is sent with
            // null. Any other value is sent as the four bytes of an int in machine byte order, so
            // 3 becomes {3, 0, 0, 0} on a little-endian device.
            await presenter.SendCommand(currentCommand.Cmd, currentCommandValue >= 0 ? BitConverter.GetBytes(currentCommandValue) : null);
        }

        /// <summary>
        /// A view has appeared
        /// </summary>
        public override void OnResume()
        {
            base.OnResume();
            // Runs on every resume, not just the first one.
            presenter.Init();
        }

        /// <summary>
        /// A the ViewModel accepted the request to send specific command
        /// </summary>
        public void OnActionButtonPressed(string cmd)
        {
            // The UI-thread hop lets the presenter call this from any thread.
            Activity.RunOnUiThread(() => responseTextView.Text += $"\n\n{cmd}");
        }

        /// <summary>
        /// We got a response to a command
        /// </summary>
        public void OnCommandResponse(string response)
        {
            Activity.RunOnUiThread(() => responseTextView.Text += $"\n\n{response}");
        }

        /// <summary>
        /// We got data
        /// </summary>
        public void OnData(string data)
        {
            // When the fragment is no longer attached and Activity is null, the append is skipped.
            Activity?.RunOnUiThread(() => responseTextView.Text += $"\n\n{data}");
        }

        /// <summary>
        /// Get grease gun info
        /// </summary>
        public void OnGreaseGunInfo(Dictionary<string, string> cggInfoDict)
        {
            string cggInfo = "";
            foreach (var dict in cggInfoDict)
            {
                // Each entry becomes "key:<two tabs>value" followed by a newline. For example,
                // {"Serial": "123"} adds "Serial:\t\t123\n".
                cggInfo += (dict.Key + ":\t\t" + dict.Value + "\n");
            }
            // The text is added directly, without a UI-thread hop or a leading blank line, so this
            // callback is expected on the UI thread.
            responseTextView.Text = responseTextView.Text + cggInfo;
        }

        /// <summary>
        /// Show lubrication status
        /// </summary>
        public void OnLubricationStatus(string lubricationStatus)
        {
            Activity.RunOnUiThread(() => responseTextView.Text += $"\n\n{lubricationStatus}");
        }

        /// <summary>
        /// Index of selected item in spinner
        /// </summary>
        int currentCommandValue;

        /// <summary>
        /// Current command handled by spinner
        /// </summary>
        CommandParameters currentCommand;

        /// <summary>
        /// An item in a spinner was selected
        /// </summary>
        public void OnItemSelected(AdapterView parent, View view, int position, long id)
        {
            if (parent.Id == Resource.Id.cmdSpinner)
            {
                // This relies on the map's Values enumerating in the same order as the Keys that
                // filled the spinner.
                currentCommand = presenter.CommandsMap.Values.ToArray()[position];
                // Enumerable.Range takes a start and a count, so the list holds every number
                // from MinValue to MaxValue inclusive. For example, Min 1 and Max 3 gives 1, 2, 3,
                // while Min 0 and Max 3 gives 0, 1, 2, 3. Payload-less commands get no values, so
                // no selection gives them one.
                var count = currentCommand.Type == CommandParameters.PayloadType.None ? 0 : currentCommand.MaxValue - currentCommand.MinValue + 1;
                var values = Enumerable.Range(currentCommand.MinValue, count).Select(v => v.ToString()).ToArray();
                if (currentCommand.Type == CommandParameters.PayloadType.None)
                {
                    // For commands that take a payload, the value is left as it was until a value
                    // is picked in the value spinner.
                    currentCommandValue = -1;
                }

                cmdValueAdapter = new ArrayAdapter<string>(Context, Android.Resource.Layout.SimpleSpinnerItem, values);
                cmdValueAdapter.SetDropDownViewResource(Android.Resource.Layout.SimpleSpinnerItem);
                // Swapping in a new adapter clears the old value list, so values from the previous
                // command can't be chosen.
                cmdValueSpinner.Adapter = cmdValueAdapter;
            }
            else if (parent.Id == Resource.Id.cmdValueSpinner)
            {
                // The item text is always a number produced by Enumerable.Range above, so
                // int.Parse receives digits only.
                currentCommandValue = int.Parse(cmdValueAdapter.GetItem(position));
            }
            else if (parent.Id == Resource.Id.settingsUnitSpinner)
            {
                switch (unitAdapter.GetItem(position))
                {
                    case "Gram":
                        settingsUnit = LubricationUnit.Gram;
                        break;
                    case "Oz":
                        settingsUnit = LubricationUnit.Oz;
                        break;
                    default:
                        settingsUnit = LubricationUnit.Cm3;
                        break;
                }
            }
            else
            {
                // Any spinner not matched above is treated as the read-setting spinner, which is
                // the fourth and last one that uses this listener.
                readSettingValue = (string)readSettingSpinner.Adapter.GetItem(position);
            }
        }

        public void OnNothingSelected(AdapterView parent) { }
    }
}
