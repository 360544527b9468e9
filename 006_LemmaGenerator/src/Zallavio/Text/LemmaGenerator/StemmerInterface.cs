/*
 * Contract for reducing a term to its stem, one string in, one out.
 */
namespace Zallavio.Text.LemmaGenerator
{
    public interface StemmerInterface
    {
        string stemTerm(string s);
    }
}
