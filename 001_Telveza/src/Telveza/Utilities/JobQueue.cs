using System;
using System.Collections.Generic;

namespace Telveza.Utilities {
    /// <summary>
    /// A job is a message that is sent somewhere.
    /// </summary>
    [Serializable]
    public abstract class Job {

        protected Job() : base() { }

    }

    /// <summary>
    /// Operates as a FIFO (first in, first out) queue, with support
    /// for adding objects to the front of the queue.
    /// </summary>
    [Serializable]
    public class JobQueue {

        /// <summary>
        /// A linked list gives constant-time add and remove at both ends, which AddFirst needs.
        /// </summary>
        private LinkedList<Job> daList;

        /// <summary>
        /// Constructs a new, empty JobQueue.
        /// </summary>
        public JobQueue() {
            daList = new LinkedList<Job>();
        }

        /// <summary>
        /// Clears the queue.
        /// </summary>
        public void Clear() {
            daList.Clear();
        }

        /// <summary>
        /// Add an object to the front of the Queue.
        /// </summary>
        public void AddFirst(Job j) {
            daList.AddFirst(j);
        }

        /// <summary>
        /// Peek at the first item in the Queue.
        /// </summary>
        public Job PeekFirst() {
            LinkedListNode<Job> node = daList.First;
            // An empty queue gives null instead of throwing.
            if (node == null) return null;

            return node.Value;
        }

        /// <summary>
        /// Remove the value at the front of the queue.
        /// </summary>
        public void RemoveFirst() {
            // Throws on an empty queue; check Count or PeekFirst first.
            daList.RemoveFirst();
        }

        /// <summary>
        /// Add an object to the end of the queue.
        /// </summary>
        public void AddLast(Job j) {
            daList.AddLast(j);
        }

        /// <summary>
        /// Return how many items are in the queue.
        /// </summary>
        public int Count {
            get {
                return daList.Count;
            }
        }
    }
}
