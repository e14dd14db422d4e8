namespace PlayClipsSDKNameSpace
{
    /// <summary>
    /// 다운로드 받아 둔 동영상 파일 삭제옵션
    /// </summary>
    public enum MediaCleanCondition
    {
        /// <summary>
        /// Being 0, this is also default(MediaCleanCondition), so an unset field selects it.
        /// </summary>
        eOldCleanCondition = 0, //SD카드 용량 및 저장 갯수등으로 판단하여 오래된 파일 제거
        eAllCleanCondition = 1, //수신한 모든 파일 제거
    }
}
