// Stand-in for the small Java classes of the PlayClips media SDK (com.playclips.sdk.media.RequestInfo, com.playclips.sdk.stats.events.*,
// com.playclips.sdk.utils.EnumUtil), for the members PlayclipsSdkWrapper calls (not the SDK's code). The SDK itself is in PlayClipsSdk.cs.
using System.Globalization;

namespace UnityEngine
{
	internal enum PlayClipsQuality
	{
		High,
		Medium,
		Low
	}

	internal enum PlayClipsCleanType
	{
		All,
		Old
	}

	internal enum PlayClipsLoadCondition
	{
		AnyNetwork,
		WifiOnly
	}

	internal enum PlayClipsEnvironment
	{
		Production,
		Staging
	}

	[JavaClass("com.playclips.sdk.utils.EnumUtil")]
	internal static class PlayClipsEnumUtil
	{
		public static PlayClipsQuality getHighQuality()
		{
			return PlayClipsQuality.High;
		}

		public static PlayClipsQuality getMediumQuality()
		{
			return PlayClipsQuality.Medium;
		}

		public static PlayClipsQuality getLowQuality()
		{
			return PlayClipsQuality.Low;
		}

		public static PlayClipsCleanType getAllClean()
		{
			return PlayClipsCleanType.All;
		}

		public static PlayClipsCleanType getOldClean()
		{
			return PlayClipsCleanType.Old;
		}

		public static PlayClipsLoadCondition get3GLoad()
		{
			return PlayClipsLoadCondition.AnyNetwork;
		}

		public static PlayClipsLoadCondition getWifiLoad()
		{
			return PlayClipsLoadCondition.WifiOnly;
		}

		public static PlayClipsEnvironment getProductionEnvironment()
		{
			return PlayClipsEnvironment.Production;
		}

		public static PlayClipsEnvironment getStagingEnvironment()
		{
			return PlayClipsEnvironment.Staging;
		}
	}

	// What a request is for; the content of a channel does not depend on the rest.
	[JavaClass("com.playclips.sdk.media.RequestInfo")]
	internal sealed class PlayClipsRequestInfo
	{
		internal readonly string m_channel;

		public PlayClipsRequestInfo(string appId, string appVersion, string channel, string language, PlayClipsQuality quality)
		{
			m_channel = channel;
		}
	}

	// A statistics event, kept as TYPE|appId|appVersion[|channels|p1|p2] (channels joined by ',').
	internal abstract class PlayClipsStatsEvent
	{
		internal readonly string m_data;

		protected PlayClipsStatsEvent(string type, string appId, float appVersion, params string[] fields)
		{
			m_data = type + "|" + appId + "|" + appVersion.ToString(CultureInfo.InvariantCulture);
			foreach (string field in fields)
			{
				m_data += "|" + field;
			}
		}
	}

	[JavaClass("com.playclips.sdk.stats.events.Install")]
	internal sealed class PlayClipsInstall : PlayClipsStatsEvent
	{
		public PlayClipsInstall(string appId, float appVersion) : base("INSTALL", appId, appVersion)
		{
		}
	}

	[JavaClass("com.playclips.sdk.stats.events.Activation")]
	internal sealed class PlayClipsActivation : PlayClipsStatsEvent
	{
		public PlayClipsActivation(string appId, string[] channels, float appVersion, string p1, string p2)
			: base("ACTIVATION", appId, appVersion, string.Join(",", channels), p1, p2)
		{
		}
	}

	[JavaClass("com.playclips.sdk.stats.events.Session")]
	internal sealed class PlayClipsSession : PlayClipsStatsEvent
	{
		public PlayClipsSession(string appId, string[] channels, float appVersion) : base("SESSION", appId, appVersion, string.Join(",", channels))
		{
		}
	}
}
