/*
 * Collection of ActionConverter objects that only this assembly can create.
 */
namespace Privevex.Noah.Modules
{
    public class ActionConverters : NoahObjectCollection<ActionConverter>
    {
        internal ActionConverters()
        {
        }
    }
}
