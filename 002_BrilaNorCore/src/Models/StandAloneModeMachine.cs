/*
 * Collects a machine's size, mount, bore size and rotational speed and derives alarm thresholds
 * from them. Temperature limits are fixed in the constructor; SetMachineSize and SetMachineMount
 * recompute the velocity limits from a table, and SetBoreSize and SetRotationalSpeed recompute the
 * envelope limits from a formula. Each recomputation waits until both of its inputs are set, so
 * earlier thresholds stay until then. Assigning the public properties directly skips these
 * recomputations, so callers should use the Set methods to keep thresholds in step with the
 * inputs.
 */
using System;

namespace BrilaNor.Core.Models
{
    public class StandAloneModeMachine
    {
        public MachineSizeGroup MachineSize { get; set; }
        public MachineMountType MachineMount { get; set; }
        public string MachineID { get; set; }
        public string BearingDesignation { get; set; }
        public double? BoreSize { get; set; }
        public double? RotationalSpeed { get; set; }
        public AlarmRanges VelocityThresholds { get; set; }
        public AlarmRanges AccelerationEnvelopeThresholds { get; set; }
        public AlarmRanges TemperatureThresholds { get; set; }

        /// <summary>
        /// Temperature starts at danger 82 and alert 72; velocity and envelope start as empty
        /// ranges until their inputs are supplied.
        /// </summary>
        public StandAloneModeMachine()
        {
            MachineSize = MachineSizeGroup.MachineSizeGroupNone;
            MachineMount = MachineMountType.MachineMountTypeNone;
            TemperatureThresholds = new AlarmRanges { OuterHigh = ISOLevels.TemperatureDanger, InnerHigh = ISOLevels.TemperatureAlert };
            VelocityThresholds = new AlarmRanges();
            AccelerationEnvelopeThresholds = new AlarmRanges();
        }

        /// <summary>
        /// Velocity limits change only once both size and mount are set to values other than None.
        /// </summary>
        public void SetMachineSize(MachineSizeGroup sizeGroup)
        {
            MachineSize = sizeGroup;
            CalculateVelocityLevels();
        }

        public void SetMachineMount(MachineMountType mountType)
        {
            MachineMount = mountType;
            CalculateVelocityLevels();
        }

        /// <summary>
        /// Envelope limits change only once both bore size and rotational speed are set.
        /// </summary>
        public void SetBoreSize(double boreSize)
        {
            BoreSize = boreSize;
            CalculateGeLevels();
        }

        public void SetRotationalSpeed(double rotationalSpeed)
        {
            RotationalSpeed = rotationalSpeed;
            CalculateGeLevels();
        }

        /// <summary>
        /// Worked example for speed 1500 and bore 50: 2^0.43 is about 1.347 and 50^0.55 is about
        /// 8.60, so OuterHigh is about 4.39e-4 * 1500 * 8.60 = 5.67 and InnerHigh is about 1.47e-4
        /// * 1500 * 8.60 = 1.89. The outer limit is always 3.26 / 1.09, about 3 times, the inner
        /// one.
        /// </summary>
        private void CalculateGeLevels()
        {
            if(RotationalSpeed != null && BoreSize != null)
            {
                AlarmRanges ge = new AlarmRanges();
                double factor = Math.Pow(2, 0.43) * 3.26 * Math.Pow(10, -4);
                double temp = factor * RotationalSpeed.Value;
                if(temp != null)
                {
                    ge.OuterHigh = temp * Math.Pow(BoreSize.Value, 0.55);
                }
                
                factor = Math.Pow(2, 0.43) * 1.09 * Math.Pow(10, -4);
                temp = factor * RotationalSpeed.Value;
                if (temp != null)
                {
                    ge.InnerHigh = temp * Math.Pow(BoreSize.Value, 0.55);
                }

                // A new AlarmRanges replaces the old one, so code still holding the previous
                // instance keeps the old values.
                AccelerationEnvelopeThresholds = ge;
            }
        }

        private void CalculateVelocityLevels()
        {
            // For example, Medium with Flexible gives OuterHigh 7.1 and InnerHigh 4.5, and Large
            // with Rigid gives the same pair. If either input is None, the previous
            // VelocityThresholds stay unchanged.
            if(MachineSize != MachineSizeGroup.MachineSizeGroupNone && MachineMount != MachineMountType.MachineMountTypeNone)
            {
                switch (MachineSize)
                {
                    case MachineSizeGroup.MachineSizeGroupMedium:
                        switch (MachineMount)
                        {
                            case MachineMountType.MachineMountTypeRigid:
                                VelocityThresholds = new AlarmRanges { OuterHigh = ISOLevels.MediumRigidDanger, InnerHigh = ISOLevels.MediumRigidAlert };
                                break;
                            case MachineMountType.MachineMountTypeFlexible:
                                VelocityThresholds = new AlarmRanges { OuterHigh = ISOLevels.MediumFlexibleDanger, InnerHigh = ISOLevels.MediumFlexibleAlert };
                                break;
                            default:
                                break;
                        }
                        break;
                    case MachineSizeGroup.MachineSizeGroupLarge:
                        switch (MachineMount)
                        {
                            case MachineMountType.MachineMountTypeRigid:
                                VelocityThresholds = new AlarmRanges { OuterHigh = ISOLevels.LargeRigidDanger, InnerHigh = ISOLevels.LargeRigidAlert };
                                break;
                            case MachineMountType.MachineMountTypeFlexible:
                                VelocityThresholds = new AlarmRanges { OuterHigh = ISOLevels.LargeFlexibleDanger, InnerHigh = ISOLevels.LargeFlexibleAlert };
                                break;
                            default:
                                break;
                        }
                        break;
                }
            }
        }

        /// <summary>
        /// Each Danger value becomes OuterHigh and each Alert value becomes InnerHigh in the ranges
        /// built above.
        /// </summary>
        private static class ISOLevels
        {
            public const double LargeFlexibleAlert = 7.1;
            public const double LargeFlexibleDanger = 11.1;
            public const double LargeRigidAlert = 4.5;
            public const double LargeRigidDanger = 7.1;
            public const double MediumFlexibleAlert = 4.5;
            public const double MediumFlexibleDanger = 7.1;
            public const double MediumRigidAlert = 2.8;
            public const double MediumRigidDanger = 4.5;
            public const double TemperatureAlert = 72;
            public const double TemperatureDanger = 82;
        }

        /// <summary>
        /// None is the first member and so the default; velocity limits are not calculated while
        /// the mount is None.
        /// </summary>
        public enum MachineMountType
        {
            MachineMountTypeNone,
            MachineMountTypeRigid,
            MachineMountTypeFlexible
        }
        /// <summary>
        /// None is the first member and so the default; velocity limits are not calculated while
        /// the size is None.
        /// </summary>
        public enum MachineSizeGroup
        {
            MachineSizeGroupNone,
            MachineSizeGroupMedium,
            MachineSizeGroupLarge
        }
    }
}
