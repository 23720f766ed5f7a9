/*
 * Reads an INI-style text file into a list of sections, lets callers add or update key/value
 * pairs, and writes the sections back out. ReadIniSettings walks the file line by line, tracking
 * the open section and the last comment line seen, so that comment attaches to the next key or new
 * section. Keys outside any section go into a General section created on demand. The reader and
 * PutIniValue share GetIniSection for case-insensitive lookup, and SaveIniSettings closes each
 * named section with the END_SECTION marker that the reader treats as closing it.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System;

namespace CalreVel.WELDANIX.Merge
{
    class IniSettings
    {
        private const string TEXT_GENERALSECTION = "General";
        /// <summary>
        /// A header with this name closes the open section rather than starting one.
        /// </summary>
        private const string TEXT_ENDSECTION = "END_SECTION";
        
        private List<IniSection> m_iniSections = new List<IniSection>();

        public List<IniSection> INISections
        {
            get { return m_iniSections; }
            private set { m_iniSections = value; }
        }

        public void ReadIniSettings(string a_strIniFileName)
        {
            string cachedComment = string.Empty;
            IniSection iniSection = null;

            // Each line is trimmed before it is classified, but a cached comment keeps its
            // untrimmed text.
            foreach(string iniLine in File.ReadLines(a_strIniFileName))
            {
                string t = iniLine;
                t = t.Trim();

                // Only a '!' as the first character after trimming marks a comment. '=' is tested
                // before brackets, so '[a=b]' becomes key '[a' with value 'b]'. Lines with
                // neither, blank ones included, are ignored and leave any pending comment in
                // place.
                if(t.IndexOf("!") != 0)
                {  
                    if(t.IndexOf("=") != -1)
                    {  
                        // Splits at the first '=' only, so 'path=a=b' gives key 'path' and value
                        // 'a=b'. Neither part is trimmed, so 'k = v' keeps key 'k ' and value '
                        // v'.
                        string[] keyvalPair = t.Split(new char[] { '=' }, 2);
                        string key = keyvalPair[0];
                        string value = keyvalPair[1];
                        //First time this parser is run, no section data - this is the General section
                        if (iniSection == null)
                        {
                            // Reached at file start or after an END_SECTION marker, so stray keys
                            // after a closed section also land in General, reusing it if it
                            // already exists.
                            iniSection = GetIniSection(TEXT_GENERALSECTION);
                            if(iniSection == null)
                            {
                                //Create new IniSection here
                                iniSection = new IniSection();
                                iniSection.SectionName = TEXT_GENERALSECTION;
                                m_iniSections.Add(iniSection);
                            }
                        }
                        
                        if (iniSection != null)
                        {
                            IniItem iniItem = new IniItem();
                            iniItem.ItemKey = key;
                            iniItem.ItemValue = value;
                            // This item consumes the pending comment. Only the last comment line
                            // before a key survives, because each comment line overwrites the
                            // cache.
                            iniItem.ItemComment = cachedComment;
                            cachedComment = string.Empty;
                            
                            if(iniSection.SectionItems == null)
                            {
                                iniSection.SectionItems = new List<IniItem>();
                            }
                            iniSection.SectionItems.Add(iniItem);

                            key = key.ToLower();

                            if (iniSection.SectionMap == null)
                            {
                                iniSection.SectionMap = new Dictionary<string, IniItem>();
                            }
                            // The map key is lowercased but the item keeps its original spelling.
                            // A duplicate key in one section appends to the list again but
                            // replaces the map entry, so the map holds the later value.
                            iniSection.SectionMap[key] = iniItem;
                        }
                    }
                    else if((t.IndexOf("[") == 0) && t.IndexOf("]") == t.Length-1)
                    {
                        // Strips every bracket, not just the outer pair, and does not trim inside,
                        // so '[ Foo ]' names section ' Foo '.
                        t = t.Replace("[", "");
                        t = t.Replace("]", "");

                        if(!t.Equals(TEXT_ENDSECTION, StringComparison.OrdinalIgnoreCase))
                        {   
                            //This is a new INI section
                            string sectionName = t;
                            // A repeated header reopens the existing section, matched
                            // case-insensitively, and later keys append to it. Its stored comment
                            // is kept, and the cached one stays pending for the next key.
                            iniSection = GetIniSection(sectionName);
                            if(iniSection == null)
                            {
                                //Create new IniSection here
                                iniSection = new IniSection();
                            
                                if (iniSection != null)
                                {
                                    iniSection.SectionName = sectionName;
                                    iniSection.SectionComment = cachedComment;
                                    cachedComment = string.Empty;

                                    m_iniSections.Add(iniSection);
                                }
                            }
                        }
                        else 
                        {   
                            //End of INI section. Set current iniSection to null
                            iniSection = null;
                            // Clearing here stops a comment placed before the marker from sticking
                            // to whatever follows.
                            cachedComment = string.Empty;
                        }
                    }
                }
                else
                {
                    //Cache comments if any
                    cachedComment = iniLine;
                }
            }
        }

        /// <summary>
        /// Linear, case-insensitive search by name. An empty name matches the General section. Null
        /// means no match, which callers take as the cue to create the section.
        /// </summary>
        private IniSection GetIniSection(string a_strSectionName)
        {
            foreach (IniSection iniSection in m_iniSections)
            {
                if (iniSection.SectionName.Equals(a_strSectionName, StringComparison.OrdinalIgnoreCase))
                {
                    return iniSection;
                }
                else if(iniSection.SectionName.Equals(TEXT_GENERALSECTION, StringComparison.OrdinalIgnoreCase) && a_strSectionName.Length == 0)
                {
                    //No section specified, so return General
                    return iniSection;
                }
            }

            return null;
        }

        /// <summary>
        /// Upserts one key. An empty section name means General, a missing section is created and
        /// appended, and keys match case-insensitively through lowercasing. An update overwrites
        /// both value and comment but keeps the key's original spelling and its list position.
        /// </summary>
        public void PutIniValue(string a_strSection, string a_strKey, string a_strNewVal, string a_strComment)
        {
            string sectionName = a_strSection;
            string key = a_strKey;
            IniSection iniSection = null;

            if(sectionName.Length == 0)
            {
                sectionName = TEXT_GENERALSECTION;
            }

            iniSection = GetIniSection(sectionName);
            if (iniSection == null)
            {
                //Create new IniSection here
                iniSection = new IniSection();

                if (iniSection != null)
                {
                    iniSection.SectionName = sectionName;
                    if (iniSection.SectionMap == null)
                    {
                        iniSection.SectionMap = new Dictionary<string, IniItem>();
                    }

                    m_iniSections.Add(iniSection);
                }
            }

            if (iniSection != null)
            {
                key = key.ToLower();
                // When nothing matches, FirstOrDefault on the dictionary yields a default
                // KeyValuePair whose Key is null, which is what the next test checks.
                var existingItem = iniSection.SectionMap.Where(iniItem => iniItem.Key == key).FirstOrDefault();
                if(existingItem.Key != null)
                {
                    IniItem keyvalcommentInfo = existingItem.Value;
                    keyvalcommentInfo.ItemValue = a_strNewVal;
                    keyvalcommentInfo.ItemComment = a_strComment;
                }
                else //Didn't already exist so add it.
                {
                    IniItem newKeyvalcommentInfo = new IniItem();
                    newKeyvalcommentInfo.ItemKey = a_strKey;
                    newKeyvalcommentInfo.ItemValue = a_strNewVal;
                    newKeyvalcommentInfo.ItemComment = a_strComment;
                    
                    if(iniSection.SectionItems == null)
                    {
                        iniSection.SectionItems = new List<IniItem>();
                    }
                    iniSection.SectionItems.Add(newKeyvalcommentInfo);

                    iniSection.SectionMap[key] = newKeyvalcommentInfo;
                }
            }
        }

        /// <summary>
        /// Overwrites the target file. Items are written from SectionMap rather than SectionItems,
        /// so their order follows the dictionary's enumeration, and a key duplicated on read is
        /// written once with its last value.
        /// </summary>
        public void SaveIniSettings(string a_strIniFilename)
        {
            using (StreamWriter iniWriter = new StreamWriter(a_strIniFilename))
            {
                foreach (var iniSection in INISections)
                {
                    // Written above the header, where the reader picks it up again as the
                    // section's comment.
                    if (!string.IsNullOrEmpty(iniSection.SectionComment))
                    {
                        iniWriter.WriteLine(iniSection.SectionComment);
                    }

                    // A section with an empty name gets neither a header nor an END_SECTION
                    // marker.
                    if (!string.IsNullOrEmpty(iniSection.SectionName))
                    {
                        iniWriter.WriteLine(string.Format("[{0}]", iniSection.SectionName));
                    }

                    foreach (KeyValuePair<string, IniItem> keyValuePair in iniSection.SectionMap)
                    {
                        if (!string.IsNullOrEmpty(keyValuePair.Value.ItemComment))
                        {
                            iniWriter.WriteLine(keyValuePair.Value.ItemComment);
                        }
                        iniWriter.WriteLine(string.Format("{0}={1}", keyValuePair.Value.ItemKey, keyValuePair.Value.ItemValue));
                    }

                    if (!string.IsNullOrEmpty(iniSection.SectionName))
                    {
                        iniWriter.WriteLine(string.Format("[{0}]", TEXT_ENDSECTION));
                    }

                    // WriteLine of NewLine emits two line breaks, leaving a blank line between
                    // sections that the reader skips.
                    iniWriter.WriteLine(Environment.NewLine);
                }
            }  //IDisposable implemented so ends up calling Dispose(true) and closing the file
        }
    }
}
