/*
 * Tests the Remember node fed through a Gate on the stub engine, and the caching functions
 * directly. Each Run call runs the gate with the value, then runs Remember on the gate's output
 * identifier. Closing the gate therefore hands Remember a null, and Remember replays its cache.
 * The tests cover caching, saving and loading, a damaged cache, unregistering on Dispose, and
 * which values can be cached.
 */
using System.Collections.Generic;
using Dynamo.Graph.Nodes;
using GenerativeDesign;
using GenerativeDesign.Dynamo.Nodes.Functions;
using GenerativeDesign.Dynamo.Nodes.Properties;
using Newtonsoft.Json;
using ProtoCore.AST.AssociativeAST;
using VMDataBridge;
using Xunit;

public class RememberTests
{
    /// <summary>
    /// xUnit builds a new instance for each test, so every test gets a fresh scope and an open
    /// gate.
    /// </summary>
    private readonly Engine engine = new Engine();
    private readonly Gate gate = new Gate { Value = true };

    private object Run(Remember remember, object input)
    {
        engine.Run(gate, new ValueNode(input));
        return engine.Run(remember, gate.GetAstIdentifierForOutputIndex(0));
    }

    [Fact]
    public void RemembersTheInputAndReplaysItBehindAClosedGate()
    {
        var remember = new Remember();

        Assert.Equal(7, Run(remember, 7));
        Assert.Equal("7", remember.Cache);
        gate.Value = false;
        // The replay parses the cache "7" back through JSON, which yields the integer as a long,
        // hence 7L rather than the int 7.
        Assert.Equal(7L, Run(remember, 7));
    }

    [Fact]
    public void SavedCacheIsReplayedByTheLoadedNode()
    {
        var remember = new Remember();
        Run(remember, "seven");

        var saved = JsonConvert.SerializeObject(remember);
        var loaded = JsonConvert.DeserializeObject<Remember>(saved);

        // The cache holds the JSON text of the string, so the saved node nests escaped quotes.
        Assert.Contains("\"Cache\":\"\\\"seven\\\"\"", saved);
        Assert.Equal(Resources.Node_Remember_Obsolete_Warning, loaded.ToolTipText);
        gate.Value = false;
        Assert.Equal("seven", Run(loaded, null));
    }

    [Fact]
    public void DamagedCacheWarnsAndIsCleared()
    {
        var remember = new Remember { Cache = "not json" };
        gate.Value = false;

        Assert.Null(Run(remember, null));
        Assert.Equal(ElementState.Warning, remember.State);
        Assert.Equal("", remember.Cache);
        // Cache is now "", which JsonConvert reads as no token, and FromJson maps that to null
        // without a second failure.
        Assert.Null(Run(remember, null));
    }

    [Fact]
    public void DisposeUnregistersTheCallback()
    {
        var remember = new Remember();
        Run(remember, 7);

        remember.Dispose();
        // Dispose has removed the callback under the node's GUID, so this "8" reaches no one and
        // the cache stays "7".
        DataBridge.BridgeData(remember.GUID.ToString(), "8");

        Assert.Equal("7", remember.Cache);
    }

    [Fact]
    public void CachingFunctionsKeepOnlyWhatRoundTripsThroughJson()
    {
        // The nested int array passes through the IList recursion. A plain object fails because
        // its type code, Object, lies outside the SByte to Decimal range.
        Assert.True(CachingFunctions.CanInputObjectBeCached(new List<object> { null, "a", true, 2.5, new[] { 1 } }));
        Assert.False(CachingFunctions.CanInputObjectBeCached(new List<object> { 1, new object() }));

        var other = new object();
        var passed = CachingFunctions.Remember(other, "1");
        Assert.Same(other, passed[">"]);
        Assert.Equal("1", passed["Cache"]);

        // Replayed values come back as JSON gives them: 1 as 1L and [] as an empty List<object>.
        // The date-like text stays a string because DateParseHandling is None.
        Assert.Equal(new List<object> { 1L, 2.5, "2020-01-01T00:00:00", new List<object>() },
            CachingFunctions.Remember(null, "[1,2.5,\"2020-01-01T00:00:00\",[]]")[">"]);
    }
}
