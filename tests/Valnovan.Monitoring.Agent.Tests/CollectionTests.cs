/*
 * Tests the content-based equality of the record collection wrappers, and the Transfer helpers
 * that map a dictionary's entries and then remove the matching ones from the source.
 */
using Valnovan.Monitoring.Agent.Collections;
using Valnovan.Monitoring.Agent.Model;

namespace Valnovan.Monitoring.Agent.Tests;

public class CollectionTests
{
    [Fact]
    public void RecordCollectionsCompareByContent()
    {
        var dictionary = new Dictionary<string, int> { ["a"] = 1, ["b"] = 2 }.AsRecord();
        // Dictionaries and sets compare without regard to insertion order, and equal dictionaries
        // also give equal hash codes. Lists compare in order, so 1, 2 differs from 2, 1.
        Assert.Equal(dictionary, new Dictionary<string, int> { ["b"] = 2, ["a"] = 1 }.AsRecord());
        Assert.Equal(dictionary.GetHashCode(), new Dictionary<string, int> { ["b"] = 2, ["a"] = 1 }.AsRecord().GetHashCode());
        Assert.NotEqual(dictionary, new Dictionary<string, int> { ["a"] = 1, ["b"] = 3 }.AsRecord());
        Assert.NotEqual(dictionary, new Dictionary<string, int> { ["a"] = 1 }.AsRecord());

        Assert.Equal(new HashSet<string> { "x", "y" }.AsRecord(), new HashSet<string> { "y", "x" }.AsRecord());
        Assert.NotEqual(new HashSet<string> { "x", "y" }.AsRecord(), new HashSet<string> { "x" }.AsRecord());

        Assert.Equal(new List<int> { 1, 2 }.AsRecord(), new List<int> { 1, 2 }.AsRecord());
        Assert.NotEqual(new List<int> { 1, 2 }.AsRecord(), new List<int> { 2, 1 }.AsRecord());

        // A record holding them compares by content too.
        Assert.Equal(new CommandingReport { Commands = new Dictionary<string, string> { ["git"] = "/usr/bin/git" }.AsRecord() },
            new CommandingReport { Commands = new Dictionary<string, string> { ["git"] = "/usr/bin/git" }.AsRecord() });
    }

    [Fact]
    public void TransferMapsEveryEntryThenRemovesTheMatchingOnes()
    {
        var source = new Dictionary<string, int> { ["a"] = 1, ["b"] = 2 };

        // The list overload maps every entry, "a" and "b" alike, and then removes only the entries
        // whose value matches the predicate, here value 1.
        var list = source.Transfer((key, value) => $"{key}{value}", value => value == 1);
        Assert.Equal(["a1", "b2"], list);
        Assert.Equal(["b"], source.Keys);

        // The value-only overload gives a dictionary under the same keys with mapped values (b →
        // 20), and removes every entry because the predicate is always true.
        var dictionary = source.Transfer(value => value * 10, _ => true);
        Assert.Equal(20, dictionary["b"]);
        Assert.Empty(source);
    }
}
