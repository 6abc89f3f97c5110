/*
 * Event payload carrying a value's previous and new states, From and To.
 */
using System;

namespace SysaLix.EfwFilterWheel
{
	public class ChangeEventArgs<T> : EventArgs
	{
		public T To { get; }
		public T From { get; }

		public ChangeEventArgs(T from, T to)
		{
			From = from;
			To = to;
		}
	}
}
