/*
 * Orders group results by the string form of their keys, descending unless SortDirection is set to
 * Ascending, which the constructor does not do.
 */
using Syncfusion.DataSource.Extensions;
using System;
using Syncfusion.DataSource;
using System.Collections.Generic;

namespace MelreRio.Pages
{
	internal class CustomGroupComparer : IComparer<GroupResult>, ISortDirection
	{
		public CustomGroupComparer()
		{
			this.SortDirection = ListSortDirection.Descending;
		}
		public ListSortDirection SortDirection { get; set; }

		public int Compare(GroupResult x, GroupResult y)
		{
			string xValue = Convert.ToString (x.Key);
			string yValue = Convert.ToString (y.Key);

			if (string.Compare (xValue, yValue) == 0)
				return 0;
			// With keys "b" and "a" and the default direction, "b" compares greater, so -1 puts it
			// first; Ascending flips the sign.
			if (string.Compare (xValue, yValue) > 0)
			{
				if(this.SortDirection != ListSortDirection.Ascending)
					return -1;
				else
					return 1;
			}
			else
			{
				if(this.SortDirection != ListSortDirection.Ascending)
					return 1;
				else
					return -1;
			}
		}
	}
}
