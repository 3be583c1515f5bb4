namespace ElmeDor.Classes
{
    /// <summary>
    /// A kit row of an equipment list: the kit as "title version", and its quantity.
    /// </summary>
    public class KitQuantity
    {
        public string Kit { get; set; }
        public string Quantity { get; set; }
    }
}
