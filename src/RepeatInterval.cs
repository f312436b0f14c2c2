namespace net.priririx.words {
	/// <summary>
	/// Constants for use in the platform's "repeat intervals" for recurring notifications.
	/// Intervals can be combined using bitwise operations.
	/// </summary>
	public enum RepeatInterval {

		/// <summary>
		/// Bits start at 1 &lt;&lt; 1 (2), so 0, the default, names no member.
		/// </summary>
		Era = 1 << 1,
		Year = 1 << 2,
		Month = 1 << 3,
		Day = 1 << 4,
		Hour = 1 << 5,
		Minute = 1 << 6,
		Second = 1 << 7,
		Week = 1 << 8,
		Weekday = 1 << 9,
		WeekdayOrdinal = 1 << 10,
		Quarter = 1 << 11
	}
}
