using System;
using System.Collections;
using UnityEngine;

namespace FENVEVEX
{
	/// <summary>
	/// Class responsible for open message box on native side.
	/// </summary>
	public abstract class IMessageBox
	{
		// Index of the button which was pressed
		protected int buttonIndex;
		// True if it is open
		protected bool waiting;
		// Index of the window currently shown
		protected static int currentWindow;
		// Static windows counter
		protected static int totalWindows = 0;

		// Delegate who is assigned to a method
		public delegate void IMessageCallBack();

		/// <summary>
		/// Used to open a message box with simple buttons
		/// </summary>
		/// <param name="title">Title.</param>
		/// <param name="body">Body.</param>
		/// <param name="acceptButtonLabel">Accept button label.</param>
		abstract public void Show(string title, string body, string acceptButtonLabel);

		/// <summary>
		/// Message box that triggers the respective method when the help button is pressed
		/// </summary>
		/// <param name="title">Title.</param>
		/// <param name="body">Body.</param>
		/// <param name="buttonsLabels">Buttons labels.</param>
		/// <param name="goName">Go name.</param>
		/// <param name="methodName">Method name.</param>
		abstract protected void Show(string title, string body, string[] buttonsLabels, string goName, string methodName);

		/// <summary>
		/// Show the specified title, body and buttonsLabels.
		/// </summary>
		/// <param name="title">Title.</param>
		/// <param name="body">Body.</param>
		/// <param name="buttonsLabels">Buttons labels.</param>
		public IEnumerator Show(string title, string body, string[] buttonsLabels)
		{
			// save a copy of the static window variable
			int localWindow = totalWindows;
			// increment the windows counter
			totalWindows++;

			while (localWindow != currentWindow)
			{
				yield return null;
			}
			waiting = true;
			// The native side sends the result to HYRoot.ButtonPressed, which calls the setter
			// below and clears waiting.
			Show(title, body, buttonsLabels, HYRoot.Instance.gameObject.name, "ButtonPressed");

			while (waiting)
			{
				yield return null; //wait until boutton pressed is true
			}
			//increment the current window list element
			currentWindow++;
		}

		/// <summary>
		/// Gets or sets the index of the button pressed.
		/// </summary>
		/// <value>The button pressed.</value>
		public int ButtonPressed
		{
			get { return buttonIndex; }
			set
			{
				buttonIndex = value;
				waiting = false;
			}
		}
	}
}
