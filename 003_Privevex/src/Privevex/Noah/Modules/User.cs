using Privevex.Noah.ClientIF;

namespace Privevex.Noah.Modules
{
    /// <summary>
    /// The user logged on to the server.
    /// </summary>
    public class User : NoahObjectBase
    {
        internal User(IUser user)
        {
            this.Id = user.ID(ModuleContextProvider.GetCurrent().InstanceId);
        }
    }
}
