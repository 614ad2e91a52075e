using System;
using System.Windows.Controls;
using System.Windows;
using System.IO;
using System.Windows.Data;

namespace FlexInfoTool
{
    /// <summary>
    /// Builds bindings in code with an explicit Source, which overrides the target's DataContext.
    /// PropertyChanged pushes two-way edits back on every change rather than on focus loss. On the
    /// one-way binding the trigger has no effect, since it only governs target-to-source updates.
    /// The converter runs in both directions and receives ConverterParameter unchanged.
    /// </summary>
    static class BindingHelper
    {

        /// <summary>
        /// Creates a Binding that has <see cref="BindingMode.TwoWay"/>, 
        /// <see cref="UpdateSourceTrigger.PropertyChanged"/>, and 
        /// the given Source and Path.
        /// </summary>
        public static Binding CreateTwoWayBinding(object Source, string Path)
        {
            // Create a binding with the standard settings
            return new Binding()
            {
                Source = Source,
                Path = new PropertyPath(Path),
                Mode = BindingMode.TwoWay,
                UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged,
            };
        }
        
        /// <summary>
        /// Creates a Binding that has <see cref="BindingMode.TwoWay"/>, 
        /// <see cref="UpdateSourceTrigger.PropertyChanged"/>, the given Source and
        /// Path, and a value converter and converter parameter.
        /// </summary>
        public static Binding CreateTwoWayBindingWithConverter(object Source, string Path, IValueConverter Converter, object ConverterParameter)
        {
            // Create a binding with the standard settings,
            // with an IValueConverter and converter parameter
            return new Binding()
            {
                Source = Source,
                Path = new PropertyPath(Path),
                Mode = BindingMode.TwoWay,
                UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged,
                Converter = Converter,
                ConverterParameter = ConverterParameter
            };
        }

        /// <summary>
        /// Creates a Binding that has <see cref="BindingMode.OneWay"/>, 
        /// <see cref="UpdateSourceTrigger.PropertyChanged"/>, and 
        /// the given Source and Path.
        /// </summary>
        public static Binding CreateOneWayBinding(object Source, string Path)
        {
            // Create a binding with the standard settings
            return new Binding()
            {
                Source = Source,
                Path = new PropertyPath(Path),
                Mode = BindingMode.OneWay,
                UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged,
            };
        }
    }
}
