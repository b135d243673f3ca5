/*
 * An abstract wallet mode that adds no members to WalletMode.
 */
using FrimaEngine;
using UnityEngine;

public abstract class CurrencyWalletMode : WalletMode
{
    
}
