namespace GARTARO.FirmwareUpdater.Interfaces
{
    /// <summary>
    /// As a struct, default(InDeviceComponent) leaves m_isValid false. UpdateEngine.SetUpdateList
    /// relies on this to reject an unset package component.
    /// </summary>
    internal struct InDeviceComponent
    {
        #region Members

        private readonly string m_name;
        private readonly string m_version;
        private readonly string m_displayVersion;
        private readonly bool m_isValid;

        #endregion

        #region Properties

        /// <summary>
        /// Constructor given all parameters
        /// </summary>
        /// <param name="name">Comonent name</param>
        /// <param name="version">Component version</param>
        /// <param name="displayVersion">Components display version</param>
        public InDeviceComponent(string name, string version, string displayVersion)
        {
            m_name = name;
            m_version = version;
            m_displayVersion = displayVersion;
            // Any instance built through this constructor is valid even with a null or empty name
            // or version. That is why SetUpdateList checks ComponentName separately.
            m_isValid = true;
        }

        /// <summary>
        /// Flag to check if the component is valid
        /// </summary>
        public bool IsValid
        {
            get
            {
                return m_isValid;
            }
        }

        /// <summary>
        /// Component name.
        /// </summary>
        public string ComponentName
        {
            get
            {
                return m_name;
            }
        }

        /// <summary>
        /// Component version.
        /// </summary>
        public string ComponentVersion
        {
            get
            {
                return m_version;
            }
        }

        /// <summary>
        /// Component display version
        /// </summary>
        public string ComponentDisplayVersion
        {
            get
            {
                return m_displayVersion;
            }
        }        
        #endregion
    }
}
