// Stand-in for Xceed's WPF Toolkit property grid attribute ExpandableObject (a Windows-only UI library):
// it marks a property whose own properties the grid shows under it. Nothing is drawn here.
using System;

namespace Xceed.Wpf.Toolkit.PropertyGrid.Attributes
{
    [AttributeUsage(AttributeTargets.Property)]
    public class ExpandableObjectAttribute : Attribute
    {
    }
}
