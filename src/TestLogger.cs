using System;
using System.IO;

namespace Microsoft.Tools.WICGrinder
{
    /// <summary>
    /// Writes each line with its message type to a writer, indented one step per open text group.
    /// </summary>
    public class TestLogger
    {
        private TextWriter _Writer;
        private int _Depth;

        public TestLogger(TextWriter writer)
        {
            _Writer = writer;
            _Depth = 0;
        }

        public void BeginTextGroup(String name)
        {
            _Writer.WriteLine(new String(' ', 2 * _Depth) + name);
            _Depth++;
        }

        public void EndTextGroup()
        {
            _Depth--;
        }

        public void WriteLine(String text, MessageType type)
        {
            _Writer.WriteLine(new String(' ', 2 * _Depth) + type + ": " + text);
        }
    }
}
