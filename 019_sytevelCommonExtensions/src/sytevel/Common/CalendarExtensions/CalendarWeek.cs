namespace sytevel.Common.CalendarExtensions
{
    using System;

    /// <summary>
    /// CalendarWeek
    /// </summary>
    public sealed class CalendarWeek : IComparable<CalendarWeek>
    {
        /// <summary>
        /// Gets the year.
        /// </summary>
        /// <value>
        /// The year.
        /// </value>
        public int Year { get; }

        /// <summary>
        /// Gets the week.
        /// </summary>
        /// <value>
        /// The week.
        /// </value>
        public int Week { get; }

        /// <summary>
        /// Initializes a new instance of the <see cref="CalendarWeek"/> class.
        /// </summary>
        /// <param name="year">The year.</param>
        /// <param name="week">The week.</param>
        public CalendarWeek(int year, int week)
        {
            // No range check: any year and week are stored as given.
            Year = year;
            Week = week;
        }

        /// <summary>
        /// Returns a <see cref="System.String" /> that represents this instance.
        /// </summary>
        /// <returns>
        /// A <see cref="System.String" /> that represents this instance.
        /// </returns>
        public override string ToString()
        {
            // Pads the week to two digits, so year 2024 and week 7 give "2024.07". Weeks above 99
            // print in full. Invariant culture keeps the text the same on every machine.
            return string.Format(System.Globalization.CultureInfo.InvariantCulture, "{0}.{1:00}", Year, Week);
        }

        /// <summary>
        /// Determines whether the specified <see cref="object" />, is equal to this instance.
        /// </summary>
        /// <param name="obj">The <see cref="object" /> to compare with this instance.</param>
        /// <returns>
        ///   <c>true</c> if the specified <see cref="object" /> is equal to this instance; otherwise, <c>false</c>.
        /// </returns>
        public override bool Equals(object obj)
        {
            // Exact type match. The class is sealed, so this accepts only CalendarWeek instances.
            if (obj == null || !this.GetType().Equals(obj.GetType()))
            {
                return false;
            }

            // Routed through CompareTo so that equality, hashing and ordering stay consistent.
            return this.CompareTo((CalendarWeek)obj) == 0;
        }

        /// <summary>
        /// Returns a hash code for this instance.
        /// </summary>
        /// <returns>
        /// A hash code for this instance, suitable for use in hashing algorithms and data structures like a hash table.
        /// </returns>
        public override int GetHashCode()
        {
            // Equal weeks always hash alike, since equality compares exactly these two fields.
            // Year 2024, week 7 gives 202407. Weeks 0 to 99 of one year never collide.
            return (Year * 100) + Week;
        }

        /// <summary>
        /// Compares the current instance with another object of the same type and returns an integer that indicates whether the current instance precedes, follows, or occurs in the same position in the sort order as the other object.
        /// </summary>
        /// <param name="other">An object to compare with this instance.</param>
        /// <returns>
        /// A value that indicates the relative order of the objects being compared. The return value has these meanings: Value Meaning Less than zero This instance precedes <paramref name="other" /> in the sort order.  Zero This instance occurs in the same position in the sort order as <paramref name="other" />. Greater than zero This instance follows <paramref name="other" /> in the sort order.
        /// </returns>
        public int CompareTo(CalendarWeek other)
        {
            // Any instance sorts after null.
            if (ReferenceEquals(other, null))
            {
                return 1;
            }

            // Year decides first, so 2023 week 52 precedes 2024 week 1.
            var cmp = this.Year.CompareTo(other.Year);
            return cmp != 0 ? cmp : this.Week.CompareTo(other.Week);
        }

        #region Operators
        /// <summary>
        /// Implements the operator ==.
        /// </summary>
        /// <param name="cw1">The CW1.</param>
        /// <param name="cw2">The CW2.</param>
        /// <returns>
        /// The result of the operator.
        /// </returns>
        public static bool operator ==(CalendarWeek cw1, CalendarWeek cw2)
        {
            // Two nulls are equal. A null on the left equals only null.
            if (ReferenceEquals(cw1, null))
            {
                return ReferenceEquals(cw2, null);
            }

            // A null cw2 reaches CompareTo, which returns 1, so the result is false.
            return cw1.CompareTo(cw2) == 0;
        }

        /// <summary>
        /// Implements the operator !=.
        /// </summary>
        /// <param name="cw1">The CW1.</param>
        /// <param name="cw2">The CW2.</param>
        /// <returns>
        /// The result of the operator.
        /// </returns>
        public static bool operator !=(CalendarWeek cw1, CalendarWeek cw2)
        {
            // Mirrors operator == so that != is always its exact negation, null cases included.
            if (ReferenceEquals(cw1, null))
            {
                return !ReferenceEquals(cw2, null);
            }

            return cw1.CompareTo(cw2) != 0;
        }

        /// <summary>
        /// Implements the operator &lt;.
        /// </summary>
        /// <param name="cw1">The CW1.</param>
        /// <param name="cw2">The CW2.</param>
        /// <returns>
        /// The result of the operator.
        /// </returns>
        public static bool operator <(CalendarWeek cw1, CalendarWeek cw2)
        {
            // cw1 must not be null. A null cw2 counts as smaller than any week.
            return cw1.CompareTo(cw2) < 0;
        }

        /// <summary>
        /// Implements the operator &lt;=.
        /// </summary>
        /// <param name="cw1">The CW1.</param>
        /// <param name="cw2">The CW2.</param>
        /// <returns>
        /// The result of the operator.
        /// </returns>
        public static bool operator <=(CalendarWeek cw1, CalendarWeek cw2)
        {
            return cw1.CompareTo(cw2) <= 0;
        }

        /// <summary>
        /// Implements the operator &gt;.
        /// </summary>
        /// <param name="cw1">The CW1.</param>
        /// <param name="cw2">The CW2.</param>
        /// <returns>
        /// The result of the operator.
        /// </returns>
        public static bool operator >(CalendarWeek cw1, CalendarWeek cw2)
        {
            return cw1.CompareTo(cw2) > 0;
        }

        /// <summary>
        /// Implements the operator &gt;=.
        /// </summary>
        /// <param name="cw1">The CW1.</param>
        /// <param name="cw2">The CW2.</param>
        /// <returns>
        /// The result of the operator.
        /// </returns>
        public static bool operator >=(CalendarWeek cw1, CalendarWeek cw2)
        {
            return cw1.CompareTo(cw2) >= 0;
        }
        #endregion
    }
}
