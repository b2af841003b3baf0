using System;

namespace ZenlaLio
{
    [Serializable]
    public class InvalidValueException : Exception
    {
        public string Parameter { get; }
        public string Value { get; }

        /// <summary>
        /// A value the monitor does not offer was given for parameter.
        /// </summary>
        public InvalidValueException(string parameter, string value)
            : base($"{parameter}: {value}")
        {
            Parameter = parameter;
            Value = value;
        }
    }
}
