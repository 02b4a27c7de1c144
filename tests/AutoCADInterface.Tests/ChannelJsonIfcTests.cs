/*
 * Drives Commands through three outward channels: the command flag and result, which must show up
 * in a freshly opened memory-mapped view; JSON requests, which are answered with 1 or 0 and an
 * optional response text; and IFC export of a JSON node tree to a STEP file. Each test starts from
 * a fresh host ini via Host.Start.
 */
using System;
using System.IO;
using System.Linq;
using dorrono.MVVMHelper;
using dorronoLibrary.dorrono.Base;
using Xunit;

namespace AutoCADInterface.Tests
{
    public class ChannelJsonIfcTests
    {
        [Fact]
        public void CommandFlagAndResultReachTheMemoryMappedFile()
        {
            Commands commands = Host.Start("[ENV]\n");
            // Clearing the result first means the later assertion does not depend on what an
            // earlier run left in the channel.
            commands.SetACADCommandResult("");
            IMMFCommandInterface channel = ServiceLocator.Resolve<IMMFCommandInterface>();
            // The flag is forced to false, so only SetACADCommandInProgressFlag can make the
            // reader see true.
            channel.acadCommandInProgress = false;

            commands.SetACADCommandInProgressFlag();
            commands.SetACADCommandResult("LINE done");

            // A separate, newly created instance sees both values only if they are held in the
            // mapped memory rather than in the registered object.
            IMMFCommandInterface reader = new MMFCommandInterface();
            Assert.Equal((true, "LINE done"), (reader.acadCommandInProgress, reader.acadCommandResult));
            Assert.Same(channel, ServiceLocator.Resolve<IMMFCommandInterface>());
        }

        [Fact]
        public void JsonRequestsAreAnsweredWhenWellFormed()
        {
            Commands commands = Host.Start("[ENV]\n");
            string response;

            Assert.Equal(1, commands.receiveJsonRequest("{\"request\":\"GetVersion\"}"));
            // A truncated object and a null string both give 0; the parseable request gives 1.
            Assert.Equal(0, commands.receiveJsonRequest("{\"request\":"));
            Assert.Equal(0, commands.receiveJsonRequest(null));
            Assert.Equal(1, commands.receiveJsonRequestResp("{\"request\":\"GetVersion\"}", out response));
            Assert.Contains("\"request\":\"GetVersion\"", response);
            // On failure the out response is expected to be empty, not the text from the previous
            // successful call.
            Assert.Equal(0, commands.receiveJsonRequestResp("not json", out response));
            Assert.Equal(string.Empty, response);
        }

        [Fact]
        public void ExportIfcWritesOneElementPerNamedNodeAtItsPlacement()
        {
            Commands commands = Host.Start("[ENV]\n");
            string fileName = Path.Combine(Host.Folder, "kitchen.ifc");
            string tree = "{\"name\":\"Kitchen\",\"children\":[{\"name\":\"Base cabinet\"},{\"name\":\"Wall cabinet\"}]}";

            // One root and two children give three proxy elements, and the placement 100, 200, 300
            // must appear as a Cartesian point.
            Assert.Equal(1, commands.ExportIFC(tree, fileName, "", 100, 200, 300, 0, 0, 90));
            string ifc = File.ReadAllText(fileName);
            Assert.StartsWith("ISO-10303-21;", ifc);
            Assert.Equal(3, ifc.Split('\n').Count(line => line.Contains("IFCBUILDINGELEMENTPROXY(")));
            // Replacing ".0" with "." lets the check accept both the 100. and the 100.0 number
            // styles.
            Assert.Contains("IFCCARTESIANPOINT((100.,200.,300.))", ifc.Replace(".0", "."));
            Assert.Contains("'Wall cabinet'", ifc);

            // Without placement values the export still returns 1, but a truncated tree throws
            // instead of returning 0.
            Assert.Equal(1, commands.ExportIFC(tree, fileName, ""));
            Assert.ThrowsAny<Exception>(() => commands.ExportIFC("{\"name\":", fileName, ""));
        }
    }
}
