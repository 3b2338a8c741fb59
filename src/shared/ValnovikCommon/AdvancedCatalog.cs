namespace Valnovik.Common;

/// <summary>One locked feature: a stable id, a short title and one sentence.</summary>
public sealed record LockedFeature(string Id, string Title, string Detail, string Group = "");

/// <summary>A headed run of features, in the order they should be listed.</summary>
public sealed record FeatureGroup(string Title, IReadOnlyList<LockedFeature> Features);

/// <summary>The complete ADVANCED list for an app: its pitch, every locked feature and their groups.<para/>
/// It only describes; it never touches the disk.</summary>
public sealed class AdvancedCatalog
{
    private readonly Dictionary<string, LockedFeature> _byId;

    public AdvancedCatalog(ProductInfo product, string pitch, IEnumerable<LockedFeature> features)
    {
        Product = product ?? throw new ArgumentNullException(nameof(product));
        // A null pitch becomes "".
        Pitch = (pitch ?? "").Trim();
        // Features are copied once, so later changes to the source sequence never show here.
        Features = (features ?? throw new ArgumentNullException(nameof(features))).ToList().AsReadOnly();
        // Ordinal: ids differing only in case count as different features.
        _byId = new Dictionary<string, LockedFeature>(StringComparer.Ordinal);
        foreach (var f in Features)
        {
            // Entries are checked in list order; the first bad one throws and no catalog is made.
            if (f is null) throw new ArgumentException("The ADVANCED list has an empty entry.", nameof(features));
            if (string.IsNullOrWhiteSpace(f.Id)) throw new ArgumentException($"\"{f.Title}\" needs an id.", nameof(features));
            if (string.IsNullOrWhiteSpace(f.Title)) throw new ArgumentException($"The feature \"{f.Id}\" needs a title.", nameof(features));
            if (string.IsNullOrWhiteSpace(f.Detail)) throw new ArgumentException($"The feature \"{f.Id}\" needs a one-sentence detail.", nameof(features));
            // A repeated id is rejected rather than letting the last entry win.
            if (!_byId.TryAdd(f.Id, f)) throw new ArgumentException($"The feature id \"{f.Id}\" is listed twice.", nameof(features));
        }
        // Groups keep the order they first appear, and features keep list order within each. Null,
        // blank and padded names are trimmed, so " Tools " joins "Tools". Example: groups A, B, A
        // give [A: 1st, 3rd], [B: 2nd].
        Groups = Features.GroupBy(f => (f.Group ?? "").Trim())
                         .Select(g => new FeatureGroup(g.Key, g.ToList().AsReadOnly())).ToList().AsReadOnly();
    }

    public ProductInfo Product { get; }
    public string Pitch { get; }
    /// <summary>Every feature, in the order they will be shown.</summary>
    public IReadOnlyList<LockedFeature> Features { get; }
    /// <summary>The same features in their group runs, for apps that lay them out under headings.</summary>
    public IReadOnlyList<FeatureGroup> Groups { get; }

    public bool Contains(string id) => _byId.ContainsKey(id);

    /// <summary>
    /// An unknown id throws; test with Contains first when absence is expected.
    /// </summary>
    public LockedFeature Get(string id) => _byId.TryGetValue(id, out var f)
        ? f
        : throw new KeyNotFoundException($"\"{id}\" is not in {Product.Name}'s ADVANCED list.");
}
