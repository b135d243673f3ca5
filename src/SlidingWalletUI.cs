/*
 * Adds nothing to WalletUI; all of its behaviour is inherited.
 */
using UnityEngine;

public class SlidingWalletUI : WalletUI
{
}
