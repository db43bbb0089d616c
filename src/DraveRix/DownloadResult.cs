namespace DraveRix
{
    /// <summary>
    /// Result of one file download. DownloadManager reports Sucessful or ResourceIncomplete and
    /// ResourceDownloader reads Success or FailInCheckout; each pair names one value.
    /// </summary>
    public enum DownloadResult
    {
        Success,
        NetworkError,
        FailInCheckout,

        Sucessful = Success,
        ResourceIncomplete = FailInCheckout
    }
}
