namespace JALVOLIO.Cello6 {
	/// <summary>
	/// What frequency of index message is sent via gsm and gprs
	/// </summary>
	public enum C6_DataSendPeriod {
		/// <summary>
		/// Do not send any index messages
		/// </summary>
		Never = 0x00,
		/// <summary>
		/// Send a message every 7 days
		/// </summary>
		SevenDay = 0x01,
		/// <summary>
		/// Send a message every day
		/// </summary>
		Daily = 0x02,
		/// <summary>
		/// Send a message once a week at the set day
		/// </summary>
		Weekly = 0x04,
		/// <summary>
		/// Send a message once a month on the set day
		/// </summary>
		Monthly = 0x06,
		/// <summary>
		/// Send an index message every four hours.
		/// </summary>
		FourHourly = 0x07
	}
	/// <summary>
	/// Numbered from 1 for Sunday, unlike System.DayOfWeek, which starts Sunday at 0.
	/// </summary>
	public enum C6_DayOfWeek {
		Sunday = 1,
		Monday,
		Tuesday,
		Wednesday,
		Thursday,
		Friday,
		Saturday
	}
}
