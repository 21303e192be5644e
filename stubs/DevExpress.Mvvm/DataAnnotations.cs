// Stand-in for DevExpress.Mvvm.DataAnnotations (DevExpress.Mvvm library): the attributes that steer
// ViewModelSource when it builds the run-time subclass of a POCO view model.
using System;

namespace DevExpress.Mvvm.DataAnnotations
{
    /// <summary>Marks a class written to be created through ViewModelSource.</summary>
    [AttributeUsage(AttributeTargets.Class, Inherited = false)]
    public class POCOViewModelAttribute : Attribute
    {
    }

    /// <summary>Command(false) keeps a public method from being offered as a command.</summary>
    [AttributeUsage(AttributeTargets.Method)]
    public class CommandAttribute : Attribute
    {
        public CommandAttribute() : this(true) { }

        public CommandAttribute(bool isCommand)
        {
            IsCommand = isCommand;
        }

        public bool IsCommand { get; private set; }

        /// <summary>Name of the generated command property; default is the method name + "Command".</summary>
        public string Name { get; set; }
    }

    /// <summary>A virtual get-only property with this attribute returns the service found in the view
    /// model's service container (and its parents', in the order SearchMode gives).</summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class ServicePropertyAttribute : Attribute
    {
        public ServicePropertyAttribute() { }

        public ServiceSearchMode SearchMode { get; set; }

        public string Key { get; set; }
    }
}
