/*
 * On Start, instantiates the currency container prefab and parents it under this object while
 * keeping its world position. When no prefab is assigned, it falls back to a fixed resource id.
 */
using FrimaEngine;
using UnityEngine;

public class ShowCurrencyContainer : MonoBehaviour
{
    public RData m_CurrencyContainerPrefab;
    CurrencyContainer m_CurrencyContainer;

    // Use this for initialization
	void Start ()
	{
	    if (RData.IsNullOrEmpty(m_CurrencyContainerPrefab))
        {
            m_CurrencyContainerPrefab = new RData("5f34235a053e63a40892f7eb354a1a2b");
        }

	    m_CurrencyContainer = ((GameObject)Instantiate(m_CurrencyContainerPrefab.target)).GetComponent <CurrencyContainer> ();
	    m_CurrencyContainer.transform.SetParent(this.transform, true);
	}
	
	// Update is called once per frame
	void Update ()
	{
	
	}
}
