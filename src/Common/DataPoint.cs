using System;
using System.Collections.Generic;
using System.Linq;

namespace CaldeDor.Dataspace
{
    /// <summary>
    /// A record as a set of coordinates, one value a dimension. Dimension names match ignoring
    /// case, and an absent dimension reads as null.
    /// </summary>
    public class DataPoint
    {
        private readonly Dictionary<string, object> values = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);

        public object this[string dimension]
        {
            get
            {
                object value;
                return values.TryGetValue(dimension, out value) ? value : null;
            }
            set { values[dimension] = value; }
        }

        public IEnumerable<Coordinate> Coordinates
        {
            get { return values.Select(v => new Coordinate(v.Key, v.Value)).ToList(); }
        }
    }

    public class Coordinate
    {
        public Coordinate(string dimension, object value)
        {
            Dimension = dimension;
            Value = value;
        }

        public string Dimension { get; private set; }
        public object Value { get; private set; }
    }
}
