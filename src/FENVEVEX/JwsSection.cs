namespace FENVEVEX
{
	/// <summary>
	/// The dot-separated parts of a JWS token (header, payload, signature), asked from the Android
	/// bridge by index.
	/// </summary>
	public enum JwsSection
	{
		First,
		Second,
		Third
	}
}
