/*
 * Checks three Commands jobs that set up shared services. They load a message file with a primary
 * and a fallback language, reset application settings by flag bits, and run LoadDorrono, which
 * registers services from a standalone ini before failing. The message file written here has a
 * comment line and numbers present in one or both languages, so each lookup case is reached.
 */
using System;
using System.IO;
using dorrono.Data;
using dorrono.MVVMHelper;
using dorrono.Translation;
using WPFFramework.HelperClassen;
using WPFFramework.Services;
using Xunit;

namespace AutoCADInterface.Tests
{
    public class MessageFileAndSettingsTests
    {
        private static string WriteMessageFile()
        {
            string msgFile = Path.Combine(Host.Folder, "dorrono.msg");
            // 24059 exists in both languages, 100 only in GER, and 200 only in ENG with two
            // replacement tokens; the leading # line is a comment.
            File.WriteAllText(msgFile, "# number, language, text\n24059\tENG\tData management\n24059\tGER\tDatenverwaltung\n100\tGER\tNur deutsch\n200\tENG\tWelcome to <PRODUCTNAME> by <COMPANY>\n");
            return msgFile;
        }

        [Fact]
        public void LoadMsgFileTranslatesWithTheLanguagesAndTheGuiStyle()
        {
            Commands commands = Host.Start("[ENV]\nGUI_STYLE=2\n");
            string msgFile = WriteMessageFile();

            // An empty file name or an empty first language returns 0; the file with ENG and GER
            // returns 1.
            Assert.Equal(0, commands.LoadMsgFile("", "ENG", "GER", 0));
            Assert.Equal(0, commands.LoadMsgFile(msgFile, "", "GER", 0));
            Assert.Equal(1, commands.LoadMsgFile(msgFile, "ENG", "GER", 0));
            IMSGFile messages = ServiceLocator.Resolve<IMSGFile>();
            // The first language wins for 24059 and GER fills in for 100. 300 is absent from the
            // file, so the static Translation helper returns the source text.
            Assert.Equal("Data management", messages.Translate(24059, "Datenverwaltung"));
            Assert.Equal("Nur deutsch", messages.Translate(100, "only German"));
            Assert.Equal("Source", dorrono.Translation.Translation.Translate(300, "Source"));
            // The expected text assumes the token values that go with GUI_STYLE=2 in the ini.
            Assert.Equal("Welcome to 2020 Construct by 2020", messages.Translate(200, "Welcome"));
            Assert.Equal("en", messages.GetCultureInfo().Name);

            // Loading again with GER first and 1 as the last argument prefixes the number, giving
            // "[24059] Datenverwaltung", and the culture becomes de.
            Assert.Equal(1, commands.LoadMsgFile(msgFile, "GER", "ENG", 1));
            Assert.Equal("[24059] Datenverwaltung", ServiceLocator.Resolve<IMSGFile>().Translate(24059, "Data management"));
            Assert.Equal("de", ServiceLocator.Resolve<IMSGFile>().GetCultureInfo().Name);
            // ReloadMsgFile with ENG and false gives the plain English text again, without the
            // number prefix.
            ElementManagerWindowViewModel.ReloadMsgFile(ServiceLocator.Resolve<IMSGFile>(), msgFile, "ENG", "", false);
            Assert.Equal("Data management", ServiceLocator.Resolve<IMSGFile>().Translate(24059, "x"));
        }

        [Fact]
        public void ResetSettingsToDefaultResetsTheFlaggedSettings()
        {
            Commands commands = Host.Start("[ENV]\n");
            // Three settings are filled so each reset bit can be seen to clear its own settings
            // and leave the others.
            Properties.Settings.Default.BomReportWindowPlacement = "1;2;3;4;Normal";
            Properties.Settings.Default.CutlistWindowPlacement = "5;6;7;8;Normal";
            Properties.Settings.Default.CutlistTreeSelectionElements = "A,B";

            // Trace: 3 returns false, 2 clears only BomReportWindowPlacement, and 64 clears both
            // cutlist settings.
            Assert.False(commands.ResetSettingsToDefault(3));
            Assert.True(commands.ResetSettingsToDefault(2));
            Assert.Equal(("", "5;6;7;8;Normal"), (Properties.Settings.Default.BomReportWindowPlacement, Properties.Settings.Default.CutlistWindowPlacement));
            Assert.True(commands.ResetSettingsToDefault(64));
            Assert.Equal(("", ""), (Properties.Settings.Default.CutlistWindowPlacement, Properties.Settings.Default.CutlistTreeSelectionElements));

            Properties.Settings.Default.FavoriteWindowPlacement = "x";
            Properties.Settings.Default.UpgradeSettings = false;
            // 0 resets every setting, including UpgradeSettings back to true; constructing a new
            // Commands then sets it false again.
            Assert.True(commands.ResetSettingsToDefault(0));
            Assert.Equal(("", true), (Properties.Settings.Default.FavoriteWindowPlacement, Properties.Settings.Default.UpgradeSettings));
            new Commands();
            Assert.False(Properties.Settings.Default.UpgradeSettings);
        }

        [Fact]
        public void LoadDorronoRegistersTheServicesBeforeTheWindowResources()
        {
            Host.Start("[ENV]\n");
            string msgFile = WriteMessageFile();
            string iniFile = Path.Combine(Host.Folder, "standalone.ini");
            File.WriteAllText(iniFile, $"[DATA]\nSQL_SERVER={TestDatabase.Server}\nSQL_DATABASE={TestDatabase.Name}\nSQL_USER={TestDatabase.User}\nSQL_PASSWORD={TestDatabase.Password}\nSQL_LOGINMODE=0\nMSG_FILE={msgFile}\nDEV_LEVEL=1.5\nGUI_LEVEL=2\nGUI_STYLE=2\n");

            // LoadDorrono is expected to throw in the test process; the assertions below check
            // what it registered before that.
            Assert.ThrowsAny<Exception>(() => new Commands().LoadDorrono(iniFile));

            // The message file comes from MSG_FILE, and the settings give back the ini path and
            // SQL_SERVER. DEV_LEVEL 1.5 and GUI_LEVEL 2 reach the level services.
            Assert.IsType<dorronoGenAPIInterface>(ServiceLocator.Resolve<IimosAPIInterface>());
            Assert.Equal("Nur deutsch", ServiceLocator.Resolve<IMSGFile>().Translate(100, "x"));
            Assert.Equal("Welcome to 2020 Construct by 2020", ServiceLocator.Resolve<IMSGFile>().Translate(200, "Welcome to <PRODUCTNAME> by <COMPANY>"));
            Assert.Equal(iniFile + "|" + TestDatabase.Server + "|True", Host.Settings("IMOSINIT", "DB_SERVER", "ENABLE_FAVORITES"));
            Assert.Equal((1.5f, 2), (ServiceLocator.Resolve<IDevLevel>().Value, ServiceLocator.Resolve<IGuiLevel>().Value));
            // The SQL_* values are enough for a working connection, since SelectSystemUser returns
            // the test user.
            Assert.Equal(TestDatabase.User, ServiceLocator.Resolve<ISQLConnect>().SelectSystemUser());
            Assert.True(ServiceLocator.Has<IErrorHandling>());
        }
    }
}
