using System.Collections.Generic;

namespace DAEIOBoard.BasicData
{
    /// <summary>
    /// A key and its display name, as held by the filter pickers and the filter value holders.
    /// Two items are equal when both the key and the name are equal.
    /// </summary>
    public class BDItem<T>
    {
        public T Sys { get; set; }

        public string Name { get; set; }

        public override bool Equals(object obj)
        {
            if (obj is not BDItem<T> other)
                return false;

            return EqualityComparer<T>.Default.Equals(Sys, other.Sys) && string.Equals(Name, other.Name);
        }

        public override int GetHashCode()
        {
            return System.HashCode.Combine(Sys, Name);
        }
    }

    /// <summary>A row that a picker shows by its key and name.</summary>
    public interface IBasicData
    {
        int Sys { get; }

        string Name { get; }
    }
}
