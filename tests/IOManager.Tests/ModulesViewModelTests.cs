/*
 * Checks that ModulesViewModel builds a two-level tree from ModuleDictionary.SupportedDevices: 13
 * families, each catalogue model once under the family its entry names, with port count and
 * hardware connection type copied and no child list.
 */
using System.Linq;
using IOManager;
using Xunit;

public class ModulesViewModelTests
{
    [Fact]
    public void TheTreeHoldsEachCatalogueModelOnceUnderItsFamily()
    {
        var families = new ModulesViewModel().Families;

        Assert.Equal(13, families.Count);
        Assert.Equal(ModuleDictionary.SupportedDevices.Count, families.Sum(family => family.Modules.Count));
        foreach (var family in families)
        {
            foreach (var model in family.Modules)
            {
                // Single also fails if two catalogue entries share a name, so catalogue names must
                // be unique.
                var info = ModuleDictionary.SupportedDevices.Values.Single(entry => entry.Name == model.Name);
                Assert.Equal(family.Name, info.Family);
                Assert.Equal(info.PortNB, model.PNB);
                Assert.Equal(info.hwConnType, model.HWConnType);
                Assert.Null(model.Modules);
            }
        }
    }
}
