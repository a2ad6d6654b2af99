namespace Privevex.Noah.EQATECLog
{
    /// <summary>
    /// ServerLicense is zero, so a default or unset value means ServerLicense.
    /// </summary>
    public enum DataCollectorType
    {
        // Types where the company that contract Noah pays.
        ServerLicense,
        // Types that are generic and cannot include any customer info.
        Generic,
    }
}
