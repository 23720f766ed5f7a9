using System;
using System.IO;
using System.Collections.Generic;
using System.Linq;

namespace CalreVel.WELDANIX.Merge
{
    class Program
    {
        /// <summary>
        /// Arguments are the current settings file, then the newly installed one. The installed
        /// file is renamed with an "_OLD" suffix and the merged result is written to its original
        /// path.
        /// </summary>
        static void Main(string[] args)
        {
            if(args.Length != 2)
            {
                Console.WriteLine("Invalid arguments; Application will exit.");
                return;
            }
            
            string sourceFilePath = args.GetValue(0).ToString();
            string destFilePath = args.GetValue(1).ToString();

            if (!File.Exists(sourceFilePath) || !File.Exists(destFilePath))
            {
                Console.WriteLine("Invalid source/destination file path; Application will exit.");
                return;
            }

            IniSettings sourceIni = new IniSettings();
            sourceIni.ReadIniSettings(sourceFilePath);

            IniSettings destIni = new IniSettings();
            destIni.ReadIniSettings(destFilePath);

            //Sanity check to validate if Source file is not corrupted before it can be merged
            if (sourceIni.INISections.Count == 0)
            {
                Console.WriteLine("No CalreVelRad configuration to preserve; Application will exit.");
                return;
            }

            //Write the combined, will be saved at the end of this method.
            IniSettings combinedIniSettings = new IniSettings();
            
            //At the end of this cycle, the source's file settings will be preserved.
            foreach(var destIniSection in destIni.INISections)
            {
                // Section names are compared with ==, which is case-sensitive here, unlike the
                // lookup in IniSettings; differently cased names count as unmatched.
                var sourceIniSection = sourceIni.INISections.Where(iniSection => iniSection.SectionName == destIniSection.SectionName).FirstOrDefault();
                if (sourceIniSection == null) //Technically this shouldn't happen
                {
                    //Put the entire dest section
                    foreach (KeyValuePair<string, IniItem> destIniItem in destIniSection.SectionMap)
                    {
                        combinedIniSettings.PutIniValue(destIniSection.SectionName, destIniItem.Value.ItemKey, destIniItem.Value.ItemValue, destIniItem.Value.ItemComment);
                    }

                    continue;
                }

                //Compare source-to-dest KeyValue pair
                foreach (KeyValuePair<string, IniItem> destIniItem in destIniSection.SectionMap)
                {
                    // Both maps use lowercased keys, so keys match regardless of case.
                    var sourceIniItem = sourceIniSection.SectionMap.Where(iniItem => iniItem.Key == destIniItem.Key).FirstOrDefault();
                    if (sourceIniItem.Key == null)
                    {
                        //New Key-Value added in the destination INI file
                        combinedIniSettings.PutIniValue(destIniSection.SectionName, destIniItem.Value.ItemKey, destIniItem.Value.ItemValue, destIniItem.Value.ItemComment);
                    }
                    else
                    {
                        //In our case, always prefer source (CalreVelRad.ini - current installation) over dest (CalreVelRad.ini - newly installed)
                        string comment = string.Empty;
                        // Comment priority: source comment, then dest comment, else empty.
                        if (!string.IsNullOrEmpty(sourceIniItem.Value.ItemComment))
                        {
                            comment = sourceIniItem.Value.ItemComment;
                        }
                        else if(!string.IsNullOrEmpty(destIniItem.Value.ItemComment))
                        {
                            comment = destIniItem.Value.ItemComment;
                        }

                        //Prefer source Value
                        var itemValue = destIniItem.Value.ItemValue;
                        if(destIniItem.Value.ItemValue != sourceIniItem.Value.ItemValue)
                        {
                            itemValue = sourceIniItem.Value.ItemValue;
                        }

                        combinedIniSettings.PutIniValue(destIniSection.SectionName, destIniItem.Value.ItemKey, itemValue, comment);
                    }
                }

                //Add new items in source that was not in dest
                var sourceIniItemsThatAreNotInDest = sourceIniSection.SectionMap.Keys.Except(destIniSection.SectionMap.Keys).ToDictionary(t => t, t => sourceIniSection.SectionMap[t]);
                foreach(var iniItem in sourceIniItemsThatAreNotInDest)
                {
                    combinedIniSettings.PutIniValue(destIniSection.SectionName, iniItem.Value.ItemKey, iniItem.Value.ItemValue, iniItem.Value.ItemComment);
                }
            }

            //Sections only in source (current installation) are preserved as they are
            foreach (var sourceIniSection in sourceIni.INISections.Where(s => !destIni.INISections.Any(d => d.SectionName == s.SectionName)))
            {
                foreach (IniItem iniItem in sourceIniSection.SectionMap.Values)
                {
                    combinedIniSettings.PutIniValue(sourceIniSection.SectionName, iniItem.ItemKey, iniItem.ItemValue, iniItem.ItemComment);
                }
            }
            //END: Write out the new combined content of source and dest (with preference dest's new key-value pairs)
            
            //Save the contents of dest file (to be merged) to a new file (to support rollbacks)
            string dirName = Path.GetDirectoryName(destFilePath);
            string fileNameOnly = Path.GetFileNameWithoutExtension(destFilePath);
            string extension = Path.GetExtension(destFilePath);

            //Renames _Installed.INI to _Installed_OLD.INI or _Installed_XXX.INI to _Installed_XXX_OLD.INI
            string newFilePath = Path.Combine(dirName, fileNameOnly + "_OLD" + extension);
            // File.Move throws if the _OLD file already exists, so a second run stops here before
            // anything is written.
            File.Move(destFilePath, newFilePath);
            
            //Finally save the combined settings
            combinedIniSettings.SaveIniSettings(destFilePath);
            Console.WriteLine("****** End of INI Merge *****");
        }
    }
}
