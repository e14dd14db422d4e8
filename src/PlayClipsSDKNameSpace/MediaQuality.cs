/*
 * Three media quality levels, ordered from high at zero to low at two.
 */
namespace PlayClipsSDKNameSpace
{
    /// <summary>
    /// (기본 eHighQualityType)
    /// </summary>
    public enum MediaQuality
    {
        eHighQualityType = 0, //640
        eMediumQualityType = 1, //480
        eLowQualityType = 2, //360
    }
}
