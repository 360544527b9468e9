/*
 * Sorts security group records by name then root, comparing the two joined as one string.
 */
using Zallavio.SearchEngine.DataAccess;
using System;
using System.Collections;
namespace Zallavio.SearchEngine.Admin {
	public class SecurityGroupSorter : IComparer {
        public int Compare(Object a, Object b) {
            SecurityGroupRecord aRec = (SecurityGroupRecord)a;
            SecurityGroupRecord bRec = (SecurityGroupRecord)b;
            return (aRec.Name + aRec.Root).CompareTo(bRec.Name + bRec.Root);
        }
    }
}
