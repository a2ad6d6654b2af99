// Namespaces the files import without using a type from them (ModuleAPI.3.cs, ModuleAPI.8.cs).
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
