/*
 * Wraps a ProcFunc with its own input and output Node dictionaries, built from the function's
 * declared slot types, plus a copy of its default options. An instance is ready once every input
 * node holds data. Process then re-derives output types from the current input types via
 * Func.GetOutput and passes the nodes and options to Func.Process.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;



namespace PostPros
{
    public class ProcFuncInstance
    {
        public ProcFunc Func { get; set; }
        public Dictionary<string, Node> Input { get; set; }
        public Dictionary<string, Node> Output { get; set; }
        public Dictionary<string, object> Options { get; set; }

        public ProcFuncInstance(ProcFunc func)
        {
            Func = func;
            Input = new Dictionary<string, Node>();
            Output = new Dictionary<string, Node>();
            // Copying the entries means adding or replacing options here leaves
            // func.DefaultOptions unchanged.
            Options = new Dictionary<string, object>(func.DefaultOptions);

            foreach (string node in func.Input.Keys)
            {
                Input.Add(node, new Node(this, node, func.Input[node]));
            }
            Dictionary<string, NodeType> outNodes = func.Output;
            foreach (string node in outNodes.Keys)
            {
                Output.Add(node, new Node(this, node, outNodes[node]));
            }
        }

        public static implicit operator ProcFuncInstance(ProcFunc func) => new ProcFuncInstance(func);

        /// <summary>
        /// Returns true for a function with no inputs, since the loop never runs.
        /// </summary>
        public bool ReadyToBeProcessed()
        {
            foreach(Node node in Input.Values)
            {
                if (!node.HasData) return false;
            }
            return true;
        }

        public bool Processed()
        {
            foreach (Node node in Output.Values)
            {
                if (!node.HasData) return false;
            }
            return true;
        }

        public void Process()
        {
            Dictionary<String, NodeType> inputs = new Dictionary<String, NodeType>();
            foreach (var inputKey in Input.Keys)
            {
                inputs.Add(inputKey, Input[inputKey].Type);
            }
            Dictionary<String, NodeType> outputTypes = Func.GetOutput(inputs);
        
            foreach (var outputKey in outputTypes.Keys)
            {
                // A name returned by GetOutput that is not in Output throws KeyNotFoundException;
                // outputs it omits keep their previous type.
                Output[outputKey].Type = outputTypes[outputKey];
            }

            Func.Process(Input, Output, Options);
        }

        /// <summary>
        /// Same type derivation as Process, but it changes no node type and does not run the
        /// function.
        /// </summary>
        public Dictionary<string, NodeType> GetOutputTypes()
        {
            Dictionary<String, NodeType> inputs = new Dictionary<String, NodeType>();
            foreach (var inputKey in Input.Keys)
            {
                inputs.Add(inputKey, Input[inputKey].Type);
            }
            return Func.GetOutput(inputs);
        }

        public override string ToString() => Func.ToString();
    }
}
