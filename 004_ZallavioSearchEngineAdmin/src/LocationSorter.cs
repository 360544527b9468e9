/*
 * IComparer that orders LocationCategoryRecord objects by comparing each record's name followed by
 * its root as one string.
 */
using System;
using System.Collections;
using Zallavio.SearchEngine.DataAccess;

namespace Zallavio.SearchEngine.Admin
{
	public class LocationSorter:IComparer
	{
		public int Compare( Object a, Object b)
		{			
			return (((LocationCategoryRecord)a).Name + ((LocationCategoryRecord)a).Root).CompareTo(((LocationCategoryRecord)b).Name + ((LocationCategoryRecord)b).Root);				
		}
	}
}
