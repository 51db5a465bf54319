namespace InputFramework.MultiUserControls.Utilities
{
    /// <summary>
    /// What a DelegateCommand hands to its targets: the input device that invoked the command
    /// (if any) and the command parameter.
    /// </summary>
    public class CommandParameterObject
    {
        public CommandParameterObject()
        {
        }

        public CommandParameterObject(string parameter)
            : this(null, parameter)
        {
        }

        /// <summary>
        /// The device is kept as object, so this class loads where PresentationCore is missing;
        /// callers test it with "is TouchDevice" and the like.
        /// </summary>
        public CommandParameterObject(object device, object parameterObject)
        {
            Device = device;
            ParameterObject = parameterObject;
        }

        public object Device { get; }

        public object ParameterObject { get; }

        /// <summary>
        /// The parameter as text, e.g. a bound pen id 5 gives "5"; null without a parameter.
        /// </summary>
        public string Parameter => ParameterObject?.ToString();
    }
}
