/*
 * IComparer that casts each argument to SecurityGroupRecord and then to LocationCategoryRecord,
 * ordering them by name followed by root compared as one string.
 */
using System;
using System.Collections;
using Zallavio.SearchEngine.DataAccess;

namespace Zallavio.SearchEngine.Admin
{
	public class SecurityGroupSorter:IComparer
	{
		public int Compare( Object a, Object b)
		{			
			return (((LocationCategoryRecord)(SecurityGroupRecord)a).Name + ((LocationCategoryRecord)(SecurityGroupRecord)a).Root).CompareTo(((LocationCategoryRecord)(SecurityGroupRecord)b).Name + ((LocationCategoryRecord)(SecurityGroupRecord)b).Root);				
		}
	}
}
