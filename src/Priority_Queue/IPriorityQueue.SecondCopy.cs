using System.Collections.Generic;

namespace Priority_Queue
{
    /// <summary>
    /// Lower priority values come out first, ties in insertion order. Contains, Remove and
    /// UpdatePriority work on a node anywhere in the queue, not only the head. First reads the head
    /// without removing it.
    /// </summary>
    public interface IPriorityQueue<T> : IEnumerable<T>
    {
        /// <summary>
        /// Enqueue a node to the priority queue.  Lower values are placed in front. Ties are broken by first-in-first-out.
        /// See implementing class for details.
        /// </summary>
        void Enqueue(T node, double priority);

        /// <summary>
        /// Removes the head of the queue (node with minimum priority; ties are broken by order of insertion), and returns it.
        /// </summary>
        T Dequeue();

        /// <summary>
        /// Removes every node from the queue.
        /// </summary>
        void Clear();

        /// <summary>
        /// Returns whether the given node is in the queue.
        /// </summary>
        bool Contains(T node);

        /// <summary>
        /// Removes a node from the queue. The node does not need to be the head of the queue.  
        /// </summary>
        void Remove(T node);

        /// <summary>
        /// Call this method to change the priority of a node.  
        /// </summary>
        void UpdatePriority(T node, double priority);

        /// <summary>
        /// Returns the head of the queue, without removing it (use Dequeue() for that).
        /// </summary>
        T First { get; }

        /// <summary>
        /// Returns the number of nodes in the queue.
        /// </summary>
        int Count { get; }
    }
}
