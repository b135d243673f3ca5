namespace frima.common.patterns
{
	/// <summary>
	/// The one instance of a plain class, made on first use.
	/// </summary>
	public static class Singleton<T> where T : class, new()
	{
		private static T s_Instance;

		public static T Instance
		{
			get { return s_Instance ?? (s_Instance = new T()); }
		}
	}
}
