/*
 * Declares an empty module factory interface and a memberless implementing class.
 */
namespace IxtelinSequoia.SequoiaIModuleFactory
{
    public interface IModuleFactory
    {
    }
}

namespace IxtelinSequoia.SequoiaModuleFactory
{
    public class ModuleFactory : IxtelinSequoia.SequoiaIModuleFactory.IModuleFactory
    {
    }
}
