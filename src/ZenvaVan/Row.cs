/*
 * Row pairs a manufacturer with a model; the comparer counts two rows equal when both strings
 * match exactly, hashing them by XOR.
 */
using System.Collections.Generic;

namespace ZenvaVan
{
    public class Row
    {
        public string Manufacturer { get; set; }
        public string Model { get; set; }

        public Row() { }
    }

    public class EqualityComparer : IEqualityComparer<Row>
    {
        public bool Equals(Row x, Row y)
        { 
            // Null rows or properties throw here.
            return x.Manufacturer.Equals(y.Manufacturer) && x.Model.Equals(y.Model);
        }

        public int GetHashCode(Row x)
        {
            return x.Manufacturer.GetHashCode() ^ x.Model.GetHashCode();
        }
    }
}
