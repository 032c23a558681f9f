namespace TorveDor.EngineComponents
{
    using System.Collections.ObjectModel;

    /// <summary>
    /// Contains a collection of any number of Layers.
    /// </summary>
    public static class Layers
    {
        /// <summary>
        /// Any number of layers.
        /// </summary>
        public static ObservableCollection<Layer> Collection = new ObservableCollection<Layer>();

    }
}
