/*
 * Lists device families, with Unknown as the default zero value.
 */
namespace BrilaNor.Core.ViewModels
{
    public enum DeviceFamily
    {
        Unknown,
        GreaseGun,
        QuickCollect1,
        QuickCollect2
    }
}
