/*
 * Shows native iOS alerts. The one-button overload wraps its label in a one-element array with
 * count 1. The multi-button overload also passes a GameObject name and a method name for the
 * response.
 */
using System.Runtime.InteropServices;
using UnityEngine;

namespace FENVEVEX
{
	public class iOSMessageBox : IMessageBox
	{
		[DllImport("__Internal")]
		private static extern void _Show(string title, string body, string[] buttonsLabel, int arrayCount);
		
		[DllImport("__Internal")]
		private static extern void _ShowWithResponse(string title, string body, string[] buttonsLabel, int arrayCount,
													 string gameObject, string method);
		
		public iOSMessageBox() : base() { }

		public override void Show(string title, string body, string acceptButtonLabel)
		{
			_Show(title, body, new[] { acceptButtonLabel }, 1);
		}

		protected override void Show(string title, string body, string[] buttonsLabels, string goName, string methodName)
		{
			// The count is passed separately because a marshalled string array carries no length
			// on the native side. A null buttonsLabels throws here.
			_ShowWithResponse(title, body, buttonsLabels, buttonsLabels.Length, goName, methodName);
		}
	}
}
