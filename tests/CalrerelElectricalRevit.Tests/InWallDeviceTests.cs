using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Autodesk.Revit.DB;
using Calrerel.Electrical.Revit.InWallDevice;
using Calrerel.Electrical.Revit.Model;
using Xunit;
using Application = Autodesk.Revit.ApplicationServices.Application;

namespace Calrerel.Electrical.Revit.Tests
{
    /// <summary>
    /// Behind the In-Wall Device dialog (WPF): the catalogue, then the prefab device the
    /// dialog fills, turned into a type of the host family and loaded into the project.
    /// </summary>
    public class InWallDeviceTests : IDisposable
    {
        private readonly string m_folder = Path.Combine(Path.GetTempPath(), "inwall-" + Guid.NewGuid().ToString("N"));
        private readonly Application m_app;
        private readonly Document m_project;
        private readonly List<Document> m_opened = new List<Document>();

        /// <summary>
        /// FamilyFilePath puts the version folder under the user's application data; a rooted
        /// version number makes Path.Combine use this test's folder instead. The folder holds the
        /// host family with its nested-type parameters and one-type component families, in the
        /// host stand-in's family file form, and the project: a level and its plan, in the
        /// stand-in's model file form. The documents opened after the project are noted.
        /// </summary>
        public InWallDeviceTests()
        {
            Directory.CreateDirectory(m_folder);
            m_app = new Application { VersionNumber = m_folder };
            string project = Path.Combine(m_folder, "Project1.rvt");
            File.WriteAllText(project, "{\"elements\":[{\"id\":\"L1\",\"class\":\"Level\",\"name\":\"Level 1\"},{\"class\":\"ViewPlan\",\"level\":\"L1\"}]}");
            m_project = m_app.OpenDocumentFile(project);
            m_app.DocumentOpened += (sender, e) => m_opened.Add(e.Document);

            var parameters = new[] { ParameterName.BracketParameter,
                ParameterName.FirstBoxParameter, ParameterName.FirstMudRingParameter, ParameterName.FirstExtensionRingParameter, ParameterName.FirstDeviceParameter, ParameterName.FirstCoverParameter,
                ParameterName.SecondBoxParameter, ParameterName.SecondMudRingParameter, ParameterName.SecondExtensionRingParameter, ParameterName.SecondDeviceParameter, ParameterName.SecondCoverParameter,
                ParameterName.ThirdBoxParameter, ParameterName.ThirdMudRingParameter, ParameterName.ThirdExtensionRingParameter, ParameterName.ThirdDeviceParameter, ParameterName.ThirdCoverParameter }
                .Select(id => "{\"name\":\"" + id + "\",\"storage\":\"ElementId\",\"guid\":\"" + id + "\"}");
            WriteFamily("In Wall Assembly", string.Join(",", parameters));
            foreach (string family in new[] { "Bracket", "Back Box", "Mud Ring", "Extension Ring", "Receptacle", "Switch", "Cover" })
            {
                WriteFamily(family, "");
            }
        }

        public void Dispose()
        {
            Directory.Delete(m_folder, true);
        }

        private void WriteFamily(string name, string parameters)
        {
            File.WriteAllText(Path.Combine(m_folder, name + ".rfa"),
                "{\"title\":\"" + name + "\",\"family\":{\"parameters\":[" + parameters + "],\"types\":[{\"name\":\"Standard\"}]}}");
        }

        /// <summary>The project is open and each document opened after it is closed again.</summary>
        private void AssertOnlyProjectOpen()
        {
            Assert.True(m_project.IsValidObject);
            Assert.All(m_opened, document => Assert.False(document.IsValidObject));
        }

        /// <summary>As the dialog fills it: positions seeded with "None", then the user's choices.</summary>
        private static InWallPrefabDevice Configure(string bracket, int positions)
        {
            InWallPrefabDevice device = new InWallPrefabDevice();
            device.UpdatePrefabeDeviceName("Counter Outlet");
            device.UpdateBracketName(bracket);
            for (int i = 1; i <= positions; i++)
            {
                BracketPositionData position = new BracketPositionData { positionNumber = i.ToString() };
                position.SetBoxType("None");
                device.AddBracketPositionData(position);
            }
            return device;
        }

        private FamilySymbol LoadedType(string name)
        {
            return new FilteredElementCollector(m_project).OfClass(typeof(FamilySymbol)).Cast<FamilySymbol>()
                .SingleOrDefault(s => s.Family.Name == "In Wall Assembly" && s.Name == name);
        }

        private string Nested(FamilySymbol type, Guid parameterId)
        {
            Element nested = m_project.GetElement(type.get_Parameter(parameterId).AsElementId());
            return nested == null ? null : ((FamilySymbol)nested).Family.Name + ": " + nested.Name;
        }

        [Fact]
        public void Catalog_LoadsGenericSheetsAndComponents()
        {
            DeviceComponentCatalog catalog = DeviceComponentCatalogManager.Instance.DeviceComponentCatalogs.Single();

            Assert.Equal("Generic", catalog.Name);
            Assert.Equal(new[] { "Bracket", "Box", "MudRing", "ExtensionRing", "Cover", "Device" }, catalog.Sheets.Select(s => s.Name));
            Assert.Equal(new[] { "Box_Generic_4S", "Box_Generic_4S-DEEP" }, new DeviceSettingsVM().GetFamilyNameList("Box"));
            DeviceComponent receptacle = DeviceComponentCatalogManager.Instance.GetDeviceComponentByFamilyTypeName("Device - Generic - DPLX20");
            Assert.Equal("Receptacle", receptacle.Family);
            Assert.Equal("180", receptacle.Properties["Apparent Load Phase 1"]);
            Assert.Equal(2.2, receptacle.Cost, 6);
        }

        [Fact]
        public void CreateAndLoadFamilyType_ConfiguredPositions_LoadsTypeWithNestedTypes()
        {
            InWallPrefabDevice device = Configure("Bracket_Generic_B2", 2);
            device.UpdateBoxData("1", "Box_Generic_4S");
            device.UpdateMudRingData("1", "MudRing_Generic_MR1G");
            device.AddDevicePositionData("1", new DevicePositionData("Device_Generic_DPLX20", "Cover_Generic_CVR-DPLX", 1, "1-1", true, 1, "120 V", new List<double> { 180 }));
            device.UpdateBoxData("2", "Box_Generic_4S-DEEP");
            device.UpdateExtensionRingData("2", "ExtensionRing_Generic_ER4S");
            device.AddDevicePositionData("2", new DevicePositionData("Device_Generic_SW1P", "Cover_Generic_CVR-TGL", 2, "2-1", false, 0, "", new List<double>()));

            device.CreateAndLoadFamilyType(m_project);

            FamilySymbol type = LoadedType("Counter Outlet");
            Assert.NotNull(type);
            Assert.Equal("Bracket: Bracket - Generic - B2", Nested(type, ParameterName.BracketParameter));
            Assert.Equal("Back Box: Box - Generic - 4S", Nested(type, ParameterName.FirstBoxParameter));
            Assert.Equal("Mud Ring: MudRing - Generic - MR1G", Nested(type, ParameterName.FirstMudRingParameter));
            Assert.Null(Nested(type, ParameterName.FirstExtensionRingParameter));
            Assert.Equal("Receptacle: Device - Generic - DPLX20", Nested(type, ParameterName.FirstDeviceParameter));
            Assert.Equal("Cover: Cover - Generic - CVR-DPLX", Nested(type, ParameterName.FirstCoverParameter));
            Assert.Equal("Back Box: Box - Generic - 4S-DEEP", Nested(type, ParameterName.SecondBoxParameter));
            Assert.Equal("Extension Ring: ExtensionRing - Generic - ER4S", Nested(type, ParameterName.SecondExtensionRingParameter));
            Assert.Equal("Switch: Device - Generic - SW1P", Nested(type, ParameterName.SecondDeviceParameter));
            Assert.Null(Nested(type, ParameterName.ThirdBoxParameter));
            AssertOnlyProjectOpen();
        }

        /// <summary>
        /// A position whose box is "None" is empty even with a ring still stored, a position
        /// beyond the bracket's "Box Positions" is empty, and re-adding a kept position (the
        /// dialog's "No" to resetting) keeps what was chosen.
        /// </summary>
        [Fact]
        public void CreateAndLoadFamilyType_EmptyPositions_SetNoType()
        {
            InWallPrefabDevice device = Configure("Bracket_Generic_B3", 3);
            device.UpdateBoxData("1", "Box_Generic_4S");
            device.UpdateMudRingData("2", "MudRing_Generic_MR2G");
            device.UpdateBoxData("3", "Box_Generic_4S");
            device.UpdateBracketName("Bracket_Generic_B2");
            BracketPositionData seeded = new BracketPositionData { positionNumber = "1" };
            seeded.SetBoxType("None");
            device.AddBracketPositionData(seeded);

            device.CreateAndLoadFamilyType(m_project);

            FamilySymbol type = LoadedType("Counter Outlet");
            Assert.Equal("Back Box: Box - Generic - 4S", Nested(type, ParameterName.FirstBoxParameter));
            Assert.Null(Nested(type, ParameterName.FirstDeviceParameter));
            Assert.Null(Nested(type, ParameterName.SecondBoxParameter));
            Assert.Null(Nested(type, ParameterName.SecondMudRingParameter));
            Assert.Null(Nested(type, ParameterName.ThirdBoxParameter));
        }

        /// <summary>
        /// A component whose "Revit Family" names no family file stops the job: nothing is loaded
        /// and the host family file is closed unsaved.
        /// </summary>
        [Fact]
        public void CreateAndLoadFamilyType_UnknownFamilyName_LoadsNothing()
        {
            DeviceComponent box = DeviceComponentCatalogManager.Instance.GetDeviceComponent("Generic", "Box", "4S");
            string family = box.Family;
            box.Family = "Junction Box";
            try
            {
                InWallPrefabDevice device = Configure("Bracket_Generic_B1", 1);
                device.UpdateBoxData("1", "Box_Generic_4S");

                Assert.Throws<ArgumentOutOfRangeException>(() => device.CreateAndLoadFamilyType(m_project));
            }
            finally
            {
                box.Family = family;
            }

            Assert.Null(LoadedType("Counter Outlet"));
            AssertOnlyProjectOpen();
        }
    }
}
