/*
 * Exercises Profile, the per-user XML settings store that CreateProfile opens by name as
 * <name>.Settings.xml under Installation.UserPath. Values are addressed by a backslash-separated
 * section path and a key, and controls by their chain of parents. Nothing reaches disk until Save.
 * Each test therefore reloads with a new CreateProfile call to prove the round trip. Failure cases
 * are covered too: a damaged file is replaced by an empty profile, Save fails on a locked file,
 * and a user path that cannot be created is reported.
 */
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Xml.Linq;
using Zennelia.Common;
using Xunit;

namespace Zennelia.Tests
{
    public class ProfileTests
    {
        public ProfileTests()
        {
            Installation.Ensure();
        }

        [Fact]
        public void Values_Sections_AndElements_SurviveSaveAndReload()
        {
            // GetValue returns the given default when the section or key is absent.
            var profile = Profile.CreateProfile("Write");
            Assert.Equal(Path.Combine(Installation.UserPath, "Write.Settings.xml"), profile.FilePath);
            Assert.Equal("preset", profile.GetValue("Grid\\Columns", "Width", "preset"));

            profile.SetValue("Grid\\Columns", "Width", "12");
            profile.SetValue("Grid", "Sort", "Name");
            // SetXElement stores a whole element under its name; GetXElement returns it with its
            // children intact after reload.
            profile.SetXElement(new XElement("Recent", new XElement("File", "a.fl"), new XElement("File", "b.fl")));
            profile.Save();

            var reloaded = Profile.CreateProfile("Write");
            Assert.Equal("12", reloaded.GetValue("Grid\\Columns", "Width", "preset"));
            Assert.Equal("Name", reloaded.GetValue("Grid", "Sort", "preset"));
            Assert.Equal(new[] { "a.fl", "b.fl" }, reloaded.GetXElement("Recent").Elements("File").Select(e => e.Value));

            // Deleting the parent section also removes the nested Grid\Columns section, so the
            // default comes back after reload.
            reloaded.DeleteSection("Grid");
            reloaded.Save();
            Assert.Equal("preset", Profile.CreateProfile("Write").GetValue("Grid\\Columns", "Width", "preset"));
        }

        [Fact]
        public void ControlLayout_IsStoredUnderItsParents()
        {
            var form = new Form { Name = "Main" };
            var grid = new Control { Name = "grid" };
            form.Controls.Add(grid);

            var profile = Profile.CreateProfile("Layout");
            // A control's values are stored under its form's name: the saved XML holds
            // Layout/Forms/Main with a Control element named grid, as the last assertion checks.
            Assert.True(profile.SetValue(grid, "Width", new[] { 100, 200 }));
            profile.SetValue(grid, "Mode", "wide");
            profile.Save();

            var reloaded = Profile.CreateProfile("Layout");
            // GetValues parses the stored integer array back out and reports through its result
            // whether the value was found.
            Assert.True(reloaded.GetValues(grid, "Width", out int[] widths));
            Assert.Equal(new[] { 100, 200 }, widths);
            Assert.Equal("wide", reloaded.GetValue(grid, "Mode", ""));
            Assert.NotNull(XDocument.Load(profile.FilePath).Root.Element("Layout").Element("Forms").Element("Main")
                                    .Elements("Control").SingleOrDefault(e => (string)e.Attribute("Name") == "grid"));
        }

        [Fact]
        public void DamagedFile_IsReplacedByAnEmptyProfile()
        {
            var file = Path.Combine(Installation.UserPath, "Damaged.Settings.xml");
            // The unclosed tags make the XML unreadable; CreateProfile deletes the file and starts
            // with an empty profile that still accepts values.
            File.WriteAllText(file, "<Profile><Settings>");

            var profile = Profile.CreateProfile("Damaged");

            Assert.False(File.Exists(file));
            Assert.Equal("x", profile.GetValue("A", "B", "x"));
            profile.SetValue("A", "B", "1");
            Assert.Equal("1", profile.GetValue("A", "B", "x"));
            // A control with no parent form is still accepted.
            Assert.True(profile.SetValue(new Control { Name = "grid" }, "Width", new[] { 100 }));
        }

        [Fact]
        public void Save_FailsWhileAnotherHandleHoldsTheFile()
        {
            var profile = Profile.CreateProfile("Locked");
            profile.SetValue("A", "B", "1");
            // FileShare.None keeps an exclusive handle, so Save cannot write and raises
            // OperationFailedException with the profile-access message.
            using (new FileStream(profile.FilePath, FileMode.Create, FileAccess.ReadWrite, FileShare.None))
            {
                var ex = Assert.Throws<OperationFailedException>(() => profile.Save());
                Assert.Equal(Properties.Resources.ERR_ProfileAccess, ex.Message);
            }
        }

        [Fact]
        public void UserPathThatCannotBeCreated_IsReported()
        {
            // A plain file named file sits where a folder is needed, so the user path below it
            // cannot be created and CreateProfile reports the config user-path error.
            var blocker = Path.Combine(Isolation.NewFolder("blocked"), "file");
            File.WriteAllText(blocker, "");
            Installation.SetUserDirectories(Installation.TmpPath, Path.Combine(blocker, "user"), Installation.BasePath);
            try
            {
                var ex = Assert.Throws<OperationFailedException>(() => Profile.CreateProfile("Any"));
                Assert.StartsWith(Properties.Resources.ERR_ConfigUserPath, ex.Message);
            }
            finally
            {
                // Puts the normal user directories back for the tests that follow.
                Installation.SetUserDirectories(Installation.TmpPath, Installation.UserPath, Installation.BasePath);
            }
        }
    }
}
