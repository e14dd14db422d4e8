namespace PlayClipsSDKNameSpace
{
    /// <summary>
    /// 미디어 다운로드 상태값
    /// </summary>
    public enum DownloadStatus
    {
        /// <summary>
        /// Values are explicit, so reordering the members does not change their numbers.
        /// </summary>
        ePending = 0,    // 미다운로드
        eDownloaded = 1,    // 다운로드 완료
        eError = 2,    // 다운로드 실패
        ePreviously_downloaded = 3,
    }
}
