/*
 * Represents one named input or output slot of a ProcFuncInstance, carrying its NodeType and an
 * optional data object whose presence marks the slot as filled.
 */
using System;



namespace PostPros
{
    public class Node
    {
        public ProcFuncInstance Parent { get; set; }
        public string Name { get; set; }
        public NodeType Type { get; set; }
        public object Data { get; set; }
        public Boolean HasData => Data != null;
        public Node(ProcFuncInstance parent, string name, NodeType type, object data = null)
        {
            Parent = parent;
            Name = name;
            Type = type;
            Data = data;
        }

        /// <summary>
        /// Looks the name up in the parent's dictionaries, so Parent must be non-null.
        /// </summary>
        public bool IsInput() => Parent.Input.ContainsKey(Name);
        public bool IsOutput() => Parent.Output.ContainsKey(Name);
    }
}
