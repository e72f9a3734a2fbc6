/*
 * Checks how per-document data is kept. A Setup saved for one model file comes back for that file,
 * while another file still gets the default setup file and values. A document is keyed by its
 * path, or by its title while it has none. Changing or closing an unknown key leaves no current
 * document data. The collection name groups these tests with others that share it, so xUnit runs
 * them one at a time.
 */
using System.IO;
using Calrerel.Electrical.Revit.DocumentManager;
using Calrerel.Electrical.Revit.Settings;
using Xunit;

namespace Calrerel.Electrical.Revit.Tests
{
    [Collection("Settings folder")]
    public class DocumentDataTests
    {
        [Fact]
        public void EachDocumentGetsTheSetupFileSavedForIt()
        {
            using (var folder = new TestFolder())
            {
                var plant = TestModelFile.Empty(pathName: folder.File("Plant.rvt"));
                var office = TestModelFile.Empty(pathName: folder.File("Office.rvt"));
                var plantSetup = new Setup(plant);
                plantSetup.DataSetupFilename = folder.File("Plant.setup");
                plantSetup.SafetyFactor = "50";
                plantSetup.Save();

                // A new Setup for the same document must read the saved values, not reuse
                // plantSetup's.
                var plantAgain = new Setup(plant);
                var officeSetup = new Setup(office);

                Assert.Equal(folder.File("Plant.setup"), plantAgain.DataSetupFilename);
                Assert.Equal("50", plantAgain.SafetyFactor);
                Assert.Equal(folder.File("Default.setup"), officeSetup.DataSetupFilename);
                Assert.Equal("60", officeSetup.SafetyFactor);
            }
        }

        [Fact]
        public void UnsavedDocumentIsKeyedByTitle()
        {
            Assert.Equal("Plant", DocumentDataManager.GetDocumentKey(TestModelFile.Empty("Plant")));
            Assert.Equal("/p/Plant.rvt", DocumentDataManager.GetDocumentKey(TestModelFile.Empty("Plant", "/p/Plant.rvt")));
        }

        [Fact]
        public void UnknownDocumentKeysChangeNothing()
        {
            var manager = DocumentDataManager.Instance;

            manager.ChangeDocumentKey("no such document", "Plant");
            manager.CloseDocument("no such document");

            Assert.Null(manager.CurrentDocumentData);
        }
    }
}
