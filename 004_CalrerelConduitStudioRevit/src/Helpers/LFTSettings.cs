/*
 * Keeps ribbon settings in one shared static object, saving it as JSON to a file in the settings
 * folder and loading it back. SaveSettings writes lftSettings to the file, and GetSettings
 * replaces lftSettings with the file's first line, then tidies its lists. A failed load is logged
 * and replaced by fixed defaults. A failed save is logged and shown in a message box.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Calrerel.ConduitStudio.Revit.Models;
using System.Windows.Forms;
using NLog;

namespace Calrerel.ConduitStudio.Revit.Helpers
{
    public static class LFTSettings
    {
        /// <summary>
        /// GetSettings replaces the whole instance, so references taken before a load keep the old
        /// object.
        /// </summary>
        public static LFTRibbonSettings lftSettings { get; set; } = new LFTRibbonSettings();
        /// <summary>
        /// Falls back to the default for null or empty text, e.g. GetValue("", "1") gives "1".
        /// </summary>
        private static string GetValue(string val, string _default) => string.IsNullOrEmpty(val) ? _default : val;
        
        public static void SaveSettings()
        {
            try
            {
                var settingFile = Constants.SettingsFolder + R.QRS.눚뉪();

                // File.Exists is false for a directory, so this branch runs on each save;
                // CreateDirectory leaves an existing folder as it is.
                if (!File.Exists(Constants.SettingsFolder))
                {
                    Directory.CreateDirectory(Constants.SettingsFolder);
                }

                if (!File.Exists(settingFile))
                {
                    File.Create(settingFile).Close();
                    // The second call finds the new file and takes the write branch.
                    SaveSettings();
                } 
                else if(File.Exists(settingFile))
                {
                    // Replaces any earlier content before the JSON line is appended.
                    File.WriteAllText(settingFile, R.QRS.눚늃());
                    StreamWriter writePrefixesFile = new StreamWriter(settingFile, true);
                    writePrefixesFile.WriteLine(JsonConvert.SerializeObject(lftSettings));
                    writePrefixesFile.Close();
                }
            }
            catch (Exception ex)
            {
                LFTRibbon.Logger.Error(ex, R.QRS.눚뉔() + ex.Message+R.QRS.눚뉃());
                MessageBox.Show(R.QRS.눚뉜() + ex.Message, LFTRibbon.applicationName);
            }
        }

        public static void GetSettings()
        {
            try
            {
                var array = new string[1];
                int counter = 0;

                string line;

                StreamReader file2 = new StreamReader(Constants.SettingsFolder + R.QRS.눚뉪());
                while ((line = file2.ReadLine()) != null)
                {
                    array[counter] = line;
                    counter++;
                }

                // Only the first line is parsed; an empty file keeps the current settings.
                if (!string.IsNullOrEmpty(array[0]))
                {
                    lftSettings = JsonConvert.DeserializeObject<LFTRibbonSettings>(array[0]);
                }


                if (lftSettings.bendLengths == null)
                {
                    lftSettings.bendLengths = new List<BendLength>();
                }

                // Nulls are copied into a list first, so removing them does not disturb a running
                // enumeration.
                var tempBends = lftSettings.bendOffsets.Where(t => t == null).ToList();

                for (int i = 0; i < tempBends.Count(); i++)
                {
                    lftSettings.bendOffsets.Remove(tempBends[i]);
                }

                file2.Close();
            }
            catch (Exception ex)
            {
                LFTRibbon.Logger.Error(ex, R.QRS.눚눒()+ ex.Message + R.QRS.눚뉃());
                var newBendLength = new List<BendLength>();
                newBendLength.Add(new BendLength()
                {
                    bendLength = R.QRS.눚뉫()
                });

                // Used when reading or parsing fails: lengths 0.5 to 10, imperial units, a single
                // bend length.
                lftSettings = new LFTRibbonSettings()
                {
                    minLength = 0.5,
                    maxLength = 10,
                    roundLengths = 0,
                    alignMultiCouplings = false,
                    limitSelection = false,
                    isImperial = true,
                    bendLengths = newBendLength,
                    dataParameters = new List<DataParameter>(),
                    selectedGroupBy = string.Empty
                };
            }
        }
    }
}
