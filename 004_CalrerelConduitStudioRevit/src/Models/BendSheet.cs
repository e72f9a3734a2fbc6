/*
 * Describes one bend sheet: project and assembly details, conduit type and size, and cut and
 * segment lengths all kept as text, plus a list of bend options, each holding numbered bend lines
 * with numeric distance, rotation and angle.
 */
using System.Collections.Generic;

namespace Calrerel.ConduitStudio.Revit.Models
{
    public class BendSheet
    {

        public string FilePath { get; set; }

        public string ProjectNumber { get; set; }

        public string ProjectName { get; set; }

        public string AssemblyName { get; set; }

        public string PipeIdentification { get; set; }

        public string ConduitType { get; set; }

        public string ConduitSize { get; set; }

        public string Units { get; set; }

        public string CutLength { get; set; }

        public string SegmentBefore { get; set; }

        public string SegmentAfter { get; set; }
        /// <summary>
        /// Starts empty, and ConduitLengthException starts false, so a sheet reports no length
        /// problem until one is set.
        /// </summary>
        public string ConduitLengthError { get; set; } = string.Empty;

        /// <summary>
        /// Not created by the class; stays null until a caller assigns a list.
        /// </summary>
        public List<BendOption> BendOptions { get; set; }

        public string BendProfile { get; set; }

        public bool ConduitLengthException { get; set; } = false;
    }


    public class BendOption
    {

        public string OptionNumber { get; set; }

        /// <summary>
        /// Also left null until assigned.
        /// </summary>
        public List<BendLine> BendLines { get; set; }
    }


    public class BendLine
    {
        public int BendNumber { get; set; }

        public string Measurement { get; set; }

        public double Distance { get; set; }

        public double Rotation { get; set; }

        public double Angle { get; set; }
    }
}
