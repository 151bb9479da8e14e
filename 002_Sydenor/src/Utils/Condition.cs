using System;

namespace Sydenor.Utils
{
    /// <summary>
    /// A rule that an input value must pass, with the message shown when it fails.
    /// </summary>
    public abstract class Condition
    {
        private readonly string message;

        protected Condition(string message)
        {
            this.message = message;
        }

        public abstract bool Validate(object value);

        public virtual string GetErrorMessage() => message;
    }

    /// <summary>
    /// A condition whose message is built on each failure, e.g. from bounds that change.
    /// </summary>
    public abstract class ConditionWithDynamicErrorMessage : Condition
    {
        private readonly Func<string> getErrorMessageFunc;

        protected ConditionWithDynamicErrorMessage(Func<string> getErrorMessageFunc) : base(null)
        {
            this.getErrorMessageFunc = getErrorMessageFunc;
        }

        public override string GetErrorMessage() => getErrorMessageFunc();
    }
}
