namespace Priority_Queue
{
	public class FastPriorityQueueNode 
	{
		/// <summary>
		/// The Priority to insert this node at.  Must be set BEFORE adding a node to the queue (ideally in the node's constructor).
		/// Should not be manually edited once the node has been enqueued - use queue.UpdatePriority() instead.
		/// </summary>
		public double Priority { get; set; }
		/// <summary>
		/// Represents the order the node was inserted in.  Do not edit this.
		/// </summary>
		public long InsertionIndex { get; set; }
		/// <summary>
		/// Represents the current position in the queue.  Do not edit this.
		/// </summary>
		public int QueueIndex { get; set; }
	}
}
