/*
 * Declares an empty data acquisition interface and a memberless class that implements it.
 */
namespace IxtelinSequoia.ISequoiaDataAcquisition
{
    public interface IDataAcquisition
    {
    }
}

namespace IxtelinSequoia.DataAcquisition
{
    public class DataAcquisitionManager : IxtelinSequoia.ISequoiaDataAcquisition.IDataAcquisition
    {
    }
}
