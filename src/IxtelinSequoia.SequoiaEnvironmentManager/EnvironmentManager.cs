/*
 * Declares an empty environment interface and a memberless class implementing it.
 */
namespace IxtelinSequoia.ISequoiaEnvironment
{
    public interface IEnvironment
    {
    }
}

namespace IxtelinSequoia.SequoiaEnvironmentManager
{
    public class EnvironmentManager : IxtelinSequoia.ISequoiaEnvironment.IEnvironment
    {
    }
}
