using UnityEngine;

namespace FENVEVEX
{
	public abstract class IPerformance
	{
		protected bool postProcessActive = true;

		protected abstract void ConfigFrameRate();

		protected abstract void ConfigPostProcess();
		/// <summary>
		/// Its use in project for image effects with post preocess in mind, the developer should make check and able(e.g. 'Main Camera')
		/// or disable this feature (e.g. 'Option' and 'Flip Flob' boolean check).
		/// </summary>
		/// <value><c>true</c> if this instance is postprocess active; otherwise for low performance, <c>false</c>.</value>
		public bool PostprocessActive { get { return postProcessActive; } }

		/// <summary>
		/// The frame rate is set up before post processing; subclasses may set postProcessActive in
		/// ConfigPostProcess.
		/// </summary>
		public void Init()
		{
			ConfigFrameRate();
			ConfigPostProcess();
		}
	}
}
