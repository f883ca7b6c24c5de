/*
 * Describes one item attribute; CreateBrowser checks that a filter value's runtime type matches
 * DataType exactly.
 */
using System;

namespace HDAPluginDBA
{
    public class DefItemAttribute
    {
        public int Id;
        public string Name;
        public string Description;
        public Type DataType;

        public DefItemAttribute(int id, string name, string description, Type dataType)
        {
            Id = id;
            Name = name;
            Description = description;
            DataType = dataType;
        }
    }
}
