/*
 * Checks the helpers that place a received file into a document. Adding a file through each of the
 * three shapers must log a failure without throwing, and a shape type must be picked from a path's
 * extension.
 */
using System.IO;
using System.Linq;
using Quavilor.Microsoft.Office;
using Xunit;

namespace Tests
{
    public class OfficeTests
    {
        [Fact]
        public void AddFileWithEachShaperLogsItsFailureToAttachAndDoesNotThrow()
        {
            var file = Path.Combine(TestData.Folder, "received.docx");
            File.WriteAllText(file, "document");

            foreach (var shaper in new OfficeShaperBase[] { new WordShaper(), new ExcelShaper(), new PowerPointShaper() })
            {
                // Lines already in the shared log are counted first, so only the lines written
                // after this point are examined.
                var before = File.ReadAllLines(TestData.LogFile).Length;

                OfficeWorker.Create(shaper).AddFile(file, "received - " + shaper.ProgramID);

                // Lines of other parts still at work after an earlier test are left aside.
                var added = File.ReadAllLines(TestData.LogFile).Skip(before).Where(line => line.Contains("[OfficeShaperBase]")).ToList();
                Assert.Single(added);
                // Each shaper must log exactly one line with this failure text, and AddFile must
                // return normally.
                Assert.Contains("[OfficeShaperBase][Add](31) Exception : ", added[0]);
            }
        }

        [Fact]
        public void ShapeTypeIsChosenByExtension()
        {
            var shaper = new WordShaper();

            // Extension matching ignores case, so .JPG counts as an image. Dots in folder names
            // don't count: my.pictures/notes has no extension and falls to General.
            Assert.Equal(ShapeObjectType.Image, shaper.GetShapeObjectType(Path.Combine("my.pictures", "photo.JPG")));
            Assert.Equal(ShapeObjectType.Media, shaper.GetShapeObjectType("clip.mp4"));
            Assert.Equal(ShapeObjectType.Media, shaper.GetShapeObjectType("song.mp3"));
            Assert.Equal(ShapeObjectType.General, shaper.GetShapeObjectType("report.docx"));
            Assert.Equal(ShapeObjectType.General, shaper.GetShapeObjectType(Path.Combine("my.pictures", "notes")));
        }
    }
}
