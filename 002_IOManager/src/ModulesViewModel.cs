using System.Collections.ObjectModel;
using System.Linq;

namespace IOManager
{
    /// <summary>
    /// The add dialog's model tree: one node per family of ModuleDictionary, in catalogue order,
    /// whose Modules are that family's models. Model nodes have no Modules, which is how the tree
    /// tells them from families.
    /// </summary>
    public class ModulesViewModel
    {
        public ObservableCollection<ModuleModel> Families { get; } = new ObservableCollection<ModuleModel>(
            ModuleDictionary.SupportedDevices.Values
                .GroupBy(module => module.Family)
                .Select(family => new ModuleModel
                {
                    Name = family.Key,
                    Modules = new ObservableCollection<ModuleModel>(family.Select(module => new ModuleModel
                    {
                        Name = module.Name,
                        PID = module.PID,
                        VID = module.VID,
                        PNB = module.PortNB,
                        connType = module.connType,
                        HWConnType = module.hwConnType
                    }))
                }));
    }
}
