using Valnovik.Common;
using Xunit;

namespace RetroPocket.Tests;

public sealed class CatalogTests
{
    static AdvancedCatalog Catalog(params LockedFeature[] features) => new(Program.Product, "Play more.", features);

    [Fact]
    public void EachEntryNeedsAnIdATitleADetailAndAnIdOfItsOwn()
    {
        foreach (var bad in new[] { null!, new LockedFeature(" ", "Themes", "More colours."), new("themes", "", "More colours."), new("themes", "Themes", " ") })
            Assert.Throws<ArgumentException>(() => Catalog(bad));
        Assert.Throws<ArgumentException>(() => Catalog(new("themes", "Themes", "More colours."), new("themes", "Skins", "More skins.")));
    }

    [Fact]
    public void GroupsRunInFirstSeenOrderUnderTrimmedTitles()
    {
        var catalog = Catalog(new("a", "A", "One.", "Play "), new("b", "B", "Two."), new("c", "C", "Three.", "Play"));
        Assert.Equal(new[] { "Play", "" }, catalog.Groups.Select(g => g.Title));
        Assert.Equal(new[] { "a", "c" }, catalog.Groups[0].Features.Select(f => f.Id));
    }

    [Fact]
    public void LookupIsByExactIdAndAMissOnesNamesTheProduct()
    {
        var catalog = Catalog(new LockedFeature("themes", "Themes", "More colours."));
        Assert.Equal("Themes", catalog.Get("themes").Title);
        Assert.False(catalog.Contains("Themes"));
        Assert.Contains("Retro Pocket", Assert.Throws<KeyNotFoundException>(() => catalog.Get("Themes")).Message);
    }
}
