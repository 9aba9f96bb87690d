/*
 * Holds items in two stores and serves the top-priority store first: top-priority items leave
 * last-in-first-out from a stack, the others first-in-first-out from a queue. Enqueue picks the
 * store by its flag, Dequeue and Peek empty the stack before reading the queue, and Count and
 * Contains look at both stores.
 */
using System.Collections.Generic;
using System.Linq;

#pragma warning disable CA1000

namespace Quavilor.Collections.Generic
{
    public class DualQueue<T>
    {
        /// <summary>
        /// A stack, so the newest top-priority item is served first: Enqueue(a, true), Enqueue(b,
        /// true), Enqueue(c) dequeues b, then a, then c.
        /// </summary>
        private Stack<T> _topPriorityQueue = new Stack<T>();
        private Queue<T> _normalQueue = new Queue<T>();

        /// <summary>
        /// Adds an item to the <see cref="DualQueue{T}"/> queue.
        /// </summary>
        /// <param name="item">Current input element</param>
        public void Enqueue(T item, bool isTopPriority = false)
        {
            if (isTopPriority)
            {
                _topPriorityQueue.Push(item);
                return;
            }

            _normalQueue.Enqueue(item);
        }

        public T Dequeue()
        {
            if (_topPriorityQueue.Count > 0)
            {
                return _topPriorityQueue.Pop();
            }
            else if (_normalQueue.Count > 0)
            {
                return _normalQueue.Dequeue();
            }
            else
            {
                // An empty queue returns default(T) instead of throwing, so a null or zero result
                // looks the same as a stored default value.
                return default;
            }
        }

        public T Peek()
        {
            if (_topPriorityQueue.Count > 0)
            {
                return _topPriorityQueue.Peek();
            }
            else if (_normalQueue.Count > 0)
            {
                return _normalQueue.Peek();
            }
            else
            {
                return default;
            }
        }

        public void Clear()
        {
            _topPriorityQueue.Clear();
            _normalQueue.Clear();
        }

        public bool Contains(T item)
        {
            if (_topPriorityQueue.Count > 0 && _topPriorityQueue.Contains(item))
            {
                return true;
            }
            else if (_normalQueue.Contains(item))
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// The number of items in the <see cref="DualQueue{T}"/> queue.
        /// </summary>
        public int Count
        {
            get
            {
                return _topPriorityQueue.Count() + _normalQueue.Count();
            }
        }
    }
}
