/*
 * Shares through native iOS code. Share sends plain text. ShareWithImage sends the Text property
 * together with the path of ImageName inside Application.persistentDataPath.
 */
using System.Runtime.InteropServices;
using UnityEngine;

namespace FENVEVEX
{
	public class iOSShare : IAppShare
	{
		[DllImport("__Internal")]
		public static extern void _Share(string text);
		
		[DllImport("__Internal")]
		public static extern void _ShareWithImage(string text, string path);

		public iOSShare() : base() { }

		public override void Share(string shareText)
		{
			_Share(shareText);
		}

		public override void ShareWithImage()
		{
			var path = Application.persistentDataPath + "/" + ImageName;
			_ShareWithImage(Text, path);
		}
	}
}
