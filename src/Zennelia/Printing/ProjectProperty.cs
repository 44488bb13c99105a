/*
 * Project fields numbered implicitly from 0; reordering renumbers every member.
 */
namespace Zennelia.Printing
{
    public enum ProjectProperty
    {
        ProjectNumber,
        BuildingOwner,
        TestEngineer,
        Architect,
        Description,
        Nothing,
    }
}
