namespace Sensor.Sensors.QuickCollect2;

/// <summary>
/// Associates a BLE service with the recommended characteristics for this project.
/// </summary>
/// <remarks>
/// The dictionary is required to keep an ordering of the recommended services.
///
/// All values are reserved for internal usage only.
/// </remarks>
public static class QuickCollect2GattMap
{
    /// <summary>
    /// Associates a BLE service with the recommended characteristics for this project.
    /// </summary>
    /// <remarks>
    /// The dictionary is required to keep an ordering of the recommended services.
    ///
    /// All values are reserved for internal usage only.
    /// </remarks>
    public static readonly Dictionary<Guid, List<Guid>> GattMap;

    /// <summary>
    ///  The QuickCollect service GUID.
    /// </summary>
    internal static readonly Guid QuickCollect2Service = new Guid("00000150-0000-3030-2E32-43515F464B53");

    /// <summary>
    /// The Diagnostics Characteristic of the QuickCollect 2 service
    /// </summary>
    internal static readonly Guid DiagnosticsCharacteristic = new Guid("01C00150-0000-3030-2E32-43515F464B53");

    /// <summary>
    /// The Command Characteristic of the QuickCollect 2 service
    /// </summary>
    internal static readonly Guid CommandCharacteristic = new Guid("02C00150-0000-3030-2E32-43515F464B53");

    /// <summary>
    /// The Data Transfer Characteristic of the QuickCollect 2 service
    /// </summary>
    internal static readonly Guid DataTransferCharacteristic = new Guid("03C00150-0000-3030-2E32-43515F464B53");

    /// <summary>
    /// The characteristic list order here is Diagnostics, Command, Data Transfer. Any code that
    /// reads this map relying on ordering depends on that sequence.
    /// </summary>
    static QuickCollect2GattMap()
    {
        // The map holds one service. All four identifiers share the suffix
        // "-0000-3030-2E32-43515F464B53". The characteristics differ from the service only in
        // their leading byte (01C0, 02C0, 03C0 versus 0000) and keep its "0150" tail, so new
        // entries should follow the same pattern.
        GattMap = new Dictionary<Guid, List<Guid>>
        {
            {
                QuickCollect2Service,
                new List<Guid> { DiagnosticsCharacteristic, CommandCharacteristic, DataTransferCharacteristic }
            }
        };
    }

}
