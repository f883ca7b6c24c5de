/*
 * Describes one aggregate by numeric ID, name and description, all set once in the constructor.
 */
namespace HDAPluginDBA
{
    public class DefAggregate
    {
        public int Id;
        public string Name;
        public string Description;

        public DefAggregate(int id, string name, string description)
        {
            Id = id;
            Name = name;
            Description = description;
        }
    }
}
