using GARTARO.FirmwareUpdater.Interfaces;

namespace GARTARO.FirmwareUpdater.UpdateProcess
{
    /// <summary>
    /// Holds one component's target plus the mutable state (Progress, Skip, UpdateAttempts,
    /// LastUpdateResult) that UpdateEngine changes under its lock.
    /// </summary>
    internal class UpdateListItem
    {
        private readonly string m_componentName;
        private readonly string m_componentVersion;
        private readonly string m_componentBinary;
        private readonly string m_alert;
        private readonly bool m_hasAlert;
        private bool m_isFirmwarePackageUpload;

        /// <summary>
        /// Flag to identify if update attempt succeed
        /// This is used only for TC35xx devices
        /// </summary>
        public bool LastUpdateResult { get; set; }

        /// <summary>
        /// Constructor for super-pack
        /// </summary>
        /// <param name="componentName"></param>
        /// <param name="binary"></param>
        /// <param name="componentVersion"></param>
        /// <param name="isFirmwarePackageUpload"></param>
        /// <param name="isFirmwareSuperPackageUpload"></param>
        public UpdateListItem( string componentName, string binary, string componentVersion, bool isFirmwarePackageUpload, bool isFirmwareSuperPackageUpload) 
        {
            // HasAlert stays false and Alert stays null for package items.
            Skip = false;
            // Incremented by UpdateEngine.ItemUpdated; nothing here caps it.
            UpdateAttempts = 0;
            Progress = 0;
            LastUpdateResult = false;
            m_componentName = componentName;
            m_componentVersion = componentVersion;
            m_componentBinary = binary;
            m_isFirmwarePackageUpload = isFirmwarePackageUpload;
        }

        /// <summary>
        /// Constructor given a firmware component and the device to update
        /// </summary>
        /// <param name="component">The firmware component</param>
        /// <param name="device">The device the component is updated in</param>
        public UpdateListItem(IFirmwareComponent component, IDeviceItem device)
        {
            // m_isFirmwarePackageUpload stays false here, so the engine compares versions per
            // component for these items.
            Skip = false;
            UpdateAttempts = 0;
            Progress = 0;
            LastUpdateResult = false;
            m_componentName = component.Name;
            // Version and binary are resolved for this device once, at construction. An empty
            // version makes UpdateEngine skip the version-match check and mark the item Skip after
            // a successful update.
            m_componentVersion = component.GetVersion(device);
            m_componentBinary = component.GetCompatibleBinary(device);
            m_hasAlert = component.HasAlert;
            m_alert = component.AlertMessage;            
        }

        /// <summary>
        /// Skipping an item from the update list
        /// if this is set to true the component will be skipped when
        /// updating
        /// </summary>
        public bool Skip { get; set; }

        /// <summary>
        /// The number of attempts it has been tried to update the component
        /// </summary>
        public int UpdateAttempts { get; set; }

        /// <summary>
        /// The optional alert associated with this component
        /// </summary>
        public string Alert
        {
            get
            {
                return m_alert;
            }
        }

        /// <summary>
        /// Flag to identify if component has alert
        /// </summary>
        public bool HasAlert
        {
            get
            {
                return m_hasAlert;
            }
        }

        /// <summary>
        /// The name of the component to be updated
        /// </summary>
        public string ComponentName
        {
            get
            {
                return m_componentName;
            }
        }

        /// <summary>
        /// The component version to which the device has to updated to
        /// </summary>
        public string ComponentTargetVersion
        {
            get
            {
                return m_componentVersion;
            }
        }

        /// <summary>
        /// The binary that is used to update the given component
        /// </summary>
        public string Binary
        {
            get
            {
                return m_componentBinary;
            }
        }

        /// <summary>
        /// The progress of this component update, a value from 0 to 100
        /// If value is 100, item does not need to be updated
        /// </summary>
        public int Progress { get; set; }

        /// <summary>
        /// Flag to identify that item is a package update.
        /// </summary>
        public bool IsFirmwarePackageUpload
        {
            get
            {
                return m_isFirmwarePackageUpload;
            }
        }
    }
}
