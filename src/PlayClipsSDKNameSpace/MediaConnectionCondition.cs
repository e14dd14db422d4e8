namespace PlayClipsSDKNameSpace
{
    /// <summary>
    /// 미디어파일 다운로드시 네트워크 환경 셋팅(기본 eAsyncConnectionCondition)
    /// </summary>
    public enum MediaConnectionCondition
    {
        /// <summary>
        /// Value 0 is the enum default, which agrees with the default named in the summary.
        /// </summary>
        eAsyncConnectionCondition = 0, // 모바일을 포함한 모든 네트워크 환경에서 비디오 파일 다운로드
        eAsyncOnlyWifiConnectionCondition = 1, // Wi-Fi 환경에서만 다운로드
    }
}
