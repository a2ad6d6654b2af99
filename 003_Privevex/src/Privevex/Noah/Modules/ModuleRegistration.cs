using System;
using System.Collections.Generic;
using Privevex.Noah.ClientIF;

namespace Privevex.Noah.Modules
{
    /// <summary>
    /// The modules, module categories, action converters and manufacturers registered on the
    /// server, read once per client connection (ModuleAPI.Modules, ModuleCategories,
    /// ActionConverters, Manufacturer(s); the module list of Action.Module and UnboundAction.Module).
    /// </summary>
    internal sealed class ModuleRegistration
    {
        /// <summary>
        /// Guards current, which Current both reads and replaces, so the check and the replacement
        /// happen under one lock.
        /// </summary>
        private static readonly object sync = new object();
        private static ModuleRegistration current;

        private readonly int instanceId;
        private readonly IClientCore client;

        private ModuleRegistration(ModuleContext context)
        {
            IClientCore client = context.GetNoahClient();
            // Fails before anything is read, so Current never caches a registration without a
            // client.
            if (client == null)
            {
                throw new InvalidOperationException("The client connection is not open.");
            }
            instanceId = context.InstanceId;
            this.client = client;

            // Manufacturers are read first because every module below looks up its manufacturer.
            Manufacturers = new Manufacturers();
            foreach (IManufacturer manufacturer in client.GetManufacturers(instanceId))
            {
                Manufacturers.Add(new Manufacturer(manufacturer.ID(instanceId), manufacturer.Code(instanceId)));
            }

            // Categories come before modules so that each module can be linked to its registered
            // category.
            ModuleCategories = new ModuleCategories();
            foreach (IModuleCategory serverCategory in client.GetModuleCategories(instanceId))
            {
                ModuleCategory category = new ModuleCategory();
                category.Id = category.Code = serverCategory.Code(instanceId);
                category.Name = serverCategory.Name(instanceId);
                category.Parent = ModuleCategories;
                ModuleCategories.Add(category);
            }

            Modules = new Modules();
            foreach (IModule module in client.GetModules(instanceId))
            {
                int moduleId = module.ID(instanceId);
                ModuleCategory category = ModuleCategories.Get(module.CategoryCode(instanceId), false);
                // An unregistered category code gets a category of its own, with the same id and
                // code, that is neither added to ModuleCategories nor given a Parent.
                if (category == null)
                {
                    category = new ModuleCategory();
                    category.Id = category.Code = module.CategoryCode(instanceId);
                }
                List<Protocol> protocols = new List<Protocol>();
                // A null protocol list counts as no protocols.
                foreach (int number in module.Protocols(instanceId) ?? new int[0])
                {
                    protocols.Add(new Protocol { Number = number });
                }
                // The manufacturer id is the high 16 bits of the module id; for example, module
                // 0x00050012 belongs to manufacturer 5. An unregistered manufacturer gives null.
                Modules.Add(new Module(moduleId, module.Name(instanceId), module.ClassId(instanceId), category, protocols,
                    Manufacturers.Get(moduleId >> 16 & 0xFFFF, false), (NoahVersionType)module.NoahVersion(instanceId),
                    module.LauncherArgument(instanceId)));
            }

            // Converters depend on nothing above and are read last.
            ActionConverters = new ActionConverters();
            foreach (IActionConverter converter in client.GetActionConverters(instanceId))
            {
                ActionConverters.Add(new ActionConverter(converter.DataTypeCode(instanceId), converter.FromFormat(instanceId), converter.ToFormat(instanceId)));
            }
        }

        /// <summary>
        /// The registration of the open client connection, read from the server on the first use
        /// after each connect.
        /// </summary>
        internal static ModuleRegistration Current
        {
            get
            {
                // The context is read outside the lock; the comparison below uses it under the
                // lock.
                ModuleContext context = ClientConnection.Instance;
                lock (sync)
                {
                    // Instance ids start again on a restarted server: the client object tells the connections apart.
                    if (current == null || current.instanceId != context.InstanceId || current.client != context.GetNoahClient())
                    {
                        // Built inside the lock so concurrent readers never build two
                        // registrations; a throw leaves the previous one in current.
                        current = new ModuleRegistration(context);
                    }
                    return current;
                }
            }
        }

        internal Manufacturers Manufacturers { get; private set; }

        internal ModuleCategories ModuleCategories { get; private set; }

        internal Modules Modules { get; private set; }

        internal ActionConverters ActionConverters { get; private set; }
    }
}
