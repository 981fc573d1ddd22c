/*
 * Two position structs, one holding a start and one adding length and u_start. Both implement
 * IComparable by start alone, so sorting orders them by starting offset.
 */
using System;

namespace Tarpan.Common
{
    public struct HexLocation : IComparable
    {
        public long start;

        public HexLocation(long start)
        {
            this.start = start;
        }

        #region IComparable Members

        public int CompareTo(object obj)
        {
            // Unboxing throws if obj is null or not a HexLocation, so only same-type values can be
            // compared.
            HexLocation l = (HexLocation)obj;
            if ((start - l.start) > 0) return 1;
            else if ((start - l.start) == 0) return 0;
            else return -1;

        }

        #endregion
    }

    public struct Location : IComparable
    {
        public long start;
        public long length;
        public long u_start;

        public Location(long start, long length, long u_start)
        {
            this.start = start;
            this.length = length;
            this.u_start = u_start;
        }

        #region IComparable Members

        public int CompareTo(object obj)
        {
            Location l = (Location)obj;
            // length and u_start are ignored, so two Locations with equal start compare as 0 even
            // when those fields differ.
            if ((start - l.start) > 0) return 1;
            else if ((start - l.start) == 0) return 0;
            else return -1;

        }

        #endregion
    }
}
