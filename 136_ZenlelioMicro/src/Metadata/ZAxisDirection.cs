/*
 * Z axis direction encoded as a sign, with 0 meaning undefined.
 */
namespace Zenlelio.Micro.Metadata
{
    public enum ZAxisDirection
    {
        FromSpecimenToObjective = -1,
        Undefined = 0,
        FromObjectiveToSpecimen = 1,
    }
}
