using System;

namespace Microsoft.Tools.WICGrinder
{
    /// <summary>
    /// Outcome of a test, from best to worst; the default value is Finished_Pass.
    /// </summary>
    public enum TestStatus
    {
        Finished_Pass,
        Finished_Inconclusive,
        Incomplete,
        Finished_Fail
    }

    public enum MessageType
    {
        Error,
        Warning,
        Alert,
        Information
    }

    /// <summary>
    /// Marks a property of a test action that a script may set by name.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class ParamAttribute : Attribute
    {
        private bool _Mandatory;

        public bool Mandatory
        {
            get { return _Mandatory; }
            set { _Mandatory = value; }
        }
    }

    /// <summary>
    /// Base of every action a script can name; the runner sets testLogger before Perform.
    /// </summary>
    public abstract class TestAction
    {
        public TestLogger testLogger;

        public abstract TestStatus Perform();
    }

    public static class Util
    {
        /// <summary>
        /// Folds one result into the status so far: the worse of the two wins.
        /// </summary>
        public static TestStatus AggregateStatus(TestStatus result, TestStatus soFar)
        {
            return (result > soFar) ? result : soFar;
        }
    }
}
