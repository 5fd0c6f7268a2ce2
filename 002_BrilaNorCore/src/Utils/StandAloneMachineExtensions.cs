/*
 * Maps machine size groups and mount types to display strings from CSV. The None member and any
 * unnamed value both map to the unknown text.
 */
using BrilaNor.Core.Models;
using CSV = BrilaNor.Core.Utils.TK.CSV;

namespace BrilaNor.Core.Utils;
using StandAloneModeMachine = global::BrilaNor.Core.Models.StandAloneModeMachine;

public static class StandAloneMachineExtensions
{
    /// <summary>
    /// The discard arm covers values outside the named members, such as an integer cast to the
    /// enum. Without it, the switch expression would throw at runtime for such a value.
    /// </summary>
    public static XString DisplayName(this StandAloneModeMachine.MachineSizeGroup sizeGroup)
    {
        return
            sizeGroup switch
            {
                StandAloneModeMachine.MachineSizeGroup.MachineSizeGroupNone => CSV.MachineSizeUnknown,
                StandAloneModeMachine.MachineSizeGroup.MachineSizeGroupMedium => CSV.MachineSizeMedium,
                StandAloneModeMachine.MachineSizeGroup.MachineSizeGroupLarge => CSV.MachineSizeLarge,
                _ => CSV.MachineSizeUnknown
            };
    }

    /// <summary>
    /// As with size groups, the discard arm keeps unnamed mount values from throwing and returns
    /// the unknown text instead.
    /// </summary>
    public static XString DisplayName(this StandAloneModeMachine.MachineMountType mountType)
    {
        return
            mountType switch
            {
                StandAloneModeMachine.MachineMountType.MachineMountTypeNone => CSV.MachineMountTypeUnknown,
                StandAloneModeMachine.MachineMountType.MachineMountTypeRigid => CSV.MachineMountTypeRigid,
                StandAloneModeMachine.MachineMountType.MachineMountTypeFlexible => CSV.MachineMountTypeFlexible,
                _ => CSV.MachineMountTypeUnknown
            };
    }
}
