/*
 * xUnit tests that cover usage output, element-to-action binding, and whole script runs through
 * ConsoleMain.Run, using temporary script files and a StringWriter log. They also check the status
 * fold, logger indentation and the GUI's child window. RecordingAction is a test-only action,
 * declared in the static constructor, that either logs its Message or throws it.
 */
using System;
using System.IO;
using System.Windows.Forms;
using System.Xml;
using Microsoft.Tools.WICGrinder;
using Xunit;

public class RecordingAction : TestAction
{
    /// <summary>
    /// Static so that it counts runs across the instances the factory creates; the test that checks
    /// it resets it first.
    /// </summary>
    public static int Runs;
    private String _Message;
    private bool _Throw;

    [Param(Mandatory = true)]
    public String Message { get { return _Message; } set { _Message = value; } }

    [Param(Mandatory = false)]
    public bool Throw { get { return _Throw; } set { _Throw = value; } }

    public override TestStatus Perform()
    {
        // It throws before Runs is incremented, so an entry that throws is not counted.
        if (Throw)
            throw new InvalidOperationException(Message);
        Runs++;
        testLogger.WriteLine(Message, MessageType.Information);
        return TestStatus.Finished_Pass;
    }
}

public class ScriptTests
{
    /// <summary>
    /// Runs once before the first test in this class. The usage test expects both managed bitmap
    /// actions to be listed after this call.
    /// </summary>
    static ScriptTests()
    {
        ManagedDeclarations.PerformDeclarations();
        ScriptObjectFactory.GetInst().DeclareTestAction(typeof(RecordingAction));
    }

    static string WriteScript(string body)
    {
        string path = Path.GetTempFileName();
        // The Script root lets a body hold several sibling elements, because XML allows only one
        // root.
        File.WriteAllText(path, "<Script>" + body + "</Script>");
        return path;
    }

    static TestStatus Run(StringWriter log, params string[] scripts)
    {
        return ConsoleMain.Run(scripts, new TestLogger(log));
    }

    [Fact]
    public void UsageListsDeclaredActionsAndTheirParams()
    {
        StringWriter output = new StringWriter();
        TextWriter console = Console.Out;
        // Captures the usage text written to the console; the finally block restores the console
        // even if main throws.
        Console.SetOut(output);
        try { ConsoleMain.main(new string[0]); }
        finally { Console.SetOut(console); }

        string text = output.ToString();
        Assert.Contains("ManagedBitmapDecoderTests: Tests Managed Decoder by loading 'Filename'.", text);
        Assert.Contains("ManagedBitmapEncoderTests: Tests Managed Encoder by re-encoding 'Filename' with each encoder.", text);
        Assert.Contains("  Render (mandatory): If true, we render the global thumbnail and preview.", text);
        Assert.Contains("  EnumerateMetadata (optional): Enumerate through metadata?", text);
    }

    [Fact]
    public void ScriptElementCreatesDecoderWithParamsBound()
    {
        XmlDocument script = new XmlDocument();
        script.LoadXml("<ManagedBitmapDecoderTests Filename='photo.jpg' Render='false'/>");
        TestAction action = ScriptObjectFactory.GetInst().CreateTestAction(script.DocumentElement, new TestLogger(new StringWriter()));

        ManagedBitmapDecoderTests decoder = Assert.IsType<ManagedBitmapDecoderTests>(action);
        Assert.Equal("photo.jpg", decoder.Filename);
        Assert.False(decoder.Render);
        Assert.True(decoder.EnumerateMetadata);
    }

    [Fact]
    public void BadEntriesFailWithoutRunningAndTheScriptGoesOn()
    {
        RecordingAction.Runs = 0;
        StringWriter log = new StringWriter();
        // Trace: no Message, unknown Nope, unknown Colour, unparsable Throw, and a thrown "boom"
        // each fail. The comment node creates nothing, and only the last element runs, so Runs is
        // 1 and the status is Finished_Fail.
        TestStatus status = Run(log, WriteScript(
            "<RecordingAction/><Nope/><RecordingAction Message='a' Colour='x'/>" +
            "<RecordingAction Message='a' Throw='maybe'/><RecordingAction Message='boom' Throw='true'/>" +
            "<!-- comment --><RecordingAction Message='ran'/>"));

        string text = log.ToString();
        Assert.Equal(TestStatus.Finished_Fail, status);
        Assert.Equal(1, RecordingAction.Runs);
        Assert.Contains("Error: Mandatory parameter 'Message' missing from 'RecordingAction'", text);
        Assert.Contains("Error: Unknown action 'Nope'", text);
        Assert.Contains("Error: Unknown parameter 'Colour' of 'RecordingAction'", text);
        Assert.Contains("Error: Bad value 'maybe' for parameter 'Throw'", text);
        Assert.Contains("Error: Exception from test: boom", text);
        // Four spaces mean two text groups are open when the action logs.
        Assert.Contains("    Information: ran", text);
    }

    [Fact]
    public void UnreadableScriptFailsAndTheNextStillRuns()
    {
        string good = WriteScript("<RecordingAction Message='ran'/>");
        StringWriter log = new StringWriter();
        // The same log is reused, so the text asserted later holds both runs.
        Assert.Equal(TestStatus.Finished_Pass, Run(log, good));
        // "<Script" is not well-formed XML. It fails, yet the good script after it still runs.
        Assert.Equal(TestStatus.Finished_Fail, Run(log, WriteScript("<Script"), good));

        string text = log.ToString();
        Assert.Contains("Error: Could not read script", text);
        // EndsWith checks that the overall status line is the last line written.
        Assert.EndsWith("Information: Overall status: Finished_Fail" + Environment.NewLine, text);
    }

    [Fact]
    public void AggregateStatusKeepsTheWorse()
    {
        foreach (TestStatus status in Enum.GetValues(typeof(TestStatus)))
            Assert.Equal(status, Util.AggregateStatus(status, default(TestStatus)));
        // Both argument orders are checked, since the worse value must win either way.
        Assert.Equal(TestStatus.Finished_Fail, Util.AggregateStatus(TestStatus.Incomplete, TestStatus.Finished_Fail));
        Assert.Equal(TestStatus.Finished_Fail, Util.AggregateStatus(TestStatus.Finished_Fail, TestStatus.Incomplete));
        Assert.Equal(TestStatus.Incomplete, Util.AggregateStatus(TestStatus.Finished_Pass, TestStatus.Incomplete));
    }

    [Fact]
    public void LoggerIndentsLinesInOpenGroups()
    {
        StringWriter log = new StringWriter();
        TestLogger logger = new TestLogger(log);
        logger.BeginTextGroup("outer");
        logger.BeginTextGroup("inner");
        logger.WriteLine("deep", MessageType.Warning);
        logger.EndTextGroup();
        logger.WriteLine("back", MessageType.Alert);
        logger.EndTextGroup();
        logger.WriteLine("top", MessageType.Error);

        // The trailing empty string comes from the final newline. EndTextGroup writes nothing and
        // only reduces the indent.
        Assert.Equal(new[] { "outer", "  inner", "    Warning: deep", "  Alert: back", "Error: top", "" },
            log.ToString().Split(new[] { Environment.NewLine }, StringSplitOptions.None));
    }

    [Fact]
    public void GuiRunScriptOpensChildWithTheLog()
    {
        string script = WriteScript("<RecordingAction Message='from gui'/>");
        Form child = frmMDI.Inst.RunScript(script);

        Assert.Same(frmMDI.Inst, child.MdiParent);
        Assert.Equal(Path.GetFileName(script), child.Text);
        // The TextBox is the only control added to the child, so it is Controls[0].
        Assert.Contains("Information: from gui", child.Controls[0].Text);
        Assert.Contains("Overall status: Finished_Pass", child.Controls[0].Text);
    }
}
