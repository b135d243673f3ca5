/*
 * Subclasses UIScrollList; its PoolModel override just returns the base coroutine.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;


public class UIScrollListMob : UIScrollList
{
    protected override IEnumerator PoolModel( )
    {
       return base.PoolModel();
    }

}
