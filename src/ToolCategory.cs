/*
 * Groups tools under a category name that is shown as a palette header; ToString returns the name.
 */
namespace PostPros
{
    public class ToolCategory
    {
        public string Name { get; set; }
        public Tool[] Tools { get; set; }
        public ToolCategory(string name, Tool[] tools)
        {
            Name = name;
            Tools = tools;
        }
        public override string ToString()
        {
            return Name;
        }
    }
}
