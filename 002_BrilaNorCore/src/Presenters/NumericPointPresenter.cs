/*
 * Presents one numeric measurement point with a text field and, depending on the node's
 * visualization type, a circular or a level gauge. Init resolves the payload and services, loads
 * the latest stored measurement and then configures the gauge. Navigation stays blocked until that
 * finishes, and again while the field is being edited or a value is being saved. Values arrive
 * either as typed text or from a gauge touch. Typed text is parsed and range-checked, and empty
 * text deletes the measurement. A gauge touch is saved directly. Saving computes the alarm status,
 * stores the measurement, reloads the latest one and refreshes the view and the gauge.
 */
using BrilaNor.Core.Gauges;
using BrilaNor.Core.Models;
using BrilaNor.Core.Models.Enums;
using BrilaNor.Core.Models.SQLite;
using BrilaNor.Core.Services.Alarm;
using BrilaNor.Core.Services.Measurements;
using BrilaNor.Core.TinyIoC;
using BrilaNor.Core.Utils;
using System;
using System.Globalization;
using System.Threading.Tasks;

namespace BrilaNor.Core.Presenters
{
    public class NumericPointPresenter : NodePresenter
    {
        private readonly INumericPointView view;
        private readonly CoreCircularGauge circularGauge;
        private readonly CoreLevelGauge levelGauge;
        /// <summary>
        /// Gauge bounds copied in CheckGauges, 0 and 100 when the node gives none; they are used
        /// for range checks and as the fallback gauge position.
        /// </summary>
        private double gaugeMinValue;
        private double gaugeMaxValue;
        /// <summary>
        /// Latest stored measurement; null when none exists or after the empty-input path has
        /// deleted it.
        /// </summary>
        private INumericValueMeasurement measurement;
        private AlarmThreshold thresholds;
        /// <summary>
        /// Last alarm status shown, seeded from the stored measurement, so UpdateAlarmStatus calls
        /// the view only when the status changes.
        /// </summary>
        private AlarmStatus currentAlarmStatus;
        private IMeasurementService measurementService;
        /// <summary>
        /// Record which gauge CheckGauges set up, so SetIsEditing re-enables input only on that
        /// gauge.
        /// </summary>
        private bool circularGaugeEnabled;
        private bool levelGaugeEnabled;
        private bool isInitialized;
        private bool isEditing;
        private bool isSaving;

        public NumericPointPresenter(INumericPointView view, CoreCircularGauge circularGauge, CoreLevelGauge levelGauge) : base(view)
        {
            this.view = view;
            this.circularGauge = circularGauge;
            this.levelGauge = levelGauge;
        }

        public async Task Init()
        {
            view.AllowNavigation(false);
            var payload = CoreIocContainer.Resolve<INumericPointPayload>();
            measurementService = CoreIocContainer.Resolve<IMeasurementService>();
            node = payload.MultiNode;
            InitView();
            view.SetTextInputPlaceHolder(node.Node.Unit);
            view.SetAutomationId("NumericPoint.text_field_value", "NumericPoint.image_alarm");
            // Must run before CheckGauges, which reads measurement to place the gauge at the
            // stored value.
            await CheckForMeasurement();
            await CheckGauges();
            await LoadAdditionalFiles();
            isInitialized = true;
            UpdateNavigationAllowed();
        }

        public override void Dispose()
        {
            base.Dispose();
            circularGauge.Dispose();
            levelGauge.Dispose();
        }

        /// <summary>
        /// While the text field is being edited, navigation is blocked and gauge input is off;
        /// ending the edit re-enables input only on a gauge that CheckGauges enabled.
        /// </summary>
        public void SetIsEditing(bool isEditing)
        {
            this.isEditing = isEditing;
            UpdateNavigationAllowed();
            levelGauge.InputEnabled = !isEditing && levelGaugeEnabled;
            circularGauge.InputEnabled = !isEditing && circularGaugeEnabled;
        }

        private void SetIsSaving(bool isSaving)
        {
            this.isSaving = isSaving;
            UpdateNavigationAllowed();
        }

        private void UpdateNavigationAllowed()
        {
            // Navigation is allowed only once Init has finished and no edit or save is in
            // progress.
            view.AllowNavigation(!isEditing && !isSaving && isInitialized);
        }
        
        private async Task SetNumericValue(double value)
        {
            SetIsSaving(true);
            try
            {
                // no change
                if (measurement != null && value == measurement.Value)
                {
                    // Returning here still runs the finally block, so the saving flag is cleared.
                    return;
                }
            
                // update measurement
                var alarmStatus = await AlarmService.CalculateAlarmStatus(node.Node.Id, RouteId!.Id, value);
                await measurementService.SetNumericMeasurement(node.Node.Id, RouteId!.Id, value, node.Node.Unit, alarmStatus);
                measurement = await LatestMeasurement();
            
                // update alarm status
                view.SetAlarmStatus(measurement.MeasurementAlarmStatus);

                // update gauge
                view.SetTextInputValue(value.ToString());
                // For a gauge touch the gauge already sits at this value, and UpdateGaugeValue
                // skips the assignment.
                UpdateGaugeValue(value);
            }
            finally
            {
                SetIsSaving(false);
            }
        }

        private async Task SetNumericValueFromString(string value)
        {
            SetIsSaving(true);
            try
            {
                // Empty text clears the point: the latest measurement is deleted, the gauge
                // returns to the node's minimum and the alarm shows NO_DATA.
                if (string.IsNullOrEmpty(value))
                {
                    await DeleteLatestMeasurement();
                    SetGaugeMinValue();
                    view.SetAlarmStatus(AlarmStatus.NO_DATA);
                    return;
                }

                // Both checks run before the decision, and result is 0 when parsing fails. With
                // bounds 0 and 100, "150" parses but is out of range, while "abc" does not parse.
                // Either way an alert is shown and the text and gauge go back to the stored value.
                // When nothing is stored, the text is emptied and the gauge is set to the minimum.
                var validDecimal = TryGetValidNumber(value, out var result);
                var outOfRange = IsOutOfRange(result);
                if (!validDecimal || outOfRange)
                {
                    view.OnShowInvalidValueAlert(TK.Points.ValueOutOfRange);
                    var previousValue = measurement != null ? measurement.Value.ToString() : "";
                    view.SetTextInputValue(previousValue);
                    UpdateGaugeValue(measurement?.Value ?? gaugeMinValue);
                    return;
                }

                // save value
                await SetNumericValue(result);
            }
            finally
            {
                SetIsSaving(false);
            }
        }

        private async Task DeleteLatestMeasurement()
        {
            if (measurement == null)
            {
                return;
            }

            // measurement is cleared only when the delete reports success; otherwise it stays, and
            // the next save compares against it.
            if (await MeasurementService.DeleteDataForMeasurement(measurement.Id))
            {
                measurement = null;
            }
        }

        private bool IsOutOfRange(double value)
        {
            // Without a visualization type there are no bounds, so every parsed number is
            // accepted.
            if (!node.Node.VisualizationType.HasValue)
            {
                return false;
            }
            
            // Bounds are inclusive: with 0 and 100, 100 passes and 100.5 fails.
            return value < gaugeMinValue || value > gaugeMaxValue;
        }

        /// <summary>
        /// Only a leading sign and a decimal point are allowed, so thousands separators, exponents
        /// and surrounding spaces make parsing fail. With a comma as the current decimal separator,
        /// "1,5" gives 1.5 on the first try. In a culture where '.' is the group separator, "1.5"
        /// fails the first try and then gives 1.5 under the invariant culture.
        /// </summary>
        private static bool TryGetValidNumber(string text, out double result)
        {
            // Try current culture first (e.g., tr-TR)
            if (double.TryParse(text, NumberStyles.AllowLeadingSign | NumberStyles.AllowDecimalPoint, CultureInfo.CurrentCulture, out result))
            {
                return true;
            }

            // Fallback: try invariant culture (e.g., '.' as decimal separator)
            if (double.TryParse(text, NumberStyles.AllowLeadingSign | NumberStyles.AllowDecimalPoint, CultureInfo.InvariantCulture, out result))
            {
                return true;
            }
            
            result = 0;
            return false;
        }

        private void SetGaugeMinValue()
        {
            // Sets the gauge straight to the node's minimum; any other visualization type leaves
            // both gauges untouched.
            switch (node.Node.VisualizationType)
            {
                case VisualizationType.CircularGauge:
                    circularGauge.GaugeValue = node.Node.VisualizationMinValue;
                    break;
                case VisualizationType.LevelGauge:
                    levelGauge.GaugeValue = node.Node.VisualizationMinValue;
                    break;
            }
        }

        private void UpdateGaugeValue(double value)
        {
            switch (node.Node.VisualizationType)
            {
                case VisualizationType.CircularGauge:
                    // Skips the assignment when the gauge already shows this value.
                    if (circularGauge.GaugeValue == value) return;
                    circularGauge.GaugeValue = value;
                    break;
                case VisualizationType.LevelGauge:
                    if (levelGauge.GaugeValue == value) return;
                    levelGauge.GaugeValue = value;
                    break;
            }
        }

        private async Task CheckGauges()
        {
            // Loaded before the switch so both gauge branches and UpdateAlarmStatus can use it.
            thresholds = await AlarmService.GetAlarmThreshold(node.Node.Id, RouteId!.Id);
            // Without thresholds the gauge is still set up, only without alarm bands.

            switch (node.Node.VisualizationType)
            {
                case VisualizationType.CircularGauge:
                    circularGauge.MinValue = gaugeMinValue = node.Node.VisualizationMinValue ?? 0;
                    circularGauge.MaxValue = gaugeMaxValue = node.Node.VisualizationMaxValue ?? 100;
                    if (measurement != null)
                    {
                        circularGauge.GaugeValue = measurement.Value;
                    }
                    // Alarm bands are attached only when thresholds exist and FromAlarm() reports
                    // IsSet.
                    if (thresholds != null && thresholds.FromAlarm().IsSet())
                    {
                        circularGauge.AlarmThreshold = thresholds;
                    }
                    // This callback only mirrors the value into the text field and the alarm
                    // status and saves nothing; saving happens in OnGaugeTouchCompleted through
                    // SetNumericValue.
                    circularGauge.OnGaugeValueUpdated = value =>
                    {
                        view.SetTextInputValue(value.ToString());
                        UpdateAlarmStatus(value);
                    };
                    circularGauge.OnGaugeTouchCompleted = async value => await SetNumericValue(value);
                    circularGauge.InputEnabled = true;
                    circularGaugeEnabled = true;
                    // Invoked only when the gauge has this action attached.
                    circularGauge.InvalidateSurfaceAction?.Invoke();
                    view.OnShowCircularGauge();
                    break;
                case VisualizationType.LevelGauge:
                    // Same setup as the circular branch, applied to the level gauge.
                    levelGauge.MinValue = gaugeMinValue = node.Node.VisualizationMinValue ?? 0;
                    levelGauge.MaxValue = gaugeMaxValue = node.Node.VisualizationMaxValue ?? 100;
                    if (measurement != null)
                    {
                        levelGauge.GaugeValue = measurement.Value;
                    }
                    if (thresholds != null && thresholds.FromAlarm().IsSet())
                    {
                        levelGauge.AlarmThreshold = thresholds;
                    }
                    levelGauge.OnGaugeValueUpdated = value =>
                    {
                        view.SetTextInputValue(value.ToString());
                        UpdateAlarmStatus(value);
                    };
                    levelGauge.OnGaugeTouchCompleted = async value => await SetNumericValue(value);
                    levelGauge.InputEnabled = true;
                    levelGaugeEnabled = true;
                    levelGauge.InvalidateSurfaceAction?.Invoke();
                    view.OnShowLevelGauge();
                    break;
            }
        }

        public async Task OnNumericInput(string stringValue)
        {
            await SetNumericValueFromString(stringValue);
        }

        private void UpdateAlarmStatus(double value)
        {
            // Without thresholds the alarm status is not updated from gauge movement.
            if (thresholds == null)
            {
                return;
            }
            
            var alarmStatus = AlarmStatusUtils.GetAlarmStatus(thresholds, value);
            if (alarmStatus != currentAlarmStatus)
            {
                currentAlarmStatus = alarmStatus;
                view.SetAlarmStatus(currentAlarmStatus);
            }
        }

        private async Task CheckForMeasurement()
        {
            // When data is reported but the latest measurement comes back null, the view is left
            // unchanged.
            if (await MeasurementRepository.HasMeasurementForPoint(node, RouteId.Id))
            {
                measurement = await LatestMeasurement();
                if (measurement != null)
                {
                    currentAlarmStatus = measurement.MeasurementAlarmStatus;
                    view.SetAlarmStatus(currentAlarmStatus);
                    view.SetTextInputValue(measurement.Value.ToString());
                }
            }
            else
            {
                view.SetAlarmStatus(AlarmStatus.NO_DATA);
            }
        }

        private Task<INumericValueMeasurement> LatestMeasurement()
        {
            return MeasurementService.GetLatestMeasurementByPointId<INumericValueMeasurement>(node.Node.Id, RouteId.Id);
        }
    }
}
