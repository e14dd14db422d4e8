/*
 * Internal enum of five states covering array, object, property and value contexts.
 */
namespace LitJson
{
	internal enum Condition {
		InArray,
		InObject,
		NotAProperty,
		Property,
		Value
	}
}
