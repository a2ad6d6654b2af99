// Namespaces the files import without using a type from them (ModuleAPI.Launching.cs, ModuleAPI.NoahAttachment.cs).
namespace IMC.ClientIF
{
}

namespace Privevex.Noah.DataInterface
{
}

namespace Privevex.Noah.Interface.Common
{
}

namespace Privevex.Noah.Service
{
}

namespace Privevex.Noah.Modulataccess
{
}

namespace Privevex.Noah.Nucleus
{
}

namespace PRIVEVEX.DATA
{
}
