using System;
using System.ComponentModel;
using System.Windows.Forms;

namespace NationalInstruments.TestStand.Profiler
{
	//============================================================================
	// ProfilerBaseControl
	//============================================================================

	/// <summary>
	/// Class to serve as a common base for all profiler controls.
	/// </summary>
    [DesignTimeVisible(false)]
    internal class ProfilerBaseControl : UserControl
	{
		/// <summary>
        /// The Component that this control is connected to.
		/// </summary>
		ProfilerComponent mProfilerComponent;

		/// <summary>
        /// The Component that this control is connected to.
		/// </summary>
        public ProfilerComponent ProfilerComponent
		{
			get { return mProfilerComponent; }
		}

		/// <summary>
        /// Call this method to connect the control to the specified Component.
		/// </summary>
		/// <param name="ProfilerComponent">Component to connect to.</param>
        public void Connect(ProfilerComponent ProfilerComponent)
		{
            // Stored before notifying, so an OnNotifyConnect override can already reach
            // ProfilerComponent, EventAnalyzer and GuardAgainstReentrancy through this control.
            mProfilerComponent = ProfilerComponent;

            OnNotifyConnect(ProfilerComponent);
		}

		/// <summary>
        /// Called when Connect() is called.  Override this method to perform any control-specific initialization.
		/// </summary>
		/// <param name="ProfilerComponent">Referenced to the Component passed to Connect().</param>
        protected virtual void OnNotifyConnect(ProfilerComponent ProfilerComponent) {}

        /// <summary>
        /// Analyzer data model for the current data.
        /// </summary>
        public EventAnalyzer EventAnalyzer
        {
            get
            {
                // Null until Connect is called. The component also sets its EventAnalyzer to null
                // when disposed, so callers must handle null here.
                if (ProfilerComponent != null)
                {
                    return ProfilerComponent.EventAnalyzer;
                }
                return null;
            }
        }

        /// <summary>
        /// Whether we're in the midst of the current data changing so any event handlers should ignore events until the data change is complete to avoid handling the events multiple times.
        /// </summary>
        public bool GuardAgainstReentrancy
        {
            get
            {
                // False while no component is connected, so an unconnected control never
                // suppresses its own handlers.
                return ProfilerComponent != null && ProfilerComponent.GuardAgainstReentrancy;
            }
        }

        public IControlMenuItemFunctionality IEditMenu;

        /// <summary>
        /// The help topic associated with this control.  The derived class overrides this to provide a control-specific ID.
        /// </summary>
        public virtual Int32 HelpTopicId
        {
            get
            {
                // -1 means this control has no help topic of its own.
                return -1;
            }
        }
    } // class ProfilerBaseControl
} // namespace NationalInstruments.TestStand.Profiler
