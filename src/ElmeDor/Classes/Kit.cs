namespace ElmeDor.Classes
{
    /// <summary>
    /// A named, versioned kit of devices and additional items.
    /// </summary>
    public class Kit
    {
        public string ID { get; set; }
        public string KitTitle { get; set; }
        public string KitVersion { get; set; }
    }
}
