// Stand-in for the host's WPF view types that the Gate's view customization uses: compiled, never run here.
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using Dynamo.Controls;
using Dynamo.Graph.Nodes;

namespace Dynamo.Controls
{
    public class NodeView : UserControl
    {
        public Grid inputGrid = new Grid();
    }

    public class InverseBoolDisplay : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) => !(bool)value;

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => !(bool)value;
    }
}

namespace Dynamo.UI
{
    public static class SharedDictionaryManager
    {
        /// <summary>
        /// This is null until something sets it in this stub. Dynamo's property loads its shared
        /// style dictionary when first read.
        /// </summary>
        public static ResourceDictionary DynamoModernDictionary { get; set; }
    }
}

namespace Dynamo.Wpf
{
    public interface INodeViewCustomization<in T> : IDisposable where T : NodeModel
    {
        void CustomizeView(T model, NodeView nodeView);
    }
}
