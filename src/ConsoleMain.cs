/*
 * Runs XML test scripts named on the command line and folds their results into one TestStatus. Run
 * passes each file to RunScript, which loads it and hands each element under the root to RunEntry.
 * RunEntry gets a TestAction from ScriptObjectFactory, gives it the logger and calls Perform.
 * Util.AggregateStatus combines the results so the worst status wins. Each script and each entry
 * writes its lines inside its own logger text group. With no arguments, usage text lists each
 * action type and its Param-marked properties.
 */
using System;
using System.ComponentModel;
using System.Reflection;
using System.Xml;

namespace Microsoft.Tools.WICGrinder
{
    /// <summary>
    /// Runs scripts from the command line; the GUI runs its scripts through Run as well.
    /// </summary>
    public class ConsoleMain
    {
        public static void main(string[] args)
        {
            if (args.Length == 0)
            {
                PrintUsage();
                return;
            }
            Run(args, new TestLogger(Console.Out));
        }

        /// <summary>
        /// Runs each script in turn, folds their statuses and logs the overall status last.
        /// </summary>
        public static TestStatus Run(string[] scripts, TestLogger logger)
        {
            // default(TestStatus) is Finished_Pass, the best value, so it does not change the
            // fold; an empty script list reports Finished_Pass. For example, Pass, then
            // Incomplete, then Inconclusive gives Incomplete.
            TestStatus allStatus = default(TestStatus);
            foreach (string script in scripts)
            {
                allStatus = Util.AggregateStatus(RunScript(script, logger), allStatus);
            }
            logger.WriteLine("Overall status: " + allStatus, MessageType.Information);
            return allStatus;
        }

        /// <summary>
        /// Runs every element under the script's root as one action, relative paths being taken
        /// from the Scripts folder. A script that cannot be read fails.
        /// </summary>
        private static TestStatus RunScript(string filename, TestLogger logger)
        {
            XmlDocument script = new XmlDocument();
            try
            {
                script.Load(filename);
            }
            catch (Exception e)
            {
                logger.WriteLine("Could not read script '" + filename + "': " + e.Message, MessageType.Error);
                // This returns before BeginTextGroup, so a script that fails to load leaves no
                // group open.
                return TestStatus.Finished_Fail;
            }

            // A root with no child elements yields Finished_Pass.
            TestStatus allStatus = default(TestStatus);
            logger.BeginTextGroup("Script '" + filename + "'");
            foreach (XmlNode node in script.DocumentElement.ChildNodes)
            {
                // Comments, text and whitespace nodes under the root are skipped.
                if (node is XmlElement)
                {
                    allStatus = Util.AggregateStatus(RunEntry((XmlElement)node, logger), allStatus);
                }
            }
            logger.EndTextGroup();
            return allStatus;
        }

        /// <summary>
        /// Creates and performs one action; an entry that cannot be created, or whose Perform
        /// throws, fails.
        /// </summary>
        private static TestStatus RunEntry(XmlElement element, TestLogger logger)
        {
            logger.BeginTextGroup(element.Name);
            // The status starts as failed, so a null action or an exception from Perform stays
            // Finished_Fail.
            TestStatus status = TestStatus.Finished_Fail;
            TestAction action = ScriptObjectFactory.GetInst().CreateTestAction(element, logger);
            if (null != action)
            {
                // The logger is set before Perform so the action can write into this entry's
                // group.
                action.testLogger = logger;
                try
                {
                    status = action.Perform();
                }
                catch (Exception e)
                {
                    logger.WriteLine("Exception from test: " + e.Message, MessageType.Error);
                }
            }
            logger.WriteLine("Status: " + status, MessageType.Information);
            logger.EndTextGroup();
            return status;
        }

        private static void PrintUsage()
        {
            Console.WriteLine("Usage: CodecTester.exe script.xml [script.xml ...] | -gui");
            foreach (Type actionType in ScriptObjectFactory.GetInst().TestActions)
            {
                Console.WriteLine();
                Console.WriteLine(actionType.Name + ": " + DescriptionOf(actionType));
                foreach (PropertyInfo prop in actionType.GetProperties())
                {
                    // Only properties marked with ParamAttribute are printed, each flagged as
                    // mandatory or optional from the attribute.
                    ParamAttribute param = (ParamAttribute)Attribute.GetCustomAttribute(prop, typeof(ParamAttribute));
                    if (null != param)
                    {
                        Console.WriteLine("  " + prop.Name + (param.Mandatory ? " (mandatory): " : " (optional): ") + DescriptionOf(prop));
                    }
                }
            }
        }

        private static string DescriptionOf(MemberInfo member)
        {
            DescriptionAttribute description = (DescriptionAttribute)Attribute.GetCustomAttribute(member, typeof(DescriptionAttribute));
            // A member without a DescriptionAttribute prints an empty description.
            return (null == description) ? "" : description.Description;
        }
    }
}
