using System;
using System.Globalization;

namespace Model.Data
{
	/// <summary>
	/// A local date-time plus an integer hour offset, with a separate null flag.
	/// </summary>
	public class DateTimeDS : IComparable
	{
		/// <summary>
		/// Round-trip format used by ForSave and the string constructor; both must keep the same
		/// pattern.
		/// </summary>
		private const string saveFormat_ = "dd/MM/yyyy HH:mm:ss:fff";
		private const string GMT_ = "GMT";

		private int timezone_;
		private DateTime dateTime_;
		private bool isNull_;

		public DateTimeDS(int year, int month, int day, int hour, int minute, int second, int millisecond, int timezone)
		{
			CreateDateTime(new DateTimeContainer(year, month, day, hour, minute, second, millisecond, timezone));
		}

		public DateTimeDS(DateTimeContainer time)
		{
			CreateDateTime(time);
		}

		private void CreateDateTime(DateTimeContainer time)
		{
			// A nonzero isNull flag marks a null value, which holds 1/1/0001 and prints as an
			// empty string.
			if (time.isNull == 0)
			{
				isNull_ = false;
				this.dateTime_ = new DateTime(time.year, time.month, time.day, time.hour, time.minute, time.second, time.millisecond);
			}
			else
			{
				this.isNull_ = true;
				this.dateTime_ = new DateTime(1, 1, 1, 0, 0, 0, 0);
			}

			// The offset is kept even for a null value.
			this.timezone_ = time.timezone;
		}

		/// <summary>
		/// Parses the ForSave form, e.g. "05/01/2009 09:30:02:000 GMT+3" gives offset 3 and the
		/// date before the space.
		/// </summary>
		public DateTimeDS(string stringRepresent)
		{
			isNull_ = false;
			string dateTimePart = stringRepresent;
			if (stringRepresent.IndexOf(GMT_) != -1)
			{
				// The -1 drops the single space that TimezoneString puts before "GMT"; text that
				// starts with "GMT" leaves an empty date part.
				dateTimePart = stringRepresent.Substring(0, Math.Max(0, stringRepresent.IndexOf(GMT_) - 1));
				string timePart = stringRepresent.Substring(stringRepresent.IndexOf(GMT_) + GMT_.Length);
				this.timezone_ = Convert.ToInt32(timePart);
			}
			DateTimeFormatInfo newInfo = (DateTimeFormatInfo)DateTimeFormatInfo.InvariantInfo.Clone();
			newInfo.FullDateTimePattern = saveFormat_;
			// An empty date part (an empty input or one starting with "GMT") yields a null value
			// instead of a parse error.
			if (dateTimePart != string.Empty)
			{
				this.dateTime_ = DateTime.ParseExact(dateTimePart, saveFormat_, newInfo);
			}
			else
			{
				isNull_ = true;
			}
		}

		public DateTime InternalDateTime
		{
			get { return this.dateTime_; }
		}

		public DateTimeContainer DateTimeContainer
		{
			get
			{
				DateTimeContainer temp = new DateTimeContainer(
					this.dateTime_.Year,
					this.dateTime_.Month,
					this.dateTime_.Day,
					this.dateTime_.Hour,
					this.dateTime_.Minute,
					this.dateTime_.Second,
					this.dateTime_.Millisecond,
					this.timezone_);
				// The null flag goes with it, so a DateTimeDS built from the container is null too.
				temp.isNull = isNull_ ? 1 : 0;
				return temp;
			}
		}

		public int Timezone
		{
			get { return this.timezone_; }
			set { this.timezone_ = value; }
		}

		/// <summary>
		/// Adds " GMT+n" or " GMT-n" to the formatted date; a zero offset adds nothing.
		/// </summary>
		public override string ToString()
		{
			if (isNull_)
			{
				return string.Empty;
			}
			else
			{
				return this.dateTime_.ToString() + TimezoneString();
			}
		}
		/// <param name="format">Formats:
		/// d - 5/1/2009
		/// D - Monday, January 5, 2009
		/// f - Monday, January 5, 2009 9:30 AM
		/// F - Monday, January 5, 2009 9:30:02 AM
		/// g - 5/1/2009 9:30 AM
		/// G - 5/1/2009 9:30:02 AM
		/// M, m - January 05
		/// R, r - Mon, 05 Jan 2009 09:30:02 GMT
		/// s - 2009-01-05T09:30:02
		/// t - 9:30 AM
		/// T - 9:30:02 AM
		/// u - 2009-01-05 09:30:02Z
		/// U - Monday, January 4, 2009 4:30:02 PM
		/// y, Y - January, 2009</param>
		///  http://msdn.microsoft.com/en-us/library/zdtaw1bw.aspx
		public virtual string ToString(string format)
		{
			if (isNull_)
			{
				return string.Empty;
			}
			else
			{
				return this.dateTime_.ToString(format) + TimezoneString();
			}
		}

		public virtual string ToString(IFormatProvider provider)
		{
			if (isNull_)
			{
				return string.Empty;
			}
			else
			{
				return this.dateTime_.ToString(provider) + TimezoneString();
			}
		}
		public virtual string ToString(string format, IFormatProvider provider)
		{
			if (isNull_)
			{
				return string.Empty;
			}
			else
			{
				return this.dateTime_.ToString(format, provider) + TimezoneString();
			}
		}
		/// <summary>
		/// Uses the invariant culture so saved text parses back the same on any machine locale.
		/// </summary>
		public string ForSave()
		{
			DateTimeFormatInfo newInfo = (DateTimeFormatInfo)DateTimeFormatInfo.InvariantInfo.Clone();
			newInfo.FullDateTimePattern = saveFormat_;
			return this.ToString(saveFormat_, newInfo);
		}

		private string TimezoneString()
		{
			string result = string.Empty;
			if (timezone_ != 0)
			{
				// Negative offsets already carry their minus sign; only positive ones need "+"
				// added.
				if (timezone_ <= 0)
					result = " " + GMT_ + this.timezone_.ToString();
				else
					result = " " + GMT_ + "+" + this.timezone_.ToString();
			}

			return result;

		}

		/// <summary>
		/// Both sides are compared in UTC (the time less its GMT offset), e.g. 12:00 at +3 sorts
		/// before 10:00 at 0. The ticks are compared, so a null value (1/1/0001) with an offset
		/// compares too. A non-DateTimeDS argument compares as equal.
		/// </summary>
		public int CompareTo(object obj)
		{
			DateTimeDS tmp = obj as DateTimeDS;
			if (tmp != null)
			{
				return (this.dateTime_.Ticks - this.timezone_ * TimeSpan.TicksPerHour).CompareTo(tmp.dateTime_.Ticks - tmp.timezone_ * TimeSpan.TicksPerHour);
			}
			else
			{
				return 0;
			}
		}
	}

	/// <summary>
	/// Flat, field-by-field structure used to pass date parts with an offset and null flag.
	/// </summary>
	public struct DateTimeContainer
	{
		public int year, month, day;
		public int hour, minute, second, millisecond;
		public int timezone;
		public int isNull;

		public DateTimeContainer(int year, int month, int day,
			int hour, int minute, int second, int millisecond,
			int timezone)
		{
			this.year = year;
			this.month = month;
			this.day = day;

			this.hour = hour;
			this.minute = minute;
			this.second = second;
			this.millisecond = millisecond;

			this.timezone = timezone;

			// Values built through this constructor are never null; isNull must be set afterwards
			// to mark one.
			this.isNull = 0;
		}
	}
}
