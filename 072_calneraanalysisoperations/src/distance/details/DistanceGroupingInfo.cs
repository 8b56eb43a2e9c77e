/*
 * Hands out numbered group names built from a fixed base name. GetNextGroupName increments Count
 * first, so the names run "{Name} 1", "{Name} 2", and so on.
 */
namespace calnera.analysisoperations.distance.details
{
    class DistanceGroupingInfo
    {
        public readonly string Name;
        public int Count;

        public DistanceGroupingInfo(string name)
        {
            Name = name;
            Count = 0;
        }

        public string GetGroupName(int i)
        {
            return $"{Name} {i}";
        }

        public string GetNextGroupName()
        {
            return GetGroupName(++Count);
        }
    }
}
