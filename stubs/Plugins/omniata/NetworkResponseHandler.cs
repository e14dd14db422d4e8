// Stand-in for the omniata Unity SDK's NetworkResponseHandler (the shape src/SynoRo/ConfigDownloader.cs implements).
namespace omniata
{
	public interface NetworkResponseHandler
	{
		void OnSuccess(string content, string url, int durationInMillis);
		void OnError(string message, int responseCode, string url, int durationInMillis);
	}
}
