/*
 * A hand-written integer sequence that StringResolver walks once while deriving its key. It yields
 * a fixed run of seven integers, two of which depend on a seed captured when enumeration starts.
 * The class serves as both the sequence and its single-pass cursor.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;

namespace PingJitter
{
	internal static class Enumerators
	{
		internal sealed class ValueIterator : IEnumerable<int>, IEnumerable, IEnumerator<int>, IDisposable, IEnumerator
		{
			/// <summary>
			/// Cursor position: 0 before the first value, 1 to 7 after each step, and -1 once
			/// finished. GetEnumerator reuses this instance only when the value is -2.
			/// </summary>
			private int state;

			private int current;

			private int initialThreadId;

			/// <summary>
			/// Seed as captured by GetEnumerator, so later writes to Seed do not change a running
			/// enumeration.
			/// </summary>
			private int seedCopy;

			public int Seed;

			[DebuggerHidden]
			public ValueIterator(int state)
			{
				this.state = state;
				initialThreadId = Thread.CurrentThread.ManagedThreadId;
			}

			[DebuggerHidden]
			void IDisposable.Dispose()
			{
			}

			bool IEnumerator.MoveNext()
			{
				// Each case stores one value and advances; the second and sixth values are
				// seedCopy XORed with a constant.
				switch (state)
				{
				case 0:
					current = -679926947;
					state = 1;
					return true;
				case 1:
					current = seedCopy ^ 1820712644;
					state = 2;
					return true;
				case 2:
					current = -1054776524;
					state = 3;
					return true;
				case 3:
					current = 415244302;
					state = 4;
					return true;
				case 4:
					current = -141162069;
					state = 5;
					return true;
				case 5:
					current = seedCopy ^ 1238065247;
					state = 6;
					return true;
				case 6:
					current = 2001162742;
					state = 7;
					return true;
				case 7:
					state = -1;
					return false;
				default:
					return false;
				}
			}

			int IEnumerator<int>.Current
			{
				[DebuggerHidden]
				get
				{
					return current;
				}
			}

			[DebuggerHidden]
			void IEnumerator.Reset()
			{
				throw new NotSupportedException();
			}

			object IEnumerator.Current
			{
				[DebuggerHidden]
				get
				{
					return current;
				}
			}

			[DebuggerHidden]
			IEnumerator<int> IEnumerable<int>.GetEnumerator()
			{
				ValueIterator iterator;
				// Reuses this instance only when it is unused and on the creating thread;
				// otherwise it returns a fresh cursor starting at state 0.
				if (state == -2 && initialThreadId == Thread.CurrentThread.ManagedThreadId)
				{
					state = 0;
					iterator = this;
				}
				else
				{
					iterator = new ValueIterator(0);
				}
				iterator.seedCopy = Seed;
				return iterator;
			}

			[DebuggerHidden]
			IEnumerator IEnumerable.GetEnumerator()
			{
				return ((IEnumerable<int>)this).GetEnumerator();
			}
		}
	}
}
