namespace GARTARO.FirmwareUpdater.Interfaces
{
    /// <summary>
    /// Describes a component to be updated
    /// </summary>
    internal struct UpdatingComponent
    {
        /// <summary>
        /// The name of the component
        /// </summary>
        public readonly string Name;

        /// <summary>
        /// Component type
        /// </summary>
        public readonly UpdatingComponentType Type;

        /// <summary>
        /// Creates an updating component given its name and type
        /// </summary>
        /// <param name="name">The component name</param>
        /// <param name="type">The component type</param>
        public UpdatingComponent(string name, UpdatingComponentType type)
        {
            // A null name becomes empty, so constructed instances always have a non-null Name.
            // default(UpdatingComponent) still has a null Name.
            Name = name ?? string.Empty;
            Type = type;
        }
    }
}
