/*
 * Conversion callbacks that turn an input into a value: one untyped and internal, one generic from
 * TJson to TValue.
 */
namespace LitJson
{
	internal delegate object ImporterFunc (object input);
	public delegate TValue ImporterFunc<TJson, TValue> (TJson input);
}
