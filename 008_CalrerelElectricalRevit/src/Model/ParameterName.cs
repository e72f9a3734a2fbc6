/*
 * Gathers parameter identifiers in one place so code refers to constants instead of literals:
 * string constants hold parameter names, and static Guid fields hold identifiers for parameters
 * that Revit addresses by Guid, as with shared parameters. The groups cover apparent load per
 * phase, pole count, bracket data, the box, cover, device, mud ring and extension ring of three
 * numbered positions, gang separations, layer thicknesses, bracket offset and voltage.
 */
namespace Calrerel.Electrical.Revit.Model
{
    using System;

    /// <summary>
    /// Static, so members are read directly as ParameterName.X.
    /// </summary>
    public static class ParameterName
    {
        // Apparent Load
        public const string ApparentLoadPhase1 = "Apparent Load Phase 1";
        /// <summary>
        /// Each name must equal the parameter's name character for character, spaces included;
        /// Revit's name lookup returns null when nothing matches.
        /// </summary>
        public const string ApparentLoadPhase2 = "Apparent Load Phase 2";
        public const string ApparentLoadPhase3 = "Apparent Load Phase 3";

        // General Parameters
        public const string PoleCount = "Number of Poles";
        public const string BracketType = "Bracket Type";

        // Bracket Parameters
        public static Guid BracketParameter = new Guid("5ea01ef6-449a-48dc-898c-702cf0005652");
        /// <summary>
        /// Cost and Type Comments appear in the bracket group, next to BracketParameter.
        /// </summary>
        public const string Cost = "Cost";
        public const string TypeComments = "Type Comments";

        // First Position Parameters
        public static Guid FirstBoxParameter = new Guid("b1fe2371-f638-4d91-9334-a8714ace1199");
        public const string FirstBoxType = "1st Box Type";

        /// <summary>
        /// Each position slot pairs a Guid field with a "Type" name constant. The Guids are static
        /// fields rather than const because C# const cannot hold a Guid.
        /// </summary>
        public static Guid FirstCoverParameter = new Guid("2f5e0eb6-72db-4465-8b61-1ffbf93274ce");
        public const string FirstCoverType = "1st Cover Type";

        public static Guid FirstDeviceParameter = new Guid("4164e6f4-ff16-4375-9183-1d04bfb9b262");
        public const string FirstDeviceType = "1st Device Type";

        public static Guid FirstMudRingParameter = new Guid("3ff30a19-49e9-421f-844c-7890f4241000");
        public const string FirstMudRingType = "1st Mud Ring Type";

        public static Guid FirstExtensionRingParameter = new Guid("ff8a4985-30e8-4184-85b5-eed41405f008");
        public const string FirstExtensionRingType = "1st Extension Ring Type";

        // Second Position Parameters
        public static Guid SecondBoxParameter = new Guid("9568c29f-215d-4d4c-add2-796393c7a55b");
        /// <summary>
        /// The second and third groups repeat the first group's five slots, with the prefix changed
        /// to "2nd" and "3rd".
        /// </summary>
        public const string SecondBoxType = "2nd Box Type";

        public static Guid SecondCoverParameter = new Guid("7e539c5a-5a02-4b25-be7e-13e28219dbda");
        public const string SecondCoverType = "2nd Cover Type";

        public static Guid SecondDeviceParameter = new Guid("2b1f36a4-2836-47e0-b1ae-91cf9dc0ca2a");
        public const string SecondDeviceType = "2nd Device Type";

        public static Guid SecondMudRingParameter = new Guid("897f6a61-3aca-453f-9960-5dcf4e63e459");
        public const string SecondMudRingType = "2nd Mud Ring Type";

        public static Guid SecondExtensionRingParameter = new Guid("40e5ffa6-1426-408c-b8d7-84e606977912");
        public const string SecondExtensionRingType = "2nd Extension Ring Type";

        // Third Position Parameters
        public static Guid ThirdBoxParameter = new Guid("f48843ce-773e-4d8e-ab2e-d4efcf80bf42");
        public const string ThirdBoxType = "3rd Box Type";

        public static Guid ThirdCoverParameter = new Guid("b6083656-4401-47ea-8dec-eb13c18bd044");
        public const string ThirdCoverType = "3rd Cover Type";

        public static Guid ThirdDeviceParameter = new Guid("6bf53605-1318-476d-ad27-85497ca3edcb");
        public const string ThirdDeviceType = "3rd Device Type";

        public static Guid ThirdMudRingParameter = new Guid("8644f304-dbb6-4011-ae63-dd2e8d3c06cc");
        public const string ThirdMudRingType = "3rd Mud Ring Type";

        public static Guid ThirdExtensionRingParameter = new Guid("a042ac0f-94a4-4bfa-802b-2a1d1b750b0d");
        public const string ThirdExtensionRingType = "3rd Extension Ring Type";

        // Gang separations
        public const string Gang1_2Separation = "Gang 1-2 Separation";
        /// <summary>
        /// Five constants cover six gangs, one for each adjacent pair; Gang2_3Separation, for
        /// example, covers gangs 2 and 3.
        /// </summary>
        public const string Gang2_3Separation = "Gang 2-3 Separation";
        public const string Gang3_4Separation = "Gang 3-4 Separation";
        public const string Gang4_5Separation = "Gang 4-5 Separation";
        public const string Gang5_6Separation = "Gang 5-6 Separation";

        // Layer Thicknesses
        public const string Layer1Thickness = "Layer 1 Thickness";
        /// <summary>
        /// Layers are numbered 1 to 4, with no layer 0.
        /// </summary>
        public const string Layer2Thickness = "Layer 2 Thickness";
        public const string Layer3Thickness = "Layer 3 Thickness";
        public const string Layer4Thickness = "Layer 4 Thickness";

        /// <summary>
        /// Plain names with no Guid counterpart, so these parameters are found by name only.
        /// </summary>
        public const string BracketOffsetFromCenter = "Bracket Offset From Center";
        public const string Voltage = "Voltage";
    }
}
