namespace ElmeDor.Classes
{
    /// <summary>
    /// A device's value for one parameter; ParameterForeign is the parameter's name.
    /// </summary>
    public class Parameter
    {
        public string Manufacturer { get; set; }
        public string Model { get; set; }
        public string Value { get; set; }
        public string ParameterForeign { get; set; }
    }
}
