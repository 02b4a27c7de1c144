/*
 * Covers the state Commands keeps between host calls: the item to select first, typed parameters
 * and their scope during tool calls, tool 100's message to the CEF views, the hardlock feature
 * cache, assembly info, and the settings taken from the calling arx's ini. Most checks use
 * Commands' own getters. One check reads the private _selectedItemInfo field by reflection, and
 * settings are read back through Host after a job has run.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using dorrono.MVVMHelper;
using ElementManagerControl.Services;
using EnumShare;
using WPFFramework.CefControls.Messages;
using WPFFramework.HelperClassen;
using WPFFramework.Services;
using Xunit;

namespace AutoCADInterface.Tests
{
    public class StateJobsTests
    {
        [Fact]
        public void InitialSelectionIsKeptUntilCleared()
        {
            Commands commands = Host.Start("[ENV]\n");
            string name;
            int type;

            // A known FolderItemType with a name is accepted and read back unchanged.
            Assert.True(commands.SetItemToBeSelectedInitially("Cabinet", (int)FolderItemType.Article));
            Assert.True(commands.GetLastSelectedItem(out name, out type));
            Assert.Equal(("Cabinet", (int)FolderItemType.Article), (name, type));

            // An undefined type value such as 12345 is refused with false.
            Assert.False(commands.SetItemToBeSelectedInitially("Cabinet", 12345));
            Assert.True(commands.SetItemToBeSelectedInitiallyByDirIdAndType(7, (int)FolderItemType.Article));
            // Selecting by directory id drops the name, so GetLastSelectedItem returns false but
            // still gives out the type Article.
            Assert.False(commands.GetLastSelectedItem(out name, out type));
            Assert.Equal((int)FolderItemType.Article, type);

            // 12345 is not a defined SelectedObjItemType and is refused.
            Assert.False(commands.SetItemToBeSelectedInitiallyByDirIdAndContentType(7, 12345));
            Assert.True(commands.SetItemToBeSelectedInitiallyByDirIdAndContentType(7, (int)SelectedObjItemType.Article));
            commands.SetParentHwnd(new IntPtr(42));
            // The field is read once, and the same object is checked again after the clears below.
            ISelectedItemInfo info = (ISelectedItemInfo)typeof(Commands).GetField("_selectedItemInfo", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(commands);
            // Selecting by content type leaves the item type at None, while dir id 7 and window
            // handle 42 are kept.
            Assert.Equal((7, SelectedObjItemType.Article, FolderItemType.None, new IntPtr(42)), (info.ItemDirId.Value, info.ContentType.Value, info.ItemType, info.ParentHwnd.Value));

            commands.ClearParentHwnd();
            commands.ClearItemToBeSelectedInitially();
            Assert.False(commands.GetLastSelectedItem(out name, out type));
            // After both clears the name is empty, the type is -1, and the dir id and handle are
            // null.
            Assert.Equal((string.Empty, -1, null, null), (name, type, info.ItemDirId, info.ParentHwnd));
        }

        [Fact]
        public void ParametersAreTypedAndReachTheApplicationSettings()
        {
            Commands commands = Host.Start("[ENV]\n");
            commands.SetParameterString("OrderKey", "NAME:=A1|");
            commands.SetParameterInt("OrderDiffType", 3);
            commands.SetParameterUInt("OrderSaveFlags", 5u);
            commands.SetParameterDouble("Factor", 1.5);

            // Each value keeps its type, and a getter of another type returns false rather than
            // converting, as for OrderDiffType read as a string and OrderSaveFlags read as an int.
            Assert.True(commands.GetParameterString("OrderKey", out string text) && text == "NAME:=A1|");
            Assert.True(commands.GetParameterInt("OrderDiffType", out int number) && number == 3);
            Assert.True(commands.GetParameterUInt("OrderSaveFlags", out uint flags) && flags == 5u);
            Assert.True(commands.GetParameterDouble("Factor", out double factor) && factor == 1.5);
            Assert.False(commands.GetParameterString("OrderDiffType", out text));
            Assert.False(commands.GetParameterInt("OrderSaveFlags", out number));

            Assert.Equal(1, commands.CreateBulkInserter());
            // After CreateBulkInserter, the string parameter is visible as the application setting
            // of the same name.
            Assert.Equal("NAME:=A1|", Host.Setting("OrderKey"));

            // RemoveParameter drops one name, and ClearParameters drops all of them.
            commands.RemoveParameter("OrderKey");
            Assert.False(commands.GetParameterString("OrderKey", out text));
            commands.ClearParameters();
            Assert.False(commands.GetParameterInt("OrderDiffType", out number));
        }

        [Fact]
        public void ParametersFollowTheServiceScopeOfAToolCall()
        {
            Commands commands = Host.Start("[ENV]\n");
            commands.SetParameterString("OrderKey", "own");
            // With no caller's dictionary registered, the value set before the tool call is gone
            // afterwards; the tool itself throws in the test.
            Assert.ThrowsAny<Exception>(() => commands.DorronoTool(700));
            Assert.False(commands.GetParameterString("OrderKey", out string value));

            ParameterDictionary callers = new ParameterDictionary { ["OrderKey"] = "caller's" };
            // With a caller's IParameterDictionary registered, the caller's value is the one seen
            // after the tool call, not the one set on Commands.
            ServiceLocator.Add<IParameterDictionary>(callers);
            commands.SetParameterString("OrderKey", "own");
            Assert.ThrowsAny<Exception>(() => commands.DorronoTool(700));
            Assert.True(commands.GetParameterString("OrderKey", out value));
            Assert.Equal("caller's", value);
        }

        [Fact]
        public void ToolHundredSendsTheActiveDocumentToTheCefViews()
        {
            Commands commands = Host.Start("[ENV]\n");
            List<string> received = new List<string>();
            commands.DorronoToolParameterString("activeDocPtr", "0x1F00");
            // With no IMessageBroker registered, this call adds nothing to the list.
            commands.DorronoTool(100);

            MessageBroker broker = new MessageBroker();
            broker.AddReceiver<ICefViewExecuteJavaScriptMessage>(message => received.Add(((CefViewSetActiveDocumentMessage)message).ActiveDocPtr));
            ServiceLocator.Add<IMessageBroker>(broker);
            // An int activeDocPtr arrives as an empty string, while the string 0x2A00 is passed
            // through unchanged.
            commands.DorronoToolParameterInt("activeDocPtr", 7);
            commands.DorronoTool(100);
            commands.DorronoToolParameterString("activeDocPtr", "0x2A00");
            commands.DorronoToolParameterDouble("scale", 2.0);
            commands.DorronoTool(100);

            Assert.Equal(new[] { string.Empty, "0x2A00" }, received);
            // Results that were never set give 0, an empty string and 0.0.
            Assert.Equal((0, string.Empty, 0d), (commands.DorronoToolResultInt("width"), commands.DorronoToolResultString("name"), commands.DorronoToolResultDouble("scale")));
        }

        [Fact]
        public void HardlockFeaturesComeFromTheCacheElseTheHostRefuses()
        {
            Commands commands = Host.Start("[ENV]\n");
            // The cache starts empty, so no feature exists before KeepHardlockFeature.
            Assert.False(DongleHelperClass.FeatureIdExists(HardlockFeatureId.FID_PLAN));

            commands.KeepHardlockFeature((int)HardlockFeatureId.FID_PLAN, 1);
            // An id outside HardlockFeatureId is not found afterwards, and keeping FID_PLAN with 0
            // removes it again.
            commands.KeepHardlockFeature(12345, 1);
            Assert.True(DongleHelperClass.FeatureIdExists(HardlockFeatureId.FID_PLAN));
            Assert.False(DongleHelperClass.FeatureIdExists((HardlockFeatureId)12345));

            commands.KeepHardlockFeature((int)HardlockFeatureId.FID_PLAN, 0);
            Assert.False(DongleHelperClass.FeatureIdExists(HardlockFeatureId.FID_PLAN));
        }

        [Fact]
        public void AssemblyInfosListTheLoadedAssemblies()
        {
            Commands commands = Host.Start("[ENV]\n");
            int count = commands.GetAssemblyInfos(out string info);

            Assert.True(count > 0);
            // The returned count equals the number of lines, and the test's own assembly is listed
            // by name and version.
            Assert.Equal(count, info.Split('\n').Length);
            Assert.Contains("AssemblyName: AutoCADInterface.dll, AssemblyVersion: 1.0.0", info);
            // ShowDco with "supplier" returns -1 in the test process.
            Assert.Equal(-1, commands.ShowDco("supplier"));
        }

        [Fact]
        public void SettingsComeFromTheIniOfTheCallingArx()
        {
            // Besides the [ENV] values, the ini has an [iFURN] section whose HTTP override is
            // expected back with its scheme as https.
            Commands commands = Host.Start("[ENV]\nIMOSDB_SERVER=first\nLANGUAGE=ENG\nGUI_STYLE=2\nDEV_LEVEL=2.5\nGUI_LEVEL=3\n[iFURN]\nRootHTTPOverride=HTTP://furn.example/\n");
            Assert.Equal(1, commands.CreateBulkInserter());
            Assert.Equal("first|ENG|https://furn.example/", Host.Settings("DB_SERVER", "LANGUAGE", "IFURN_ROOTHTTP"));
            Assert.Equal(2.5f, ServiceLocator.Resolve<IDevLevel>().Value);
            Assert.Equal(3, ServiceLocator.Resolve<IGuiLevel>().Value);

            // Switching to a second arx name points the API interface at that arx's ini, and the
            // next job reads its server name.
            string secondArx = System.IO.Path.Combine(Host.Folder, "second");
            System.IO.File.WriteAllText(secondArx + ".ini", "[ENV]\nIMOSDB_SERVER=second\n");
            commands.SetCallingArxName(secondArx);
            Assert.Equal(secondArx + ".ini", ServiceLocator.Resolve<IimosAPIInterface>().GetDorronoIniFile());
            Assert.Equal(1, commands.CreateBulkInserter());
            Assert.Equal("second", Host.Setting("DB_SERVER"));
        }
    }
}
