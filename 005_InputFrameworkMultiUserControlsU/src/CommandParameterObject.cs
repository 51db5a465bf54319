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
        /// A command invoked by the device, without parameter (a text alone is the parameter,
        /// see above).
        /// </summary>
        public CommandParameterObject(object device)
            : this(device, null)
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

        /// <summary>
        /// Parameter of a command a control invoked: deviceOrEventArgs is the invoking device or
        /// the input event (e.g. TouchEventArgs) whose device it takes; target is the command
        /// target, if the control has one.
        /// </summary>
        public CommandParameterObject(object deviceOrEventArgs, object target, object parameterObject)
            : this(GetDevice(deviceOrEventArgs), parameterObject)
        {
            Target = target;
        }

        public object Device { get; }

        public object Target { get; }

        public object ParameterObject { get; }

        /// <summary>
        /// The parameter as text, e.g. a bound pen id 5 gives "5"; null without a parameter.
        /// </summary>
        public string Parameter => ParameterObject?.ToString();

        private static object GetDevice(object deviceOrEventArgs)
        {
            return deviceOrEventArgs is System.Windows.Input.InputEventArgs args ? args.Device : deviceOrEventArgs;
        }
    }
}
