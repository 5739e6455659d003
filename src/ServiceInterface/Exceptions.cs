/*
 * Exception types the test bench raises for its failure cases: no working setup, a package no
 * fixture can import, a failed setup conversion, an unresolved application test, a missing on-hand
 * setup, calibration in progress, standby switched off, an aborted iteration and a helper program
 * that cannot start. Eight derive from Exception; the two standby types derive from
 * SetupException, brought in from the Spa primitives service interface, and wrap the setup error
 * behind the switch-off. Types that carry context keep their constructor arguments in properties
 * only the class can set, and also format them into Message.
 */
using System;
using Agilent.B1500.Instrumentation.Models.Spa.Primitives.ServiceInterface;

namespace Agilent.B1500.Test.Bench.ServiceInterface
{
    public class NoWorkingTestSetupException : Exception
    {
        public NoWorkingTestSetupException() : base("No test setup is working.") { }
    }

    public class InvalidTestSetupImportException : Exception
    {
        public InvalidTestSetupImportException() : base("No fixture can import the test setup in this package.") { }
    }

    public class TestSetupConversionFailureException : Exception
    {
        /// <summary>
        /// The message puts the title before the model even though the constructor takes the model
        /// first, so model "m1" and title "t1" give "Test setup 't1' cannot be converted for model
        /// 'm1'."
        /// </summary>
        public TestSetupConversionFailureException(string model, string title, Exception inner)
            : base(string.Format("Test setup '{0}' cannot be converted for model '{1}'.", title, model), inner)
        {
            Model = model;
            Title = title;
        }

        public string Model { get; private set; }
        public string Title { get; private set; }
    }

    public class UnresolvedApplicationTestException : Exception
    {
        /// <summary>
        /// Both names are formatted into the message and kept as properties, so a handler can read
        /// them without parsing the text.
        /// </summary>
        public UnresolvedApplicationTestException(string testName, string keywordBody, Exception inner)
            : base(string.Format("Application test '{0}' uses '{1}', which cannot be found.", testName, keywordBody), inner)
        {
            TestName = testName;
            KeywordBody = keywordBody;
        }

        public string TestName { get; private set; }
        public string KeywordBody { get; private set; }
    }

    public class MissingOnhandSetupException : Exception
    {
        /// <summary>
        /// The profile name comes first and the list name second, matching the message's order.
        /// </summary>
        public MissingOnhandSetupException(string profileName, string listName)
            : base(string.Format("On-hand setup '{0}' is not in list '{1}'.", profileName, listName))
        {
            ProfileName = profileName;
            ListName = listName;
        }

        public string ProfileName { get; private set; }
        public string ListName { get; private set; }
    }

    public class CalibratingException : Exception
    {
        public CalibratingException() : base("The analyzer is calibrating.") { }
    }

    /// <summary>
    /// Reports that high-voltage standby was switched off because of the inner setup error.
    /// </summary>
    public class HighVoltageStandbyOffException : SetupException
    {
        /// <summary>
        /// The null check keeps the concatenation from reading Message on a null inner; a null
        /// inner gives the prefix with an empty tail, "High-voltage standby was switched off: ".
        /// </summary>
        public HighVoltageStandbyOffException(SetupException inner)
            : base("High-voltage standby was switched off: " + (inner == null ? "" : inner.Message), inner) { }
    }

    /// <summary>
    /// Reports that standby was switched off after an emergency reset or a communication error.
    /// </summary>
    public class EmergencyStandbyOffException : SetupException
    {
        /// <summary>
        /// Builds the message the same way as the high-voltage variant: a null inner gives the bare
        /// prefix, otherwise the inner message is appended after the colon.
        /// </summary>
        public EmergencyStandbyOffException(SetupException inner)
            : base("Standby was switched off after an emergency: " + (inner == null ? "" : inner.Message), inner) { }
    }

    public class IterationAbortedException : Exception
    {
        public IterationAbortedException() : base("The iteration was aborted.") { }

        /// <summary>
        /// Unlike the parameterless form, whose message has no colon, this appends the inner
        /// message; a null inner leaves the text ending in ": ".
        /// </summary>
        public IterationAbortedException(Exception inner)
            : base("The iteration was aborted: " + (inner == null ? "" : inner.Message), inner) { }
    }

    public class IterationExecutableInvocationException : Exception
    {
        public IterationExecutableInvocationException(string path, Exception inner)
            : base(string.Format("Helper program '{0}' cannot be started.", path), inner)
        {
            Path = path;
        }

        public string Path { get; private set; }
    }
}
