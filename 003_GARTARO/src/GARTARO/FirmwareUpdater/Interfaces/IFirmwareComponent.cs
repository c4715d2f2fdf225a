namespace GARTARO.FirmwareUpdater.Interfaces
{
    /// <summary>
    /// One named component of a firmware set, with the binary and version that fit a device.
    /// </summary>
    internal interface IFirmwareComponent
    {
        string Name { get; }

        string AlertMessage { get; }

        bool HasAlert { get; }

        string GetCompatibleBinary(IDeviceItem device);

        string GetVersion(IDeviceItem device);
    }
}
