// Stand-in for the SponsorPay (Fyber) Unity plugin's SponsorPayPluginMonoBehaviour: the object that owns
// the plugin and receives the ad service's answers, one frame after each request.
using SponsorPay;
using UnityEngine;

public class SponsorPayPluginMonoBehaviour : MonoBehaviour
{
	public static SponsorPayPlugin PluginInstance;

	SponsorPayPlugin m_plugin;

	void Awake()
	{
		m_plugin = new SponsorPayPlugin();
		PluginInstance = m_plugin;
	}

	void Update()
	{
		m_plugin.DeliverAnswers();
	}
}
