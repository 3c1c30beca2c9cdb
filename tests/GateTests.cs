/*
 * Tests the Gate node on the stub engine. An open gate passes its input object through unchanged
 * and a closed gate outputs null. Assigning the value it already holds raises no PropertyChanged
 * and leaves IsModified false. A saved gate writes its value as InputValue and reloads with that
 * value, the obsolete warning as its tooltip and preview turned off.
 */
using System.Collections.Generic;
using GenerativeDesign;
using GenerativeDesign.Dynamo.Nodes.Properties;
using Newtonsoft.Json;
using ProtoCore.AST.AssociativeAST;
using Xunit;

public class GateTests
{
    [Fact]
    public void OpenPassesTheInputAndClosedGivesNull()
    {
        var engine = new Engine();
        var gate = new Gate { Value = true };
        var input = new List<object> { 1, "a" };

        // Assert.Same shows the very list object comes out, not an equal copy.
        Assert.Same(input, engine.Run(gate, new ValueNode(input)));
        gate.Value = false;
        Assert.Null(engine.Run(gate, new ValueNode(input)));
    }

    [Fact]
    public void OnlyARealChangeOfValueModifiesTheNode()
    {
        var gate = new Gate();
        var changed = new List<string>();
        gate.PropertyChanged += (sender, e) => changed.Add(e.PropertyName);

        // A new Gate starts with Value false, so this assignment is no change.
        gate.Value = false;
        Assert.Empty(changed);
        Assert.False(gate.IsModified);

        gate.Value = true;
        Assert.Equal(new[] { "Value" }, changed);
        Assert.True(gate.IsModified);
    }

    [Fact]
    public void SavedValueIsLoadedWithTheObsoleteWarning()
    {
        var saved = JsonConvert.SerializeObject(new Gate { Value = true });
        var loaded = JsonConvert.DeserializeObject<Gate>(saved);

        Assert.Contains("\"InputValue\":true", saved);
        Assert.True(loaded.Value);
        Assert.Equal(Resources.Node_Gate_Obsolete_Warning, loaded.ToolTipText);
        Assert.False(loaded.ShouldDisplayPreviewCore);
    }
}
