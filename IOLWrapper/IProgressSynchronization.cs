namespace IOLWrapper
{
	/// <summary>
	/// Both members are settable, so either side can write the cancel flag or the progress.
	/// </summary>
	public interface IProgressSynchronization
	{
		bool IsSynchronizationCanceled { get; set; }

		double SynchronizationProgress { get; set; }
	}
}
