// Does the host's part: a Gate fed with the given value feeds a Remember, which is then saved and loaded.
using System;
using GenerativeDesign;
using Newtonsoft.Json;
using ProtoCore.AST.AssociativeAST;

internal static class Program
{
    private static void Main(string[] args)
    {
        var text = args.Length > 0 ? args[0] : "7";
        // A numeric argument becomes a long and any other text stays a string. With no argument,
        // the input is the long 7.
        var input = new ValueNode(long.TryParse(text, out var number) ? number : (object)text);
        var engine = new Engine();
        var gate = new Gate { Value = true };
        var remember = new Remember();
        Console.WriteLine("New node's warning: " + remember.ToolTipText);

        void Run(string label, Remember node)
        {
            // Runs the gate first, because the Remember reads the gate's output identifier from
            // the engine's single shared scope.
            var gateOutput = JsonConvert.SerializeObject(engine.Run(gate, input));
            var output = JsonConvert.SerializeObject(engine.Run(node, gate.GetAstIdentifierForOutputIndex(0)));
            Console.WriteLine($"{label}: Gate > {gateOutput}, Remember > {output}, Cache {node.Cache}");
        }

        Run("Gate open", remember);
        // A closed gate outputs null, so the next run shows the Remember replaying its cache.
        gate.Value = false;
        Run("Gate closed", remember);

        var saved = JsonConvert.SerializeObject(remember);
        remember.Dispose();
        Console.WriteLine("Saved: " + saved);
        // The loaded node takes its GUID from the saved Id, so it writes the same output
        // identifier in the shared scope.
        Run("Loaded, gate closed", JsonConvert.DeserializeObject<Remember>(saved));
    }
}
