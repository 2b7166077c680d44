using Autodesk.Revit.DB;
using System;
using System.Collections.Generic;

namespace Flex.Desktop.Addin.ViewModels
{
    /// <summary>
    /// Instances sort by Name with String.CompareTo, which is culture-sensitive. Type and
    /// ParameterId play no part in the ordering.
    /// </summary>
    public class ParameterViewModel : IComparable<ParameterViewModel>
    {
        /// <summary>
        /// Property examples are "Type Name, Family Name, Category Name. These are not localised.
        /// </summary>
        public string Name { get; }
        public TypeOrInstance Type { get; }
        
        public ElementId ParameterId { get; }

        public ParameterViewModel(TypeOrInstance type, ElementId parameterId, string name)
        {
            Type = type;
            Name = name;
            ParameterId = parameterId;
        }

        public override string ToString()
        {
            return Name;
        }

        public int CompareTo(ParameterViewModel other)
        {
            // Both this Name and other must be non-null, or a NullReferenceException is thrown.
            return Name.CompareTo(other.Name);
        }
    }

    /// <summary>
    /// Two parameters count as equal when their names match ignoring case under the current
    /// culture, whatever their Type or ParameterId.
    /// </summary>
    class ParameterViewModelNameComparer : IEqualityComparer<ParameterViewModel>
    {
        public bool Equals(ParameterViewModel x, ParameterViewModel y)
        {
            return String.Equals(x.Name, y.Name, StringComparison.CurrentCultureIgnoreCase);
        }

        public int GetHashCode(ParameterViewModel obj)
        {
            return StringComparer.CurrentCultureIgnoreCase.GetHashCode(obj.Name);
        }
    }
    /// <summary>
    /// This class enables the dynamic availability of parameters with the use of Visual State Manager for binding.
    /// The dynamic availablility of parameters is achieved by using the generic "Type" as the state manager.
    /// The binding is achieved by using a proxy binding mechanism.
    /// 
    /// Because the parameter list is stored centrally and dynamically based on the generic type and not the actual type, we only ever need one instance  which we generate
    /// in advance. So all types can use the same list. We also bind the second combo box to the first combo box to selecte the generic type. To persist the values with 
    /// defaults between dynamic type updates, we also need to bind the proxy property to the parameter. This means that we've effecitvly bound a property that exists at 
    /// this level rather than vi its derived type, which means we can use the same generic list, because we're just binding the parameter selected. We can still get to 
    /// the generic type to determine what kind of parameter was actually bound.
    /// </summary>
    public class ParameterProxy
    {

        public ParameterViewModel Parameter { get; set; }

        /// <summary>
        /// Parameter stays null when the proxy is built with this constructor.
        /// </summary>
        public ParameterProxy() { }

        public ParameterProxy(ParameterViewModel parameter)
        {
            Parameter = parameter;
        }
    }
}
