/*
 * Popup that shows when the last cloud save happened and lets the player upload or download it.
 * While enabled, it listens to NativeApiManager's cloud-data event to keep the date label current.
 * Each button first checks internet access, then shows a loader whose id is held in
 * m_IdLoaderScreen, then checks cloud authentication before calling the upload or download. Every
 * branch of the click handlers ends by asking the popup to close, and closing hides any loader
 * still tracked.
 */
using System;
using System.Text;

using UnityEngine;
using FrimaEngine;

public class CloudSavePopup : MobsPopup
{

    public UILabel m_DateStaticLabel;
    public UILabel m_DateLabel;
    public UIButtonMob m_UploadButton;
    public UIButtonMob m_DownloadButton;
    public TintForAnimation m_TintForAnimation;
    /// <summary>
    /// Id of the loader this popup shows; -1 means none is tracked.
    /// </summary>
    private int m_IdLoaderScreen = -1;

    protected override void OnShowPopup(object a_Infos)
    {

    }

    /// <summary>
    /// Closing hides the tracked loader and never refuses.
    /// </summary>
    protected override bool AttemptToClosePopup()
    {
        HideLoader();
        return true;
    }

    /// <summary>
    /// Subscribes before asking for fresh metadata, so a change raised by RefreshMeta reaches
    /// OnCloudDataChanged. The label is also filled at once from the current data, and the tint is
    /// reset to fully transparent.
    /// </summary>
    protected virtual void OnEnable()
    {
        NativeApiManager.OnCloudDataChanged += OnCloudDataChanged;

        MonoSingleton<NativeApiManager>.Instance.RefreshMeta();
        RefreshLastUpdateLabel();

        m_TintForAnimation.m_Color = new Color(0, 0, 0, 0);
    }

    /// <summary>
    /// Unsubscribing here balances OnEnable, so the static event keeps no handler for a disabled
    /// popup.
    /// </summary>
    protected override void OnDisable()
    {
        NativeApiManager.OnCloudDataChanged -= OnCloudDataChanged;
        base.OnDisable();
        m_TintForAnimation.m_Color = new Color(0, 0, 0, 0);

    }

    void OnCloudDataChanged()
    {
        RefreshLastUpdateLabel();
    }

    /// <summary>
    /// An empty or null time string means no cloud save time is known, so the caption is hidden and
    /// download is disabled; the upload button is not touched.
    /// </summary>
    void RefreshLastUpdateLabel()
    {
        string timeAgo = MonoSingleton<NativeApiManager>.Instance.GetLastSaveTimeString();

        m_DateLabel.text = timeAgo;

        bool displayDateElements = !string.IsNullOrEmpty(timeAgo);

        m_DateStaticLabel.gameObject.SetActive(displayDateElements);
        m_DownloadButton.isEnabled = displayDateElements;
    }

    /// <summary>
    /// Without internet, no loader is created and the player only gets the cloud-internet message.
    /// With internet, the loader is shown first and the authentication check runs in ShowLoader's
    /// callback.
    /// </summary>
    public void OnUploadToCloudClick()
    {
        if (MonoSingleton<ServerManager>.Instance.InternetAvailable)
        {
            ShowLoader(() =>
            {
                if (MonoSingleton<NativeApiManager>.Instance.IsAuthenticatedForCloud)
                {
                    MonoSingleton<NativeApiManager>.Instance.UploadCloudSave();
                    TryClosePopup();
                }
                else
                {
                    // The failure path hides every loader before showing the login-required
                    // message, then closes the popup.
                    MonoSingleton<MainManager>.Instance.HideAllLoading();
                    MonoSingleton<PopupManagerMobs>.Instance.ShowGenericOkPopup(
                        MonoSingleton<LocManager>.Instance.GetString(LocData.SECTION_POPUP, "POPUP_ERROR_TITLE"),
                        MonoSingleton<LocManager>.Instance.GetString(LocData.SECTION_POPUP, "POPUP_LOGIN_REQUIREMENT_CLOUD"),
                        MonoSingleton<LocManager>.Instance.GetString(LocData.SECTION_POPUP, "POPUP_OK"),
                        null, null);
                    TryClosePopup();
                }
            });
        }
        else
        {
            MonoSingleton<MainManager>.Instance.HideAllLoading();
            MonoSingleton<PopupManagerMobs>.Instance.ShowGenericOkPopup(
                MonoSingleton<LocManager>.Instance.GetString(LocData.SECTION_POPUP, "POPUP_CLOUD_TITLE"),
                MonoSingleton<LocManager>.Instance.GetString(LocData.SECTION_POPUP, "POPUP_INTERNET_REQUIREMENT_FOR_CLOUD"),
                MonoSingleton<LocManager>.Instance.GetString(LocData.SECTION_POPUP, "POPUP_OK"),
                null, null);
            TryClosePopup();
        }
    }

    /// <summary>
    /// On success it uploads; otherwise it still uploads if already authenticated. It shows the
    /// login message only when neither holds, and that last branch leaves the popup open.
    /// </summary>
    void OnReconnectUpload(bool aWorked)
    {
        if (aWorked)
        {
            MonoSingleton<NativeApiManager>.Instance.UploadCloudSave();
            TryClosePopup();
        }
        else
        {
            if (MonoSingleton<NativeApiManager>.Instance.IsAuthenticatedForCloud)
            {
                MonoSingleton<NativeApiManager>.Instance.UploadCloudSave();
                TryClosePopup();
            }
            else
            {
                MonoSingleton<MainManager>.Instance.HideAllLoading();
                MonoSingleton<PopupManagerMobs>.Instance.ShowGenericOkPopup(
                    MonoSingleton<LocManager>.Instance.GetString(LocData.SECTION_POPUP, "POPUP_ERROR_TITLE"),
                    MonoSingleton<LocManager>.Instance.GetString(LocData.SECTION_POPUP, "POPUP_LOGIN_REQUIREMENT_CLOUD"),
                    MonoSingleton<LocManager>.Instance.GetString(LocData.SECTION_POPUP, "POPUP_OK"),
                    null, null);
            }
        }
    }
    /// <summary>
    /// Mirrors OnUploadToCloudClick step for step, calling DownloadCloudSave instead.
    /// </summary>
    public void OnDownloadFromCloudClick()
    {
        if (MonoSingleton<ServerManager>.Instance.InternetAvailable)
        {
            ShowLoader(() =>
            {
                if (MonoSingleton<NativeApiManager>.Instance.IsAuthenticatedForCloud)
                {
                    MonoSingleton<NativeApiManager>.Instance.DownloadCloudSave();
                    TryClosePopup();
                }
                else
                {
                    MonoSingleton<MainManager>.Instance.HideAllLoading();
                    MonoSingleton<PopupManagerMobs>.Instance.ShowGenericOkPopup(
                        MonoSingleton<LocManager>.Instance.GetString(LocData.SECTION_POPUP, "POPUP_ERROR_TITLE"),
                        MonoSingleton<LocManager>.Instance.GetString(LocData.SECTION_POPUP, "POPUP_LOGIN_REQUIREMENT_CLOUD"),
                        MonoSingleton<LocManager>.Instance.GetString(LocData.SECTION_POPUP, "POPUP_OK"),
                        null, null);
                    TryClosePopup();
                }
            });
        }
        else
        {
            MonoSingleton<MainManager>.Instance.HideAllLoading();
            MonoSingleton<PopupManagerMobs>.Instance.ShowGenericOkPopup(
                MonoSingleton<LocManager>.Instance.GetString(LocData.SECTION_POPUP, "POPUP_CLOUD_TITLE"),
                MonoSingleton<LocManager>.Instance.GetString(LocData.SECTION_POPUP, "POPUP_INTERNET_REQUIREMENT_FOR_CLOUD"),
                MonoSingleton<LocManager>.Instance.GetString(LocData.SECTION_POPUP, "POPUP_OK"),
                null, null);
            TryClosePopup();
        }
    }

    /// <summary>
    /// Same decision as OnReconnectUpload, ending in DownloadCloudSave.
    /// </summary>
    void OnReconnectDownload(bool aWorked)
    {
        if (aWorked)
        {
            MonoSingleton<NativeApiManager>.Instance.DownloadCloudSave();
            TryClosePopup();
        }
        else
        {
            if (MonoSingleton<NativeApiManager>.Instance.IsAuthenticatedForCloud)
            {
                MonoSingleton<NativeApiManager>.Instance.DownloadCloudSave();
                TryClosePopup();
            }
            else
            {
                MonoSingleton<MainManager>.Instance.HideAllLoading();
                MonoSingleton<PopupManagerMobs>.Instance.ShowGenericOkPopup(
                    MonoSingleton<LocManager>.Instance.GetString(LocData.SECTION_POPUP, "POPUP_ERROR_TITLE"),
                    MonoSingleton<LocManager>.Instance.GetString(LocData.SECTION_POPUP, "POPUP_LOGIN_REQUIREMENT_CLOUD"),
                    MonoSingleton<LocManager>.Instance.GetString(LocData.SECTION_POPUP, "POPUP_OK"),
                    null, null);
            }
        }
    }

    public void OnCloseButtonClick()
    {
        TryClosePopup();
    }

    /// <summary>
    /// Returns true only when a tracked loader was hidden. The id resets to -1, so a second call
    /// does nothing.
    /// </summary>
    private bool HideLoader()
    {
        if (m_IdLoaderScreen >= 0)
        {
            MonoSingleton<MainManager>.Instance.HideLoading(m_IdLoaderScreen);
            m_IdLoaderScreen = -1;
            return true;
        }
        return false;
    }

    /// <summary>
    /// The new loader is requested before the old tracked one is hidden. Its id is stored only
    /// after HideLoader, which would otherwise hide the new loader. The callback runs once the id
    /// is set.
    /// </summary>
    private void ShowLoader(Action aCallBack)
    {
        var idLoader = MonoSingleton<MainManager>.Instance.ShowLoading();
        HideLoader();
        m_IdLoaderScreen = idLoader;
        FunctionUtil.SafeInvoke(aCallBack);
    }
}
