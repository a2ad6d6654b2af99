using Privevex.Noah.ClientIF;

namespace Privevex.Noah.Modules
{
    /// <summary>
    /// One setup entry a manufacturer stores under a key. An empty Setup deletes the entry
    /// (ModuleAPI.DeleteManufacturerSetup).
    /// </summary>
    public class ManufacturerSetup : IManufacturerSetup
    {
        public ManufacturerSetup(int manufacturerId, string key, byte[] setup)
        {
            this.ManufacturerId = manufacturerId;
            this.Key = key;
            this.Setup = setup;
        }

        public int ManufacturerId { get; private set; }

        public string Key { get; private set; }

        public byte[] Setup { get; private set; }
    }
}
