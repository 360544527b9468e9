/*
 * Sorts location category records by name then root, comparing the two joined into one string.
 */
using Zallavio.SearchEngine.DataAccess;
using System;
using System.Collections;
namespace Zallavio.SearchEngine.Admin {
	public class LocationSorter : IComparer {
		public int Compare(Object a, Object b) {
			LocationCategoryRecord aRec = (LocationCategoryRecord)a;
			LocationCategoryRecord bRec = (LocationCategoryRecord)b;
			return (aRec.Name + aRec.Root).CompareTo(bRec.Name +bRec.Root);
		}
	}
}
