/*
 * Upgrade screen content that adds nothing beyond its base class.
 */
using UnityEngine;

public class UpgradeScreenRemoveInterstitials : UpgradeScreenBaseContent {
}
