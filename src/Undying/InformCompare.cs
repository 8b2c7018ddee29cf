/*
 * Orders InformData by ascending priority, so lower numbers sort first.
 */
using System.Collections.Generic;

namespace Undying
{
	public class InformCompare : IComparer<InformData>
	{
		public int Compare(InformData i1, InformData i2)
		{
			return i1.priority.CompareTo(i2.priority);
		}
	}
}
