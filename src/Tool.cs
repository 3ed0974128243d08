/*
 * Pairs a palette entry's name and description with the action that runs when it is clicked;
 * ToString returns the name.
 */
using System;

namespace PostPros
{
    public class Tool
    {
        public string Name { get; set; }
        public string Description { get; set; }
        public Action Action { get; set; }
        public Tool(string name, string description, Action action)
        {
            Name = name;
            Description = description;
            Action = action;
        }
        public override string ToString()
        {
            return Name;
        }
    }
}
