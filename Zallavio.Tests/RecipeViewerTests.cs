/*
 * Serves the recipe site and checks that each id shows its own recipe, and that an id with quotes
 * and an or-clause added shows no recipe heading at all.
 */
using Xunit;

namespace Zallavio.Tests
{
    public class RecipeViewerTests
    {
        [Fact]
        public void ShowsTheRecipeOfTheGivenIdAndNoneForAQuote()
        {
            using (var site = new WebSite(Repo.At("005_SearchUnitFoodAndRecipesCSharp")))
            {
                string first = site.Get("recipeviewer.aspx?id=1");
                Assert.Contains("<h1>Pancakes</h1>", first);
                Assert.Contains("<li>125 g flour</li>", first);
                Assert.DoesNotContain("Tomato", first);
                Assert.Contains("<h1>Tomato soup</h1>", site.Get("recipeviewer.aspx?id=2"));
                string quoted = site.Get("recipeviewer.aspx?id=1'%20or%20'1'='1");
                Assert.DoesNotContain("<h1>", quoted);
            }
        }
    }
}
