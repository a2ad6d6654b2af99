using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Privevex.Noah.Modules
{
    /// <summary>
    /// A module registered on the server. Its id combines the manufacturer id and the
    /// manufacturer's own module id: (manufacturerId &lt;&lt; 16) + manufacturerModuleId.
    /// </summary>
    public class Module : NoahObjectBase
    {
        private readonly string name;
        private readonly string classId;
        private readonly ModuleCategory category;
        private readonly ReadOnlyCollection<Protocol> protocols;
        private readonly Manufacturer manufacturer;
        private readonly NoahVersionType noahVersion;
        private readonly string launcherArgument;

        internal Module(int moduleId, string name, string classId, ModuleCategory category, IEnumerable<Protocol> protocols,
            Manufacturer manufacturer, NoahVersionType noahVersion, string launcherArgument)
        {
            this.Id = moduleId;
            this.name = name;
            this.classId = classId;
            this.category = category;
            this.protocols = new List<Protocol>(protocols ?? new Protocol[0]).AsReadOnly();
            this.manufacturer = manufacturer;
            this.noahVersion = noahVersion;
            this.launcherArgument = launcherArgument;
        }

        internal Module(Module other)
            : this(other.ModuleId, other.name, other.classId, other.category, other.protocols, other.manufacturer,
                other.noahVersion, other.launcherArgument)
        {
        }

        public int ModuleId
        {
            get { return this.Id; }
        }

        public int ModuleID
        {
            get { return this.ModuleId; }
        }

        public string Name
        {
            get { return this.name; }
        }

        /// <summary>
        /// The class the launcher starts; for a version 5 module, its executable.
        /// </summary>
        public string ClassId
        {
            get { return this.classId; }
        }

        public ModuleCategory Category
        {
            get { return this.category; }
        }

        /// <summary>
        /// Never null; a module without protocols has an empty list.
        /// </summary>
        public IEnumerable<Protocol> Protocols
        {
            get { return this.protocols; }
        }

        public Manufacturer Manufacturer
        {
            get { return this.manufacturer; }
        }

        public NoahVersionType GetNoahVersion()
        {
            return this.noahVersion;
        }

        /// <summary>
        /// The module's own argument, appended to the launcher's command line.
        /// </summary>
        public string GetLauncherArgument()
        {
            return this.launcherArgument;
        }
    }
}
