/*
 * Builds the macro-name choices for two macro slots and writes the chosen pair back, both by
 * talking to the API over its "ControlMode" channel. GetMarcoItems sends "GetMacroProfile", reads
 * the JSON reply as a list of MacroProfiles, and turns the profile names into MarcoItem entries;
 * an empty reply or any exception falls back to a fixed list of default names. SetMacro asks for
 * the same profile list again, marks each profile's State by name, and sends the whole list back
 * with a "SyncToMacros|" prefix. The two methods share no state; each fetches the profiles fresh,
 * and logging happens only when DataCenter.myUc1 is set.
 */
namespace UC_GameLibrary
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Text;
    using SharedData;
    
    /// <summary>
    /// Represents an item in the macro list.
    /// </summary>
    public class MarcoItem
    {   
        /// <summary>
        /// Property for binding in Xaml
        /// </summary>
        public string MarcoName { get; set; } = string.Empty;

        /// <summary>
        /// Function for getting macro data
        /// </summary>
        /// <param name="m">Macro type</param>
        public static ObservableCollection<MarcoItem> GetMarcoItems(string m)
        {
            // macroLists is used only for the single-entry result when the reply holds no profiles
            // and for the default lists; macro1Lists and macro2Lists carry the names built from a
            // non-empty reply.
            ObservableCollection<MarcoItem> macroLists = new ObservableCollection<MarcoItem>();
            ObservableCollection<MarcoItem> macro1Lists = new ObservableCollection<MarcoItem>();
            ObservableCollection<MarcoItem> macro2Lists = new ObservableCollection<MarcoItem>();
            // Fallback names used only when the reply is empty or an exception is thrown; here "No
            // Macro" comes first, while in the reply-based lists it is appended last.
            List<string> defaultMacro1 = new List<string>();
            List<string> defaultMacro2 = new List<string>();
            defaultMacro1.Add("No Macro");
            defaultMacro1.Add("m11");
            defaultMacro1.Add("m12");
            defaultMacro1.Add("m13");
            defaultMacro1.Add("m14");
            defaultMacro1.Add("m15");
            defaultMacro1.Add("m16");
            defaultMacro1.Add("m17");
            defaultMacro1.Add("m18");
            defaultMacro2.Add("No Macro");
            defaultMacro2.Add("m21");
            defaultMacro2.Add("m22");
            defaultMacro2.Add("m23");
            defaultMacro2.Add("m24");
            defaultMacro2.Add("m25");
            defaultMacro2.Add("m26");
            defaultMacro2.Add("m27");
            defaultMacro2.Add("m28");
            defaultMacro2.Add("m29");
            try
            {
                // The request is the UTF-8 bytes of the command text, and the reply is read back
                // as raw bytes.
                var result = API.SendDataToAPI("ControlMode", Encoding.UTF8.GetBytes("GetMacroProfile"));

                if (result != null && result.Length > 0)
                {
                    if (DataCenter.myUc1 != null)
                    {
                        DataCenter.myUc1.LoggerToFile.WriteAsync("GetMacroProfile length >0");
                    }

                    // Malformed JSON makes Deserialize throw, which is caught below, so the caller
                    // receives the default list rather than an error.
                    List<MacroProfiles> macros = API_JSON<List<MacroProfiles>>.Deserialize(Encoding.UTF8.GetString(result));

                    if (DataCenter.myUc1 != null)
                    {
                        DataCenter.myUc1.LoggerToFile.WriteAsync("GetMacroProfile Deserialize success...");
                    }

                    // For each macro profile, create two MacroItem instances: one for M1 and one for M2. 
                    // The MarcoName property is set to the name of the profile.
                    foreach (MacroProfiles macro in macros)
                    {
                        // Every profile is added to both lists with the same name, so the slot-one
                        // and slot-two choices from a reply are identical apart from which list is
                        // returned.
                        MarcoItem itemM11 = new MarcoItem
                        {
                            MarcoName = macro.Name,
                        };
                        macro1Lists.Add(itemM11);

                        MarcoItem itemM22 = new MarcoItem
                        {
                            MarcoName = macro.Name,
                        };
                        macro2Lists.Add(itemM22);
                    }

                    // Only the exact string "m1" selects slot one; any other value, including
                    // null, takes the slot-two branch.
                    if (m == "m1")
                    {
                        // This count is zero only when the reply decodes to an empty array, for
                        // example "[]", and the result is then the single entry "No Macro".
                        if (macro1Lists.Count == 0)
                        {
                            if (DataCenter.myUc1 != null)
                            {
                                DataCenter.myUc1.LoggerToFile.WriteAsync("GetMacroProfile m1 null");
                            }

                            MarcoItem itemM1 = new MarcoItem
                            {
                                MarcoName = "No Macro",
                            };
                            macroLists.Add(itemM1);
                            return macroLists;
                        }

                        // "No Macro" is appended after the profile names, so a reply with profiles
                        // A and B yields A, B, No Macro.
                        MarcoItem defMacroM1 = new MarcoItem
                        {
                            MarcoName = "No Macro",
                        };
                        macro1Lists.Add(defMacroM1);
                        return macro1Lists;
                    }
                    else
                    {
                        if (macro2Lists.Count == 0)
                        {
                            if (DataCenter.myUc1 != null)
                            {
                                DataCenter.myUc1.LoggerToFile.WriteAsync("GetMacroProfile m2 null");
                            }

                            MarcoItem itemM2 = new MarcoItem
                            {
                                MarcoName = "No Macro",
                            };
                            macroLists.Add(itemM2);
                            return macroLists;
                        }

                        MarcoItem defMacroM2 = new MarcoItem
                        {
                            MarcoName = "No Macro",
                        };
                        macro2Lists.Add(defMacroM2);
                        return macro2Lists;
                    }
                }
                else
                {
                    if (DataCenter.myUc1 != null)
                    {
                        DataCenter.myUc1.LoggerToFile.WriteAsync("GetMacroProfile length <= 0");
                    }

                    // An empty reply with m equal to "m1" returns nine items: "No Macro" followed
                    // by m11 through m18.
                    if (m == "m1")
                    {
                        for (int i = 0; i < defaultMacro1.Count; i++)
                        {
                            MarcoItem item = new MarcoItem
                            {
                                MarcoName = defaultMacro1[i],
                            };
                            macroLists.Add(item);
                        }

                        return macroLists;
                    }
                    else
                    {
                        // The slot-two defaults hold ten items: "No Macro" followed by m21 through
                        // m29.
                        for (int i = 0; i < defaultMacro2.Count; i++)
                        {
                            MarcoItem item = new MarcoItem
                            {
                                MarcoName = defaultMacro2[i],
                            };
                            macroLists.Add(item);
                        }

                        return macroLists;
                    }
                }
            }
            catch (Exception e)
            {
                if (DataCenter.myUc1 != null)
                {
                    DataCenter.myUc1.LoggerToFile.WriteAsync("GetMarcoItems errors: " + e.Message + ".");
                }

                // The catch repeats the empty-reply fallback, so a failed request, bad JSON or a
                // null list each end in the same default names.
                if (m == "m1")
                {
                    for (int i = 0; i < defaultMacro1.Count; i++)
                    {
                        MarcoItem item = new MarcoItem
                        {
                            MarcoName = defaultMacro1[i],
                        };
                        macroLists.Add(item);
                    }

                    return macroLists;
                }
                else
                {
                    for (int i = 0; i < defaultMacro2.Count; i++)
                    {
                        MarcoItem item = new MarcoItem
                        {
                            MarcoName = defaultMacro2[i],
                        };
                        macroLists.Add(item);
                    }

                    return macroLists;
                }
            }
        }
    
        /// <summary>
        /// Function for set macro data
        /// </summary>
        /// <param name="m1">Macro1 name</param>
        /// <param name="m2">Macro2 name</param>
        public static bool SetMacro(string m1, string m2)
        {
            // Stays false when the reply is empty, since that path neither sends anything nor
            // logs.
            bool result = false;
            string Macro1Name = m1;
            string Macro2Name = m2;

            try
            {
                // The current profiles are fetched again here, so the list sent back reflects the
                // API's latest state and not the lists built by GetMarcoItems.
                var jsonData = API.SendDataToAPI("ControlMode", Encoding.UTF8.GetBytes("GetMacroProfile"));
                if (jsonData != null && jsonData.Length > 0)
                {
                    // Deserialize the JSON data into a list of MacroProfiles objects.
                    List<MacroProfiles> macros = API_JSON<List<MacroProfiles>>.Deserialize(Encoding.UTF8.GetString(jsonData));

                    // Update the state of each macro profile based on the selected macros for M1 and M2.
                    for (int i = 0; i < macros.Count; i++)
                    {
                        // Set the state to M1 if the profile name matches the selected macro name.
                        if (macros[i].Name == Macro1Name)
                        {
                            // The slot-one name is tested first, so if m1 and m2 are the same
                            // name, that profile gets M1 and none get M2.
                            macros[i].State = MacroProfiles.StateInfo.M1;
                        }
                        else if (macros[i].Name == Macro2Name)
                        {
                            macros[i].State = MacroProfiles.StateInfo.M2;
                        }
                        else
                        {
                            // Each profile named by neither argument is reset to None, so names
                            // passed as "No Macro" or unknown names leave no profile in that slot.
                            macros[i].State = MacroProfiles.StateInfo.None;
                        }
                    }

                    // Serialize the updated list of macro profiles back into a JSON string, 
                    // and send it to the API to apply the changes.
                    var reFormat = "SyncToMacros|" + API_JSON<List<MacroProfiles>>.Serialize(macros);
                    
                    // Send the updated macro profiles back to the API to apply the changes.
                    API.SendDataToAPI("ControlMode", Encoding.UTF8.GetBytes(reFormat));
                    if (DataCenter.myUc1 != null)
                    {
                        // The logged text includes the full serialized profile list sent to the
                        // API.
                        DataCenter.myUc1.LoggerToFile.WriteAsync("Set Macro: " + reFormat + ".");
                    }

                    // True only after the reply was non-empty and the send call returned without
                    // throwing; the return value of the send itself is not checked.
                    result = true;
                }
            }
            catch (Exception e)
            {
                if (DataCenter.myUc1 != null)
                {
                    DataCenter.myUc1.LoggerToFile.WriteAsync("SetMacro errors: " + e.Message + ".");
                }

                // Any exception from the request, deserialization, serialization or send ends here
                // and the method reports false.
                result = false;
            }

            return result;
        }
    }
}
