/*
 * Pins two behaviours of Tarpan.Common. ConverToUAlphabetic turns underscores, spaces and NUL
 * characters into dots and throws on null. Location orders by start only, and HexLocation orders
 * by its single value.
 */
using System;
using System.Collections.Generic;
using Tarpan.Common;
using Xunit;

namespace BackEnd.Tests.TarpanCommon
{
    public class TarpanCommonTests
    {
        [Fact]
        public void ConverToUAlphabeticTurnsSeparatorsIntoDots()
        {
            Assert.Equal("a.b.c.", Tarpan.Common.Utils.ConverToUAlphabetic("a_b c\0"));
            Assert.Throws<NullReferenceException>(() => Tarpan.Common.Utils.ConverToUAlphabetic(null));
        }

        [Fact]
        public void LocationsSortByStartAlone()
        {
            var locations = new List<Location> { new Location(30, 1, 0), new Location(10, 9, 5), new Location(20, 2, 2) };
            locations.Sort();
            Assert.Equal(new long[] { 10, 20, 30 }, locations.ConvertAll(l => l.start));
            // Equal starts compare as 0 whatever the other two values are.
            Assert.Equal(0, new Location(5, 1, 1).CompareTo(new Location(5, 7, 9)));

            Assert.Equal(1, new HexLocation(8).CompareTo(new HexLocation(3)));
            Assert.Equal(-1, new HexLocation(3).CompareTo(new HexLocation(8)));
            Assert.Equal(0, new HexLocation(3).CompareTo(new HexLocation(3)));
            // Comparing with anything other than a HexLocation throws InvalidCastException.
            Assert.Throws<InvalidCastException>(() => new HexLocation(3).CompareTo("x"));
        }
    }
}
