namespace General
{
	/// <summary>
	/// Two values held together.
	/// </summary>
	public class Pair<T1, T2>
	{
		/// <summary>
		/// Both fields are public and can be reassigned after construction.
		/// </summary>
		public T1 first;
		public T2 second;

		public Pair(T1 aFirst, T2 aSecond)
		{
			first = aFirst;
			second = aSecond;
		}
	}
}
