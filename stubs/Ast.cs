// Stand-in for the host's AST (ProtoCore.AST.AssociativeAST) and its engine: the engine runs the
// assignments a node builds in one shared scope, calls functions by class and method name through
// reflection, and shows an exception thrown while a node runs as a warning on that node.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Dynamo.Graph.Nodes;

namespace ProtoCore.AST.AssociativeAST
{
    public class AssociativeNode
    {
        private readonly Func<IDictionary<string, object>, object> evaluate;

        internal AssociativeNode(Func<IDictionary<string, object>, object> evaluate) { this.evaluate = evaluate; }

        internal object Evaluate(IDictionary<string, object> scope) => evaluate(scope);
    }

    public class ValueNode : AssociativeNode
    {
        public ValueNode(object value) : base(scope => value) { }
    }

    public class IdentifierNode : AssociativeNode
    {
        public IdentifierNode(string name) : base(scope => scope.TryGetValue(name, out var value) ? value : null)
        {
            Name = name;
        }

        public string Name { get; }
    }

    public static class AstFactory
    {
        public static AssociativeNode BuildAssignment(IdentifierNode target, AssociativeNode value) =>
            new AssociativeNode(scope => scope[target.Name] = value.Evaluate(scope));

        public static AssociativeNode BuildNullNode() => new ValueNode(null);

        public static AssociativeNode BuildStringNode(string value) => new ValueNode(value);

        public static IdentifierNode BuildIdentifier(string name) => new IdentifierNode(name);

        public static AssociativeNode BuildFunctionCall<T1, T2, TResult>(
            Func<T1, T2, TResult> function, List<AssociativeNode> arguments) =>
            BuildFunctionCall(function.Method.DeclaringType.FullName, function.Method.Name, arguments);

        // A static function takes all the arguments; an instance method is called on the first one.
        public static AssociativeNode BuildFunctionCall(
            string className, string functionName, List<AssociativeNode> arguments) =>
            new AssociativeNode(scope =>
            {
                var values = arguments.Select(argument => argument.Evaluate(scope)).ToArray();
                var method = AppDomain.CurrentDomain.GetAssemblies()
                    .Select(assembly => assembly.GetType(className)).First(type => type != null)
                    .GetMethod(functionName);
                var result = method.IsStatic
                    ? method.Invoke(null, values)
                    : method.Invoke(values[0], values.Skip(1).ToArray());
                return result is IDictionary<string, object> dictionary
                    ? new DesignScript.Builtin.Dictionary(dictionary)
                    : result;
            });
    }

    public class Engine
    {
        private readonly Dictionary<string, object> scope = new Dictionary<string, object>();

        // Builds the node's statements with the given inputs, then runs them; returns its first output.
        public object Run(NodeModel node, params AssociativeNode[] inputs)
        {
            var statements = node.BuildOutputAst(inputs.ToList());
            node.OnBuilt();
            var output = node.GetAstIdentifierForOutputIndex(0);
            try
            {
                foreach (var statement in statements)
                {
                    statement.Evaluate(scope);
                }
            }
            catch (TargetInvocationException exception)
            {
                scope[output.Name] = null;
                node.Warning(exception.InnerException.Message);
            }
            return output.Evaluate(scope);
        }
    }
}

namespace DesignScript.Builtin
{
    // Stand-in for the host's dictionary type, which a function's returned dictionary becomes.
    public class Dictionary
    {
        private readonly IDictionary<string, object> entries;

        public Dictionary(IDictionary<string, object> entries) { this.entries = entries; }

        public object ValueAtKey(string key) => entries[key];
    }
}

namespace VMDataBridge
{
    using ProtoCore.AST.AssociativeAST;

    // Stand-in for the host's data bridge: a value computed in a run is handed to the callback
    // registered under an id.
    public class DataBridge
    {
        private readonly Dictionary<string, Action<object>> callbacks = new Dictionary<string, Action<object>>();

        public static DataBridge Instance { get; } = new DataBridge();

        public void RegisterCallback(string id, Action<object> callback) => callbacks[id] = callback;

        public void UnregisterCallback(string id) => callbacks.Remove(id);

        public static AssociativeNode GenerateBridgeDataAst(string id, AssociativeNode input) =>
            AstFactory.BuildFunctionCall(typeof(DataBridge).FullName, nameof(BridgeData),
                new List<AssociativeNode> { AstFactory.BuildStringNode(id), input });

        public static void BridgeData(string id, object data)
        {
            if (Instance.callbacks.TryGetValue(id, out var callback))
            {
                callback(data);
            }
        }
    }
}
