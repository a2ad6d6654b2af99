using System.Collections.Generic;

namespace Registration
{
    /// <summary>
    /// A module alias as a module's registration describes it: the alias module's manufacturer
    /// and manufacturer module ids, and the modules whose actions it may take over.
    /// </summary>
    public class ModuleAlias
    {
        public int ManufacturerId { get; set; }

        public int ManufacturerModuleId { get; set; }

        public List<ModuleAlias> CanReplace { get; set; }
    }
}
