namespace GARTARO.FirmwareUpdater.Interfaces
{
    /// <summary>
    /// Kind of the component a device is updating: nothing, a single firmware component, or the
    /// whole firmware package.
    /// </summary>
    internal enum UpdatingComponentType
    {
        None,
        FirmwareComponent,
        FirmwarePackage
    }
}
