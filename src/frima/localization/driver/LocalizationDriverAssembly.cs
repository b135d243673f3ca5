using frima.common.typeregistry;
using frima.localization.driver.messaging;

namespace frima.localization.driver
{
	/// <summary>
	/// Makes the localization types (LocalizationId...) known to the type registry, so that
	/// templates can hold them.
	/// </summary>
	public static class LocalizationDriverAssembly
	{
		public static void Initialize()
		{
			TypeRegistry.RegisterAssembly(typeof(LocalizationId).Assembly);
		}
	}
}
