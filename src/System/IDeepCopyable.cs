namespace System {
	/// <summary>
	/// Interface for deep (semi-automatic) copiable entities.
	/// </summary>
	public interface IDeepCopyable<T> {
		/// <summary>
		/// Returns a deep copy of the entity.
		/// </summary>
		T DeepCopy();
	}
}
