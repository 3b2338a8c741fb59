using Valnovik.Common;
using Xunit;

namespace RetroPocket.Tests;

public sealed class CatalogTests
{
    static AdvancedCatalog Catalog(params LockedFeature[] features) => new(Program.Product, "", features);

    [Fact]
    public void EachEntryNeedsAnIdATitleADetailAndAnIdOfItsOwn()
    {
        foreach (var bad in new[] { [null!], [new(" ", "T", "D")], [new("a", "", "D")], [new("a", "T", " ")], new LockedFeature[] { new("a", "T", "D"), new("a", "U", "E") } })
            Assert.Throws<ArgumentException>(() => Catalog(bad));
    }

    [Fact]
    public void GroupsRunInFirstSeenOrderUnderTrimmedTitles()
    {
        var groups = Catalog(new("a", "A", "D", "Play "), new("b", "B", "D"), new("c", "C", "D", "Play")).Groups;
        Assert.Equal("Play: a c, : b", string.Join(", ", groups.Select(g => g.Title + ": " + string.Join(" ", g.Features.Select(f => f.Id)))));
    }

    [Fact]
    public void LookupIsByExactIdAndAMissNamesTheProduct()
    {
        var catalog = Catalog(new LockedFeature("a", "A", "D"));
        Assert.True(catalog.Get("a").Title == "A" && !catalog.Contains("A"));
        Assert.Contains("Retro Pocket", Assert.Throws<KeyNotFoundException>(() => catalog.Get("A")).Message);
    }
}
