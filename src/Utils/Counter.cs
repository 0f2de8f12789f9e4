/*
 * Holds an integer that Add and Sub change by one and GetValue reads, each under a lock.
 */
using System;

namespace Branevan.Utils
{
	public class Counter : IDisposable
	{
		/// <summary>
		/// The lock object is static, so all Counter instances share it and block one another.
		/// </summary>
		static Object CounterLock = new Object();
		int counter;

		public Counter()
		{

		}

		public Counter(int startAt)
		{
			counter = startAt;
		}

		public void Add()
		{
			lock (CounterLock)
			{
				counter++;
			}
		}

		public void Sub()
		{
			lock (CounterLock)
			{
				counter--;
			}
		}

		public int GetValue()
		{
			int value = 0;
			lock (CounterLock)
			{
				value = counter;
			}

			return value;
		}

		protected virtual void Dispose(bool disposing)
		{
		}

		public void Dispose()
		{
			this.Dispose(true);
			GC.SuppressFinalize(this);
		}
	}
}
