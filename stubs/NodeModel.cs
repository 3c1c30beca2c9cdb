// Stand-in for the host's node model (Dynamo.Graph.Nodes) and its node attributes: what the plug-in's
// nodes call, with ports made from their attributes and the id and ports kept in the graph file.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json;
using ProtoCore.AST.AssociativeAST;

namespace Dynamo.Graph.Nodes
{
    /// <summary>
    /// This stub has only three states. Dynamo's ElementState has more, such as Error.
    /// </summary>
    public enum ElementState { Active, Warning, PersistentWarning }

    public class PortModel
    {
        public PortModel(string name) { Name = name; }
        public string Name { get; }
    }

    [JsonObject(MemberSerialization.OptIn)]
    public abstract class NodeModel : INotifyPropertyChanged, IDisposable
    {
        private ElementState state;

        protected NodeModel() { }

        protected NodeModel(IEnumerable<PortModel> inPorts, IEnumerable<PortModel> outPorts)
        {
            InPorts = inPorts.ToList();
            OutPorts = outPorts.ToList();
        }

        public event PropertyChangedEventHandler PropertyChanged;

        [JsonProperty("Id")]
        public Guid GUID { get; private set; } = Guid.NewGuid();

        [JsonProperty]
        public List<PortModel> InPorts { get; private set; }

        [JsonProperty]
        public List<PortModel> OutPorts { get; private set; }

        public bool IsModified { get; private set; }

        public bool ShouldDisplayPreviewCore { get; protected set; } = true;

        public string ToolTipText { get; private set; } = "";

        public ElementState State
        {
            get => state;
            private set
            {
                if (state != value)
                {
                    state = value;
                    RaisePropertyChanged(nameof(State));
                }
            }
        }

        public abstract IEnumerable<AssociativeNode> BuildOutputAst(List<AssociativeNode> inputAstNodes);

        public IdentifierNode GetAstIdentifierForOutputIndex(int outputIndex) =>
            AstFactory.BuildIdentifier(GUID + "_out" + outputIndex);

        protected internal virtual void OnBuilt() { }

        public void Warning(string message, bool isPersistent = false)
        {
            ToolTipText = message;
            State = isPersistent ? ElementState.PersistentWarning : ElementState.Warning;
        }

        protected void RegisterAllPorts()
        {
            InPorts = Ports(GetType().GetCustomAttribute<InPortNamesAttribute>().Names);
            OutPorts = Ports(GetType().GetCustomAttribute<OutPortNamesAttribute>().Names);
        }

        private static List<PortModel> Ports(string[] names) => names.Select(name => new PortModel(name)).ToList();

        /// <summary>
        /// These three only flip IsModified here. In Dynamo, marking a node modified also raises
        /// the node's Modified event, so the graph can run again.
        /// </summary>
        public void ClearDirtyFlag() => IsModified = false;

        public void OnNodeModified() => IsModified = true;

        public void MarkNodeAsModified() => IsModified = true;

        protected void RaisePropertyChanged(string propertyName) =>
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));

        /// <summary>
        /// This does nothing in this stub. Dynamo's NodeModel.Dispose also raises the node's
        /// Disposed event.
        /// </summary>
        public virtual void Dispose() { }
    }

    public class InPortNamesAttribute : Attribute
    {
        public InPortNamesAttribute(params string[] names) { Names = names; }
        public string[] Names { get; }
    }

    public class OutPortNamesAttribute : Attribute
    {
        public OutPortNamesAttribute(params string[] names) { Names = names; }
        public string[] Names { get; }
    }

    /// <summary>
    /// These attributes discard their arguments in this stub. Dynamo's attributes keep them, as the
    /// name, description, category and port details the library shows.
    /// </summary>
    public class NodeNameAttribute : Attribute { public NodeNameAttribute(string name) { } }

    public class NodeDescriptionAttribute : Attribute { public NodeDescriptionAttribute(string id, Type resources) { } }

    public class NodeCategoryAttribute : Attribute { public NodeCategoryAttribute(string category) { } }

    public class InPortTypesAttribute : Attribute { public InPortTypesAttribute(params string[] types) { } }

    public class OutPortTypesAttribute : Attribute { public OutPortTypesAttribute(params string[] types) { } }

    public class InPortDescriptionsAttribute : Attribute { public InPortDescriptionsAttribute(Type resources, params string[] ids) { } }

    public class OutPortDescriptionsAttribute : Attribute { public OutPortDescriptionsAttribute(Type resources, params string[] ids) { } }

    public class IsDesignScriptCompatibleAttribute : Attribute { }

    public class NodeDeprecatedAttribute : Attribute { }
}

namespace DynamoServices
{
    public class RegisterForTraceAttribute : Attribute { }
}
