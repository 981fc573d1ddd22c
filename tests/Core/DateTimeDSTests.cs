/*
 * Checks DateTimeDS's save text, its empty and null cases, and comparison across time-zone
 * offsets.
 */
using System;
using Model.Data;
using Xunit;

namespace BackEnd.Tests.Core
{
    public class DateTimeDSTests
    {
        [Fact]
        public void SaveFormatRoundTripsWithOffset()
        {
            // The date text is read day first, so 05/01/2009 becomes 5 January.
            DateTimeDS parsed = new DateTimeDS("05/01/2009 09:30:02:123 GMT+3");
            Assert.Equal(3, parsed.Timezone);
            Assert.Equal(new DateTime(2009, 1, 5, 9, 30, 2, 123), parsed.InternalDateTime);
            Assert.Equal("05/01/2009 09:30:02:123 GMT+3", parsed.ForSave());

            DateTimeDS west = new DateTimeDS(2010, 12, 31, 23, 59, 58, 7, -5);
            // Milliseconds are padded to three digits, so 7 becomes 007, and a negative offset
            // prints as GMT-5.
            Assert.Equal("31/12/2010 23:59:58:007 GMT-5", west.ForSave());
            Assert.Equal(-5, new DateTimeDS(west.ForSave()).Timezone);
            // With an offset of 0, the save text carries no GMT suffix.
            Assert.Equal("01/02/2003 04:05:06:000", new DateTimeDS(2003, 2, 1, 4, 5, 6, 0, 0).ForSave());
        }

        [Fact]
        public void EmptyTextAndNullContainerAreNull()
        {
            Assert.Equal(string.Empty, new DateTimeDS("").ToString());
            DateTimeContainer empty = new DateTimeContainer(2001, 1, 1, 0, 0, 0, 0, 2);
            // Setting isNull to 1 makes the value null even though its date fields are filled.
            empty.isNull = 1;
            Assert.Equal(string.Empty, new DateTimeDS(empty).ToString("G"));
            Assert.Equal(string.Empty, new DateTimeDS(new DateTimeDS(empty).DateTimeContainer).ToString());
            // A null value (1/1/0001) with a positive offset sorts before any date.
            Assert.True(new DateTimeDS(empty).CompareTo(new DateTimeDS(2001, 1, 1, 0, 0, 0, 0, 2)) < 0);
        }

        [Fact]
        public void CompareNormalisesTheOffset()
        {
            DateTimeDS tenPlusTwo = new DateTimeDS(2009, 1, 5, 10, 0, 0, 0, 2);
            // 12:00 at +3 is 09:00 at +0, which is earlier than 10:00 at +0, so the result is
            // negative.
            Assert.True(new DateTimeDS(2009, 1, 5, 12, 0, 0, 0, 3).CompareTo(new DateTimeDS(2009, 1, 5, 10, 0, 0, 0, 0)) < 0);
            Assert.Equal(0, new DateTimeDS(2009, 1, 5, 8, 0, 0, 0, 0).CompareTo(tenPlusTwo));
            // Comparing against an object that is not a DateTimeDS returns 0 rather than throwing.
            Assert.Equal(0, tenPlusTwo.CompareTo("not a date"));
        }
    }
}
