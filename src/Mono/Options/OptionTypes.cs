/*
 * Declares a key-and-value option callback delegate and three value-requirement levels.
 */
namespace NationalInstruments.PackageBuilder.Mono.Options
{
	public delegate void OptionAction<TKey, TValue>(TKey key, TValue value);

	public enum OptionValueType
	{
		None,
		Optional,
		Required
	}
}
