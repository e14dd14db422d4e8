/*
 * Internal interface with a single parameterless notification method, OnConfigChanged, and no
 * return value.
 */
namespace FENVEVEX
{
	interface IConfigurable
	{
		void OnConfigChanged();
	}
}
