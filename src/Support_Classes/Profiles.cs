namespace TorveDor.Support_Classes
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Xml.Serialization;
    using EngineComponents;

    /// <summary>
    /// A profile is a file of layers, NAME.xml in the profiles directory.
    /// </summary>
    public static class Profiles
    {
        public static string ProfilesDirectory = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Profiles");

        /// <summary>
        /// Replaces the layers with those of the profile.
        /// </summary>
        public static void Load(string directory, string name)
        {
            List<Layer> layers;
            using (var file = File.OpenRead(Path.Combine(directory, name + ".xml")))
            {
                layers = (List<Layer>)new XmlSerializer(typeof(List<Layer>)).Deserialize(file);
            }
            // The collection is refilled rather than replaced, because the layers list is bound to it.
            Layers.Collection.Clear();
            foreach (var layer in layers)
            {
                Layers.Collection.Add(layer);
            }
        }
    }
}
