namespace SponsorPay {
	/// <summary>
	/// Log levels supported by the SponsorPay SDK.
	/// </summary>
	public enum SPLogLevel {
		/// <summary>
		/// Prints verbose logging messages.
		/// </summary>
		Verbose,
		/// <summary>
		/// Prints debug logging messages.
		/// </summary>
		Debug,
		/// <summary>
		/// Prints information logging messages.
		/// </summary>
		Info,
		/// <summary>
		/// Prints warn logging messages.
		/// </summary>
		Warn,
		/// <summary>
		/// Prints error logging messages.
		/// </summary>
		Error,
		/// <summary>
		/// Prints fatal logging messages.
		/// </summary>
		Fatal,
		/// <summary>
		/// Does not print any message.
		/// </summary>
		Off
	}
}
