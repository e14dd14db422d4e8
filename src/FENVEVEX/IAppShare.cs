/*
 * Abstract sharing base: Share receives its text directly, while the parameterless ShareWithImage
 * relies on state such as the Text, ImageName and Image properties set before the call.
 */
using UnityEngine;

namespace FENVEVEX
{
	public abstract class IAppShare
	{
		private Texture2D image;
		private string text;
		private string imageName;

		public abstract void Share(string shareText);

		public abstract void ShareWithImage();

		public string Text
		{
			get { return text; }
			set { text = value; }
		}

		public string ImageName
		{
			get { return imageName; }
			set { imageName = value; }
		}

		public Texture2D Image
		{
			get { return image; }
			set { image = value; }
		}


	}
}
