/*
 * Checks IOHelper's text files. A base path and a format name give the file base.format, and lines
 * are appended in order and read back. An exception is expected to take two lines, naming its
 * message and then the calling test method. The format xml is expected to write nothing.
 */
using System;
using System.IO;
using Peldarix.GA5K.Comms;
using Xunit;

namespace Peldarix.GA5K.Comms.Tests
{
    public class IOHelperTests
    {
        [Fact]
        public void WritesLinesAndExceptionsAndReadsThemBack()
        {
            // The GUID folder does not exist yet, so the first assertion also expects IOHelper to
            // create it. The finally deletes the folder with everything in it.
            string dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            try
            {
                var helper = new IOHelper(Path.Combine(dir, "ga5k"), "log");
                helper.WriteToFile("first");
                helper.WriteToFile("second");
                try
                {
                    throw new InvalidOperationException("pump stalled");
                }
                catch (Exception ex)
                {
                    helper.WriteException(ex);
                }

                var lines = helper.ReadFromFile(null);

                Assert.True(File.Exists(Path.Combine(dir, "ga5k.log")));
                Assert.Equal(new[] { "first", "second" }, lines.GetRange(0, 2));
                Assert.Contains("[ EXCEPTION ]", lines[2]);
                Assert.EndsWith("pump stalled", lines[2]);
                // The Operation line is expected to name the method that called WriteException,
                // here this test.
                Assert.Equal("Operation: WritesLinesAndExceptionsAndReadsThemBack", lines[3]);
            }
            finally
            {
                Directory.Delete(dir, true);
            }
        }

        [Fact]
        public void FileWithoutFolderOrWithUnlistedFormat()
        {
            string name = Guid.NewGuid().ToString();
            try
            {
                // A name with no folder puts the file in the working directory, which the finally
                // cleans up.
                new IOHelper(name, "log").WriteToFile("first");
                Assert.Equal(new[] { "first" }, File.ReadAllLines(name + ".log"));

                new IOHelper(name, "xml").WriteToFile("lost");
                Assert.False(File.Exists(name + ".xml"));
            }
            finally
            {
                File.Delete(name + ".log");
            }
        }
    }
}
