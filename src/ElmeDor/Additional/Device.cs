/*
 * Plain property container for a device; CanvasDraw reads Sysname, Manufacturer, Model and Power
 * from it. Sizes and the power text are kept as strings alongside the numeric Power.
 */
using System.Collections.Generic;

namespace ElmeDor.Additional
{
    public class Device
    {
        public string Manufacturer { get; set; }
        public string Model { get; set; }
        public string Sysname { get; set; }
        public string INs { get; set; }
        public string OUTs { get; set; }
        public double Power { get; set; }
        public string PowerString { get; set; }
        public string SoftOptions { get; set; }
        public List<string> SoftOptionsList { get; set; }
        public string BlockForm { get; set; }
        public string HardOptions { get; set; }
        public List<string> HardOptionsList { get; set; }
        public string FullName { get; set; }
        public string BlockName { get; set; }
        public string User { get; set; }
        public string Location { get; set; }
        public string IP { get; set; }
        public string Comment { get; set; }
        public string Width { get; set; }
        public string Height { get; set; }
        public string Depth { get; set; }
        /// <summary>
        /// Only Location and IP start as empty strings; every other string or list property stays
        /// null until set.
        /// </summary>
        public Device()
        {
            Location = ""; IP = "";
        }
    }
}
