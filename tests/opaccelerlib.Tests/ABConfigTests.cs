/*
 * Checks each listed AB config against one table. Values of the form "<prefix>-<index>" map to
 * branches A, B and C in index order. The first index past a config's branch count, and null, map
 * to None. A config's key is its AB type's description.
 */
using opaccelerlib.ABFrame.Instance;
using opaccelerlib.ABFrame.LocalAB;
using opaccelerlib.ABFrame.Model;
using opaccelerlib.Extension;

public class ABConfigTests
{
    [Fact]
    public void EachConfigMapsItsValuesToBranchesAndKeysByItsType()
    {
        var configs = new (IABConfig config, string prefix, int branches)[]
        {
            (new ABPcDownload(), "AA", 3), (new ABSimulator(), "AB", 2), (new ABRomDownload(), "AC", 3),
            (new ABPerceptualExperiment(), "AD", 2), (new ABGameDetailPageStyle(), "AE", 2),
            (new ABNextDayRetention(), "AG", 3), (new ABGameLib(), "AH", 2), (new ABPcGameLib(), "AI", 3),
        };
        var expected = new[] { ABBranch.A, ABBranch.B, ABBranch.C };
        foreach (var (config, prefix, branches) in configs)
        {
            for (var i = 0; i < branches; i++)
                Assert.Equal(expected[i], config.GetBranch($"{prefix}-{i}"));
            // For example, ABSimulator with prefix AB and 2 branches maps AB-0 to A, AB-1 to B and
            // AB-2 to None.
            Assert.Equal(ABBranch.None, config.GetBranch($"{prefix}-{branches}"));
            Assert.Equal(ABBranch.None, config.GetBranch(null));
            Assert.Equal(config.GetABType().GetDescription(), config.GetABKey());
        }
        Assert.Equal(ABType.DisabledSimulator, new ABSimulator().GetABType());
    }
}
