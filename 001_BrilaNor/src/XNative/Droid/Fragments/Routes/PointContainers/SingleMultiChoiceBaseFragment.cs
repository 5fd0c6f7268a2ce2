/*
 * Base class for the single-choice and multiple-choice point fragments. It closes the soft
 * keyboard when their view appears, turns a list of instructions into the alarm icon, alarm text
 * and instruction text, and opens option dialogs for additional-info actions. Subclasses assign
 * the three alarm widget fields in their own OnViewCreated after calling this one. SetInstructions
 * therefore works only once those fields are set.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Views.InputMethods;
using Android.Widget;
using AndroidX.Fragment.App;
using BrilaNor.Core.Models;
using BrilaNor.Core.Models.Enums;
using BrilaNor.Core.Presenters;
using BrilaNor.Core.Services.AssetImage;
using BrilaNor.Core.Utils;
using BrilaNor.XNative.Droid.Activities.Routes;
using BrilaNor.XNative.Droid.Extensions;
using BrilaNor.XNative.Droid.Utils;

namespace BrilaNor.XNative.Droid.Fragments.Routes.PointContainers
{
    public class SingleMultiChoiceBaseFragment : Fragment
    {
        protected ImageView alarmIcon;
        protected TextView alarmText;
        protected TextView alarmInstructionText;

        protected PointsActivity PointsActivity { get => Context as PointsActivity; }

        public override void OnViewCreated(Android.Views.View view, Android.OS.Bundle savedInstanceState)
        {
            // View is already set when OnViewCreated runs, so its window token can be used to
            // close a keyboard left open.
            base.OnViewCreated(view, savedInstanceState);
            (Context.GetSystemService(Android.Content.Context.InputMethodService) as InputMethodManager)?.HideSoftInputFromWindow(View.WindowToken, HideSoftInputFlags.None);
        }

        public void SetInstructions(System.Collections.Generic.List<Core.Presenters.Instruction> instructions)
        {
            if (Context == null)
            {
                return;
            }
            // The instruction with the greatest Status value drives the alarm display. An empty
            // list gives null here, which clears the icon and text.
            var alarmInstruction = instructions.OrderByDescending(i => i.Status).FirstOrDefault();
            // A null Status, or one that is neither ALERT nor DANGER, clears the alarm text and
            // icon.
            if (alarmInstruction?.Status != null)
            {
                var alarmStatus = alarmInstruction.Status;
                if(alarmStatus == AlarmStatus.ALERT)
                {
                    alarmText.Text = TK.Points.PointPastAlertThreshold.Translate();
                    alarmIcon.SetImageResource(Resource.Mipmap.return_yellow_triangle);
                }
                else if(alarmStatus == AlarmStatus.DANGER)
                {
                    alarmText.Text = TK.Points.PointPastDangerThreshold.Translate();
                    alarmIcon.SetImageResource(Resource.Mipmap.return_red_triangle);
                }
                else
                {
                    alarmText.Text = string.Empty;
                    alarmIcon.SetImageDrawable(null);
                }
            }
            else
            {
                alarmText.Text = string.Empty;
                alarmIcon.SetImageDrawable(null);
            }
            // All instruction texts are shown one per line, whichever one set the alarm; an empty
            // list gives an empty string. The content description comes only from the leading
            // instruction.
            alarmInstructionText.Text = string.Join("\n", instructions.Select(i => i.Text));
            alarmInstructionText.ContentDescription = alarmInstruction?.AutomationId;
        }

        protected void ShowOptions(IEnumerable<XString> actions, Action<int> onSelectedIndex)
        {
            // XString labels are translated in their original order, so each position in the
            // dialog matches the same position in actions.
            Context.ShowOptionsDialogWithAction(actions.Select(x => x.Translate()).ToArray(), onSelectedIndex, "");
        }

        public void SetPointDescription(string pointDescription) => PointsActivity?.SetPointDescription(pointDescription);

        public void SetAlarmStatus(AlarmStatus alarmStatus)
        {
            
        }

        public void SetTextInputUnit(string unit)
        {
            
        }

        public void SetTextInputValue(string value)
        {
            
        }

        public void SetTextInputFocused()
        {
            
        }

        public void SetTextInputPlaceHolder(string placeholder)
        {
             
        }

        public void SetAssetImage(byte[] imageData, XYCoordinate coordinate)
        {
           
        }

        public void SetHasData(bool hasData)
        {
            
        }

    }
}
