/*
 * Routes a node to one of five payload services resolved from the IoC container.
 */
using BrilaNor.Core.Presenters;
using BrilaNor.Core.TinyIoC;
using BrilaNor.Core.ViewHelpers;
using BrilaNor.Core.Models.SQLite;

namespace BrilaNor.Core.Utils
{
    public static class PayloadUtil
    {
        /// <summary>
        /// The payloads for all handled point types are reset, so that they are not holding old data,
        /// and then only the payload matching the given node is populated.
        /// </summary>
        public static void SetPayloadByPointType(MultiNode node)
        {
            // Resolved on every call, so whatever instances the container returns are the ones
            // cleared and filled.
            var vibrationPointPayload = CoreIocContainer.Resolve<IVibrationPointPayload>();
            var lubricationPointPayload = CoreIocContainer.Resolve<ILubricationPointPayload>();
            var multipleChoicePointPayload = CoreIocContainer.Resolve<IPointMultipleChoisePayload>();
            var singleChoicePointPayload = CoreIocContainer.Resolve<IPointSingleChoicePayload>();
            var numericPointPayload = CoreIocContainer.Resolve<INumericPointPayload>();
            
            // All five are cleared before the type checks. If a node matches no branch, it leaves
            // every payload empty.
            vibrationPointPayload.Clear();
            lubricationPointPayload.Clear();
            multipleChoicePointPayload.Clear();
            singleChoicePointPayload.Clear();
            numericPointPayload.Clear();

            // The order of the checks decides ties. Measurement locations, quick-collect and
            // signature measurements go to the vibration payload before the point type or
            // measurement type is looked at.
            if (node is MeasurementLocation || node.IsQuickCollectMeasurement || node.IsSignatureMeasurement())
            {
                vibrationPointPayload.Populate(node);
                return;
            }

            // A lubrication point is caught before its measurement type is checked, so it never
            // reaches the choice or numeric payloads.
            if (node.Node.PointType == PointType.LubricationPoint)
            {
                lubricationPointPayload.Populate(node);
                return;
            }

            if (node.Node.MeasurementType == MeasurementType.MultiChoice)
            {
                multipleChoicePointPayload.Populate(node);
                return;
            }
            
            if (node.Node.MeasurementType == MeasurementType.SingleChoice)
            {
                singleChoicePointPayload.Populate(node);
                return;
            }
            
            if (node.Node.MeasurementType == MeasurementType.Numeric)
            {
                numericPointPayload.Populate(node);
                return;
            }
        }
    }
}
