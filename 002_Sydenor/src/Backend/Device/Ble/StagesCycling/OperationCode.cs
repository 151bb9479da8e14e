namespace Sydenor.Backend.Device.Ble.StagesCycling;

/// <summary>
/// Op code in byte 0 of a Stages control point message; 3 reads or sets the system weight.
/// </summary>
public enum OperationCode : byte
{
    GetSetWeight = 3
}
