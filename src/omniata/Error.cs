/*
 * Error callback signature that passes a message string and an integer named ms.
 */
namespace omniata
{
	public delegate void ErrorHandler (string message, int ms);
}
