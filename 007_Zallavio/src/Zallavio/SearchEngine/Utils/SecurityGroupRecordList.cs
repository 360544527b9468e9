using System;
using System.Collections;

namespace Zallavio.SearchEngine.Utils
{
    /// <summary>
    /// A list of DataAccess.SecurityGroupRecord.
    /// </summary>
    [Serializable]
    public class SecurityGroupRecordList : ArrayList
    {
    }
}
