namespace DraveRix
{
    /// <summary>
    /// Messages the native side shows to the user. NativeUIPlugin.ShowMessage sends the integer
    /// value as text, so the order of the members is part of the native protocol.
    /// </summary>
    public enum UIMessage
    {
        RequestSceneConfig = 0,
        RequestSceneConfigSuccessed = 1,
        RequestSceneConfigFailedA = 2,
        ReqeustSceneConfigFailedB = 3,
        CantFindARContentA = 4,
        CantFindARContentB = 5,
        ARContentIsProcessing = 6,
        ARContentWithError = 7,
        ARContentIsUnpublished = 8,
        CantFindValidRes = 9,
        CantFindValidBundleRes = 10,
        CantFindValidVideoResA = 11,
        CantFindValidVideoResB = 12,
        CantFindValidVideoResC = 13,
        CantFindValidVideoResConfig = 14,
        DownloadResNetworkDown = 15,
        DownloadResFailedInCheckout = 16,
        InvalidAudioRes = 17,
        InvalidImageRes = 18,
        InvalidVideoRes = 19,
        InvalidBundleRes = 20,
        InvalidModelRes = 21,
        ShowTestContent = 22,
    }
}
