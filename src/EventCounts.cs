namespace NationalInstruments.TestStand.Profiler
{
	/// <summary>
	/// Number of events of each mechanism, plus those from the process model and those hidden for
	/// being too short.
	/// </summary>
	internal class EventCounts
	{
		public int Lock;
		public int AutoSchedule;
		public int BatchSynchronization;
		public int Notification;
		public int Queue;
		public int Rendezvous;
		public int Semaphore;
		public int Wait;
		public int StepTypeModule;
		public int StepModule;
		public int Step;
		public int UUT;
		public int Batch;
		public int Lot;
		public int Suspension;
		public int ProcessModel;
		public int TooShort;

		/// <summary>
		/// Custom events have no count of their own.
		/// </summary>
		public void IncrementBySource(MechanismFlags mechanism)
		{
			switch (mechanism)
			{
				case MechanismFlags.Lock: ++Lock; break;
				case MechanismFlags.AutoSchedule: ++AutoSchedule; break;
				case MechanismFlags.BatchSynchronization: ++BatchSynchronization; break;
				case MechanismFlags.Notification: ++Notification; break;
				case MechanismFlags.Queue: ++Queue; break;
				case MechanismFlags.Rendezvous: ++Rendezvous; break;
				case MechanismFlags.Semaphore: ++Semaphore; break;
				case MechanismFlags.Wait: ++Wait; break;
				case MechanismFlags.StepTypeModule: ++StepTypeModule; break;
				case MechanismFlags.StepModule: ++StepModule; break;
				case MechanismFlags.Step: ++Step; break;
				case MechanismFlags.UUT: ++UUT; break;
				case MechanismFlags.Batch: ++Batch; break;
				case MechanismFlags.Lot: ++Lot; break;
				case MechanismFlags.Suspension: ++Suspension; break;
			}
		}
	}
}
