// Stand-in for NGUI's BetterList: a list whose item count is the field-like size.
using System.Collections;
using System.Collections.Generic;

public class BetterList<T> : IEnumerable<T>
{
	private readonly List<T> m_Items = new List<T>();

	public int size
	{
		get { return m_Items.Count; }
	}

	public T this[int aIndex]
	{
		get { return m_Items[aIndex]; }
		set { m_Items[aIndex] = value; }
	}

	public void Add(T aItem)
	{
		m_Items.Add(aItem);
	}

	public bool Remove(T aItem)
	{
		return m_Items.Remove(aItem);
	}

	public IEnumerator<T> GetEnumerator()
	{
		return new List<T>(m_Items).GetEnumerator();
	}

	IEnumerator IEnumerable.GetEnumerator()
	{
		return GetEnumerator();
	}
}
