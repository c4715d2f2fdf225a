namespace GARTARO.FirmwareUpdater.Interfaces
{
    internal struct LanguageComponent
    {
        /// <summary>
        /// Component name 
        /// </summary>
        public readonly string Name;

        /// <summary>
        /// Component version  (major:minor:local)
        /// </summary>
        public readonly string Version;

        /// <summary>
        /// Flag to check if language component is valid
        /// </summary>
        public readonly bool IsValid;

        /// <summary>
        /// Constructor given name and version
        /// </summary>
        /// <param name="name"></param>
        /// <param name="version"></param>
        public LanguageComponent(string name, string version)
        {
            Name = name;
            Version = version;
            // Valid only when both the name and the version are non-empty. A default
            // LanguageComponent has null fields and IsValid false.
            IsValid = !string.IsNullOrEmpty(name) && !string.IsNullOrEmpty(version);
        }
    }
}
