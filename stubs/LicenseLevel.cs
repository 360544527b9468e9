// Licence stand-in. The licence reader of the engine is not part of this project and no licence
// is installed on this machine, so the edition is always Lite.
namespace Zallavio.SearchEngine
{
    public enum LicenseType
    {
        Lite,
        Premium
    }

    public class LicenseLevel
    {
        public LicenseType Level
        {
            get { return LicenseType.Lite; }
        }
    }
}
