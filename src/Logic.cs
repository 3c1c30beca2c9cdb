/*
 * Defines two deprecated Dynamo graph nodes and the view that gives one of them controls. Gate
 * compiles to an assignment that either forwards its input or outputs null, depending on a boolean
 * that the node's two radio buttons edit through two-way bindings. Remember compiles to a call to
 * CachingFunctions.Remember that receives the input plus the node's stored Cache string, and the
 * call returns a dictionary. The ">" entry of that dictionary becomes the output. The "Cache"
 * entry is sent through DataBridge to a callback registered under the node's GUID, and the
 * callback writes it back into Cache for the next build.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Dynamo.Controls;
using GenerativeDesign.Dynamo.Interfaces;
using GenerativeDesign.Dynamo.Nodes.Functions;
using GenerativeDesign.Dynamo.Nodes.Properties;
using Dynamo.Graph.Nodes;
using Dynamo.UI;
using Dynamo.Wpf;
using DesignScript.Builtin;
using DynamoServices;
using ProtoCore.AST.AssociativeAST;
using Newtonsoft.Json;
using VMDataBridge;
using AstFactory = ProtoCore.AST.AssociativeAST.AstFactory;
using HorizontalAlignment = System.Windows.HorizontalAlignment;
using VerticalAlignment = System.Windows.VerticalAlignment;

namespace GenerativeDesign
{
    [NodeName(@"Data.Gate")]
    [NodeDescription(@"Node_Gate_Description", typeof(Resources))]
    [NodeCategory(@"GenerativeDesign")]
    [InPortNames(">")]
    [InPortTypes("object")]
    [InPortDescriptions(typeof(Resources), @"Node_Gate_Input_Description")]
    [OutPortNames(">")]
    [OutPortTypes("object")]
    [OutPortDescriptions(typeof(Resources), @"Node_Gate_Output_Description")]
    [IsDesignScriptCompatible]
    [NodeDeprecated]
    public class Gate : NodeModel, IGate
    {
        /// <summary>
        /// Backing field for Value. It starts false on a new node and is restored from the
        /// "InputValue" JSON property when a saved graph loads.
        /// </summary>
        private bool value;

        // This call is required by the loader to recreate the node.
        [JsonConstructor]
        private Gate(IEnumerable<PortModel> inPorts, IEnumerable<PortModel> outPorts)
            : base(inPorts, outPorts)
        {
            // The loader constructor receives its ports from the saved graph through the base
            // constructor, so it does not call RegisterAllPorts. The deprecation warning is raised
            // here and in the public constructor, so both loaded and newly placed nodes show it.
            ShouldDisplayPreviewCore = false;
            Warning(Resources.Node_Gate_Obsolete_Warning, true);
        }

        [JsonProperty(@"InputValue")]
        public virtual bool Value
        {
            get
            {
                return value;
            }
            set
            {
                // Only a real change continues. The bindings can write back the value already
                // held, and that write then raises no modification or change notification.
                if (!this.value.Equals(value))
                {
                    this.value = value;
                    // Marking the node modified makes the graph rebuild its AST with the new gate
                    // state. The property-changed event keeps both radio buttons in sync.
                    ClearDirtyFlag();
                    OnNodeModified();
                    RaisePropertyChanged("Value");
                }
            }
        }

        public Gate()
        {
            // The field is already false, so this assignment returns early at the equality check
            // and raises no events before the ports exist.
            Value = false;

            RegisterAllPorts();
            ShouldDisplayPreviewCore = false;

            Warning(Resources.Node_Gate_Obsolete_Warning, true);
        }

        public override IEnumerable<AssociativeNode> BuildOutputAst(List<AssociativeNode> inputAstNodes)
        {
            // Closed gate: the output is assigned null whatever the input is. Open gate: the
            // output is assigned the input's AST node directly, so downstream nodes receive the
            // input unchanged.
            if (!Value)
            {
                return new[] { AstFactory.BuildAssignment(GetAstIdentifierForOutputIndex(0), AstFactory.BuildNullNode()) };
            }
            return new[] { AstFactory.BuildAssignment(GetAstIdentifierForOutputIndex(0), inputAstNodes[0]) };
        }
    }

    public class GateNodeViewCustomization : INodeViewCustomization<Gate>
    {
        /// <summary>
        /// At run-time, this method is called during the node
        /// creation. Use this method to customize the node's
        /// UI by adding custom UI elements to the node's input grid.
        /// </summary>
        /// <param name="model">The NodeModel representing the node's core logic.</param>
        /// <param name="nodeView">The NodeView representing the node in the graph.</param>
        public void CustomizeView(Gate model, NodeView nodeView)
        {
            var trueButton = new System.Windows.Controls.RadioButton();
            var falseButton = new System.Windows.Controls.RadioButton();

            // Both buttons share the same style, looked up from Dynamo's shared modern dictionary.
            trueButton.Style = falseButton.Style =
                (System.Windows.Style) SharedDictionaryManager.DynamoModernDictionary["RadioButton"];

            // A fresh GUID as the group name makes each node's pair of buttons exclusive only with
            // each other, not with the buttons of other Gate nodes in the same window.
            var radioButtonGroup = Guid.NewGuid().ToString();
            trueButton.GroupName = radioButtonGroup;
            falseButton.GroupName = radioButtonGroup;

            trueButton.Content = Resources.Node_Gate_Open;
            trueButton.Padding = new System.Windows.Thickness(0, 0, 12, 0);

            falseButton.Content = Resources.Node_Gate_Close;
            falseButton.Padding = new System.Windows.Thickness(0);

            var wrapPanel = new System.Windows.Controls.WrapPanel()
            {
                HorizontalAlignment = HorizontalAlignment.Stretch,
                VerticalAlignment = VerticalAlignment.Stretch,
                Margin = new System.Windows.Thickness(10, 5, 10, 0),
                Orientation = System.Windows.Controls.Orientation.Horizontal
            };

            wrapPanel.Children.Add(trueButton);
            wrapPanel.Children.Add(falseButton);

            nodeView.inputGrid.Children.Add(wrapPanel);

            falseButton.DataContext = model;
            trueButton.DataContext = model;
            // The true button's checked state is bound two-way to Value. The false button's
            // binding, below, routes Value through the InverseBoolDisplay converter in both
            // directions.
            var trueBinding = new System.Windows.Data.Binding("Value") { Mode = System.Windows.Data.BindingMode.TwoWay };
            trueButton.SetBinding(System.Windows.Controls.Primitives.ToggleButton.IsCheckedProperty, trueBinding);

            var falseBinding = new System.Windows.Data.Binding("Value")
            {
                Mode = System.Windows.Data.BindingMode.TwoWay,
                Converter = new InverseBoolDisplay()
            };
            falseButton.SetBinding(System.Windows.Controls.Primitives.ToggleButton.IsCheckedProperty, falseBinding);
        }

        /// <summary>
        /// At run-time, this method is called when the node is
        /// removed from the graph. You can use this method to
        /// cleanup any allocated resources.
        /// </summary>
        public void Dispose()
        {
        }
    }

    [NodeName(@"Data.Remember")]
    [NodeDescription(@"Node_Remember_Description", typeof(Resources))]
    [NodeCategory(@"GenerativeDesign")]
    [InPortNames(">")]
    [InPortTypes("object")]
    [InPortDescriptions(typeof(Resources), @"Node_Remember_Input_Description")]
    [OutPortNames(">")]
    [OutPortTypes("object")]
    [OutPortDescriptions(typeof(Resources), @"Node_Remember_Output_Description")]
    [IsDesignScriptCompatible]
    [RegisterForTrace]
    [NodeDeprecated]
    public class Remember : NodeModel, IRemember
    {
        /// <summary>
        /// Holds the remembered value as a string and is persisted as "Cache". The setter coerces
        /// null to "", so the field is never null.
        /// </summary>
        private string _cache = "";
        private string _updatedToolTipText = "";

        /// <summary>
        /// These hold the full type name of the built-in Dictionary and its ValueAtKey method name,
        /// which are used to emit the key lookups in BuildOutputAst.
        /// </summary>
        private static readonly string BuiltinDictionaryTypeName = typeof(DesignScript.Builtin.Dictionary).FullName;
        private static readonly string BuiltinDictionaryGet = nameof(DesignScript.Builtin.Dictionary.ValueAtKey);
        private bool _deactivateNode;

        // This call is required by the loader to recreate the node.
        [JsonConstructor]
        private Remember(IEnumerable<PortModel> inPorts, IEnumerable<PortModel> outPorts)
            : base(inPorts, outPorts)
        {
            // The State handler is attached in both constructors, so loaded and new nodes react
            // the same way.
            PropertyChanged += OnPropertyChanged;
            Warning(Resources.Node_Remember_Obsolete_Warning, true);
        }

        public Remember()
        {
            RegisterAllPorts();

            PropertyChanged += OnPropertyChanged;
            Warning(Resources.Node_Remember_Obsolete_Warning, true);
        }

        private void OnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(State))
            {
                // When the node's state changes to Warning, the stored cache is emptied.
                if (State == ElementState.Warning)
                {
                    Cache = "";
                }
            }
        }

        [JsonProperty("Cache")]
        public string Cache
        {
            get => _cache;
            set
            {
                // Null is treated as "". The node is marked modified only when the text actually
                // changes, so repeated identical callbacks cause no rebuild.
                var newValue = value ?? "";
                if (newValue != _cache)
                {
                    _cache = newValue;
                    MarkNodeAsModified();
                }
            }
        }

        protected override void OnBuilt()
        {
            base.OnBuilt();
            // The callback key is the GUID string, which must match the id passed to
            // GenerateBridgeDataAst below. Dispose unregisters the same key.
            DataBridge.Instance.RegisterCallback(GUID.ToString(), DataBridgeCallback);
        }

        /// <summary>
        /// At run-time, this method is called when the node is
        /// removed from the graph. You can use this method to
        /// cleanup any allocated resources.
        /// </summary>
        public override void Dispose()
        {
            base.Dispose();
            DataBridge.Instance.UnregisterCallback(GUID.ToString());
        }

        public override IEnumerable<AssociativeNode> BuildOutputAst(List<AssociativeNode> inputAstNodes)
        {
            if (_deactivateNode)
            {
                return new[] { AstFactory.BuildAssignment(GetAstIdentifierForOutputIndex(0), AstFactory.BuildNullNode()) };
            }

            var resultantAstNodes = new List<AssociativeNode>();

            // The current Cache is embedded as a string literal. A value stored by an earlier run
            // is therefore an argument of the next run.
            var arguments = new List<AssociativeNode> { inputAstNodes[0], AstFactory.BuildStringNode(Cache) };
            var assocNode = AstFactory.BuildFunctionCall<object, string, Dictionary<string, object>>(CachingFunctions.Remember, arguments);

            // The dictionary result is assigned once to "<GUID>_func", and both lookups read that
            // identifier, so Remember is invoked a single time per execution.
            var funcIdentifierNode = AstFactory.BuildIdentifier(GUID + "_func");
            resultantAstNodes.Add(AstFactory.BuildAssignment(funcIdentifierNode, assocNode));

            // Build Function results
            var operationResult = AstFactory.BuildFunctionCall(
                BuiltinDictionaryTypeName,
                BuiltinDictionaryGet,
                new List<AssociativeNode> { funcIdentifierNode, AstFactory.BuildStringNode(">") });
            // The node's only output is the dictionary entry under ">".
            resultantAstNodes.Add(AstFactory.BuildAssignment(GetAstIdentifierForOutputIndex(0), operationResult));

            // Build Cache result
            var cacheResult = AstFactory.BuildFunctionCall(
                BuiltinDictionaryTypeName,
                BuiltinDictionaryGet,
                new List<AssociativeNode> { funcIdentifierNode, AstFactory.BuildStringNode("Cache") });

            // The "Cache" entry goes through DataBridge to DataBridgeCallback. The resulting loop
            // is: execution, then callback, then Cache updated and node modified, then the next
            // AST carries the new cache.
            resultantAstNodes.Add(AstFactory.BuildAssignment(
                AstFactory.BuildIdentifier(GUID + "_db"),
                DataBridge.GenerateBridgeDataAst(GUID.ToString(), cacheResult)));

            return resultantAstNodes;
        }

        private void DataBridgeCallback(object callbackObject)
        {
            // Only objects accepted by CanInputObjectBeCached are stored. A non-string object
            // becomes null through "as", and the setter turns null into "", clearing the cache.
            if (CachingFunctions.CanInputObjectBeCached(callbackObject))
            {
                Cache = callbackObject as string;
            }
        }
    }
}
