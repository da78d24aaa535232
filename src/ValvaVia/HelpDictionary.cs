/*
 * Parses a tagged text stream into help strings keyed as prefix=name, then serves them to Windows
 * Forms tooltips. FromStream walks each trimmed line character by character, tracking an open tag,
 * the current key and where section text starts. Text between an opening tag and its matching
 * closing tag becomes the value, possibly spread over several lines. HelpAccessor reads the parsed
 * table, fills bracketed placeholders from its variables and applies the results across a control
 * tree.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Collections.Generic;
using System.Windows.Forms;

namespace ValvaVia
{
    class HelpDictionary
    {
        private Dictionary<String, String> helpDict = new Dictionary<string, string>();

        public static HelpDictionary FromStream(Stream input)
        {
            StreamReader reader = new StreamReader(input);
            HelpDictionary dict = new HelpDictionary();

            String line = reader.ReadLine();
            String curr = null;
            int starttag = -1;
            int startsection = 0;
            // Any malformed tag stops the read, and entries already stored are still returned.
            bool invalidated = false;

            // Prefix for new keys, until a line starting with an asterisk replaces it with the
            // rest of that line.
            String uw = "UnitWindow";

            StringBuilder builder = new StringBuilder();

            while (line != null && !invalidated)
            {
                line = line.Trim();
                // A tag still open when the previous line ended cannot span lines, so reading
                // stops here.
                if (starttag != -1)
                {
                    invalidated = true;
                    break;
                }
                
                for (int i = 0; i < line.Length; i++)
                { 
                    if (line[i] == '=') continue;
                    else if (line[i] == '<')
                    {
                        // starttag points just past the bracket, and a second opening bracket
                        // before a close is malformed.
                        if (starttag == -1) starttag = i+1;
                        else invalidated = true;
                    }
                    else if (line[i] == '>')
                    {
                        // An empty tag such as <> leaves starttag equal to i and is rejected.
                        if (starttag < i && starttag != -1)
                        {
                            if (curr == null && line[starttag] != '/')
                            {
                                // Only the first section for a key is kept. Later sections with
                                // the same key are read and then skipped when stored.
                                curr = uw + "=" + line.Substring(starttag, i - starttag);
                                starttag = -1;
                                // Section text starts after this tag, and the builder drops any
                                // earlier section.
                                startsection = i + 1;
                                builder.Clear();
                            }
                            else if (curr != null && uw + "=" + line.Substring(starttag+1, i - starttag-1) == curr)
                            {
                                // The name check skips the first character after the bracket,
                                // normally the slash. For <Ok>Press to accept</Ok>, startsection 4
                                // and starttag 20 give Substring(4, 15), which is Press to accept.
                                builder.AppendLine(line.Substring(startsection, starttag - 1 - startsection).Trim());
                                String s = builder.ToString();
                                if (s.Length > 0 && !dict.helpDict.ContainsKey(curr)) dict.helpDict.Add(curr, builder.ToString());
                                curr = null;
                                starttag = -1;
                                startsection = -1;
                            }
                            else
                            {
                                // A closing tag for another key, or an opening tag inside an open
                                // section, is malformed.
                                invalidated = true;
                            }
                        }
                        else invalidated = true;
                    }
                    else if (line[i] == '*') 
                    {
                        if (i == 0) uw = line.Substring(1, line.Length - 1);
                    }
                }

                // On the opening line, only text after the tag is kept; later lines are kept
                // whole. Resetting startsection to 0 lets a closing tag on the next line take text
                // from column 0.
                if (curr != null)
                {
                    if (startsection != 0)
                    {
                        if (line.Length - startsection > 0)
                            builder.AppendLine(line.Substring(startsection, line.Length - startsection).Trim());
                        startsection = 0;
                    }
                    else
                    {
                        builder.AppendLine(line);
                    }
                }

                line = reader.ReadLine();
            }
            return dict;
        }


        internal class HelpAccessor
        {
            private HelpDictionary helpDict;
            private Dictionary<string, string> variables = new Dictionary<string, string>(); 

            internal HelpAccessor(HelpDictionary dict)
            {
                this.helpDict = dict;
            }

            internal void Set(string attr, string val) { variables[attr] = val; }
            
            /// <summary>
            /// Returns null when there is no table or no such key. Otherwise each [name]
            /// placeholder is replaced by its variable's value, in the dictionary's enumeration
            /// order.
            /// </summary>
            internal String GetHelpForControl(string name)
            {
                String result;
                if (helpDict != null && helpDict.helpDict.TryGetValue(name, out result))
                {
                    foreach (KeyValuePair<string, string> kvp in variables)
                    {
                        result = result.Replace(String.Format("[{0}]", kvp.Key), kvp.Value);
                    }
                    return result;
                }

                return null;
            }

            internal void ApplyHelp(ToolTip toolTip, string helpContext, IEnumerable<Control> controls)
            {
                foreach (var control in controls)
                {
                    if (control.Name != null && control.Name.Length > 0)
                    {
                        // The key matches the parser's prefix=name form, so helpContext must equal
                        // the asterisk-line prefix, or UnitWindow by default.
                        String context = String.Format("{0}={1}", helpContext, control.Name);
                        String help = GetHelpForControl(context);
                        if (help != null)
                        {
                            toolTip.SetToolTip(control, help);
                        }
                    }

                    // Children are visited even when the parent has no name or no help entry.
                    if (control.HasChildren) ApplyHelp(toolTip, helpContext, control.Controls.OfType<Control>());
                }
            }
        }

        
    }
}
