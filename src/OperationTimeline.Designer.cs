using NationalInstruments.TestStand.Interop.API;
using NationalInstruments.TestStand.Interop.UI;
using NationalInstruments.TestStand.TSUtils;
using NationalInstruments.TestStand.Utility;
using System.Drawing.Drawing2D;
using System.Drawing.Text;
using System.Windows.Forms;

namespace NationalInstruments.TestStand.Profiler
{
	#region class TimelineGraphControl

	abstract partial class TimelineGraphControl : ProfilerBaseControl
	{
		#region Controls

		private System.Windows.Forms.HScrollBar hScrollBar;
		private System.Windows.Forms.VScrollBar vScrollBar;

		/// <summary>
		/// This is the only child control that this control ever has.
		/// </summary>
		protected DrawingSurface drawingSurface;

		private System.ComponentModel.IContainer mComponents;

		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				if (mComponents != null)
				{
					mComponents.Dispose();
				}
			}
			base.Dispose(disposing);
		}

		private System.Windows.Forms.Timer autoScrollTimer;
		private System.ComponentModel.IContainer components;

		#endregion
	}
	#endregion
}
