/*
 * Tests FamilyFilePath's mapping between family file types, family names and local paths. A local
 * path is the roaming application data folder, then a product folder and a version folder, then
 * the family name with .rfa. Name lookup ignores case, as "in wall assembly" shows, and accepts
 * family names only, not enum names.
 */
using System;
using System.IO;
using Xunit;
using static Calrerel.Electrical.Data.Models.FamilyFilePath;

namespace Calrerel.Electrical.Data.Models.Tests
{
    public class FamilyFilePathTests
    {
        [Fact]
        public void InWallFamilyFile_PathNameAndTypeAgree()
        {
            string expected = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "VALRELIO WireWorks", "2024", "In Wall Assembly.rfa");

            Assert.Equal(expected, FamilyFilePath.GetLocalPath("2024", FamilyFileType.ThreePositionHost));
            Assert.Equal(FamilyFileType.ThreePositionHost, FamilyFilePath.GetFamilyFileType("in wall assembly"));
            Assert.Equal("Extension Ring", FamilyFilePath.GetFamilyName(FamilyFileType.ExtensionRing));
        }

        [Fact]
        public void GetFamilyFileType_UnknownName_Throws()
        {
            // The enum name is not a family name: ThreePositionHost's family is "In Wall Assembly".
            Assert.Throws<ArgumentOutOfRangeException>(() => FamilyFilePath.GetFamilyFileType("ThreePositionHost"));
        }
    }
}
