/*
 * Turns a server article icon into a UI sprite name for currency bundles 1 to 5.
 */
using UnityEngine;

/// <summary>
/// Utility class to translate values which are not straight-forward on the server
/// </summary>
public class BackendValueMappings : FrimaEngine.UnityBehaviour
{
    public static string GetHCIcon(ServerArticleIcon aArticleIcon)
    {
        // This default is also the result for any icon value without a case, so an unknown icon
        // shows the bundle 1 sprite.
        string lHCIconString = "ico_bundle_01_UI";
        switch (aArticleIcon)
        {
            case ServerArticleIcon.CURRENCY_BUNDLE_1:
                lHCIconString = "ico_bundle_01_UI";
                break;
            case ServerArticleIcon.CURRENCY_BUNDLE_2:
                lHCIconString = "ico_bundle_02_UI";
                break;
            case ServerArticleIcon.CURRENCY_BUNDLE_3:
                lHCIconString = "ico_bundle_03_UI";
                break;
            case ServerArticleIcon.CURRENCY_BUNDLE_4:
                lHCIconString = "ico_bundle_04_UI";
                break;
            case ServerArticleIcon.CURRENCY_BUNDLE_5:
                lHCIconString = "ico_bundle_05_UI";
                break;
        }

        return lHCIconString;
    }

}
