/*
 * Success callback signature that passes response text and an integer named ms.
 */
namespace omniata
{
	public delegate void SuccessHandler (string text, int ms);
}
