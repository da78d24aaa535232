/*
 * Turns device configuration values into readable text and change lists. The constructor reads a
 * formatter definition file into a table of formatters keyed by object name. print uses that table
 * to render one key of a KavSet, and falls back to the element's raw string for keys with no
 * formatter. printSettings and interpret_changes both build on print: the first lists current
 * settings sorted by ordering hints, and the second compares base settings with pending changes
 * and describes each changed value. A processed-key set shared across one pass keeps keys consumed
 * by a multi-key formatter from appearing twice. The two group methods then place rows under
 * headings taken from the text before a colon in each name.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
namespace Solrenor.Config {
	class ConfigTranslator {
		/// <summary>
		/// Row status: INACCESSABLE is set when the merged-set lookup fails, READONLY when the base
		/// key is not ReadWrite, and HEADING marks group rows that carry no values.
		/// </summary>
		public enum ChangeState
		{
			OK,
			INACCESSABLE,
			READONLY,
			HEADING
		}

		public class ChangeDescription {
			public string objectName;
			public string friendlyName;
			public string oldValue;
			public string newValue;
			public ChangeState state;
			public ChangeDescription(string objectName, string variable, string oldValue, string newValue, ChangeState state) {
				this.objectName = objectName;
				this.friendlyName = variable;
				this.oldValue = oldValue;
				this.newValue = newValue;
				this.state = state;
			}
			/// <summary>
			/// Copies a row under a new display name. With a null source it builds a heading row
			/// whose only content is the name, leaving the object name and values null.
			/// </summary>
			public ChangeDescription(string variable, ChangeDescription cpy) {
				this.friendlyName = variable;
				if(cpy != null) {
					this.objectName = cpy.objectName;
					this.oldValue = cpy.oldValue;
					this.newValue = cpy.newValue;
					this.state = cpy.state;
				} else {
					this.state = ChangeState.HEADING;
				}
			}
			/// <summary>
			/// Heading rows print just their name; other rows print as "name: old -&gt; new".
			/// </summary>
			public override string ToString() {
				if(this.state == ChangeState.HEADING) {
					return friendlyName;
				}
				return string.Format("{0}: {1} -> {2}", friendlyName, oldValue, newValue);

			}
		}
		/// <summary>
		/// Passed unchanged to every formatter's describe call.
		/// </summary>
		Comms.ObjectMetadata metadata_;
		/// <summary>
		/// The whole stream is parsed here, so formatters are ready before any print call.
		/// </summary>
		public ConfigTranslator(Comms.ObjectMetadata translation, Stream formatters) {
			this.metadata_ = translation;
			parse_object_translation_file(formatters);
		}

		/// <summary>
		/// Keyed by the text after the colon of each block header; print looks entries up by
		/// ObjectName.NameOnly, so a formatter is found only when its key equals that value.
		/// </summary>
		Dictionary<string, ConfigObjectFormatter> formatters_ = new Dictionary<string, ConfigObjectFormatter>();

		/// <summary>
		/// Builds one formatter from a parsed block. The type selects the class, and each case
		/// checks the key it needs; an unknown type or a missing checked key leaves formatter null,
		/// and the block is dropped without notice. Blocks from parse_object_translation_file
		/// always carry linked, invalid and ordering, so indexing those cannot miss.
		/// </summary>
		void add_Formatter_from_dict(Dictionary<string, string> dict) {
			ConfigObjectFormatter formatter = null;
			string tmp;
			int tmpi;
			bool tmpb;
			switch(dict["type"]) {
				case "enum":
					if(dict.ContainsKey("name_format") && dict.ContainsKey("options")) {
						formatter = new ConfigObjectEnumFormatter(dict["name_format"], dict["linked"], dict["invalid"], dict["options"].Split(','));
					}
					break;
				case "license":
					if(dict.ContainsKey("combined_name")) {
						formatter = new ConfigObjectLicensesFormatter(dict["name_format"], dict["combined_name"]);
					}
					break;
				case "priority":
					if(dict.ContainsKey("combined_name")) {
						formatter = new ConfigObjectPriorityFormatter(dict["name_format"], dict["combined_name"]);
					}
					break;
				case "oldntprate":
					if(dict.ContainsKey("name_format")) {
						formatter = new ConfigObjectNTPRateFormatter(dict["name_format"]);
					}
					break;
				case "simple":
					if(dict.ContainsKey("name_format")) {
						formatter = new ConfigObjectFormatter(dict["name_format"], dict["linked"], dict["invalid"]);
					}
					break;
				case "slaveaccess":
					if(dict.ContainsKey("name_format")) {
						formatter = new ConfigObjectSlaveAccessFormatter(dict["name_format"]);
					}
					break;
				case "dst":
					if(dict.ContainsKey("combined_name")) {
						formatter = new ConfigObjectDSTTransitionFormatter(dict["name_format"], dict["combined_name"]);
					}
					break;
				case "time":
					if(dict.ContainsKey("combined_name")) {
						formatter = new ConfigObjectTimeTransitionFormatter(dict["name_format"], dict["combined_name"]);
					}
					break;
				case "pulse":
					if(dict.ContainsKey("combined_name")) {
						formatter = new ConfigObjectPulseFormatter(dict["name_format"], dict["linked"], dict["invalid"], dict["combined_name"]);
					}
					break;
				case "subtract":
					if(dict.ContainsKey("name_format")) {
						formatter = new ConfigObjectSubtractFormatter(dict["name_format"], dict["value_objects"].Split(','));
					}
					break;

				case "ethernet":
					if(dict.ContainsKey("name_format")) {
						formatter = new ConfigObjectEthernetFormatter(dict["name_format"]);
					}
					break;
				case "bytetoascii":
					if(dict.ContainsKey("name_format")) {
						formatter = new ConfigObjectMD5Formatter(dict["name_format"], dict["linked"]);
					}
					break;
				case "oid":
					if(dict.ContainsKey("name_format")) {
						formatter = new ConfigObjectOIDFormatter(dict["name_format"]);
					}
					break;
				case "hardware":
					if(dict.ContainsKey("name_format")) {
						formatter = (new ConfigObjectHardwareFormatter(dict["name_format"], dict["combined_name"]));
					}
					break;
				case "ignore":
					if(dict.ContainsKey("name_format")) {
						formatter = new ConfigObjectIgnoreFormatter(dict["name_format"]);
					}
					break;
				case "user":
					if(dict.ContainsKey("name_format")) {
						formatter = new ConfigObjectUserFormatter(dict["name_format"]);
					}
					break;
			}

			if(formatter != null) {
				// ordering and dont_print are optional; text that fails to parse leaves the
				// formatter's own default. bool.TryParse accepts only true or false, in any letter
				// case.
				if(dict.TryGetValue("ordering", out tmp) && int.TryParse(tmp, out tmpi)) {
					formatter.OrderHint = tmpi;
				} 
				if(dict.TryGetValue("dont_print", out tmp) && bool.TryParse(tmp, out tmpb)) {
					formatter.DontPrint = tmpb;
				}
				// Dictionary.Add throws if two blocks share a key.
				formatters_.Add(dict["key"], formatter);
			}
		}

		/// <summary>
		/// Returns only the rendered value and discards the other outputs.
		/// </summary>
		internal string print(KAV.KavSet List, string key) {
			string[] tmp;
			string name;
			bool valid;
			ConfigObjectFormatter formatter;
			return this.print(List, key, out name, out tmp, out valid, out formatter);
		}

		/// <summary>
		/// Renders one key and reports its display name, the keys the rendering consumed, whether
		/// the value is valid and the formatter used. A key absent from List yields an empty
		/// string, the key as name, valid true and null usedKeys, so callers mark nothing processed
		/// for it.
		/// </summary>
		internal string print(KAV.KavSet List, string key, out string name, out string[] usedKeys, out bool valid, out ConfigObjectFormatter formatter) {
			string res = "";
			usedKeys = null;
			name = key;
			formatter = null;
			valid = true;
			if(List.ContainsKey(key)) {
				valid = true;
				Comms.ObjectName ObjName = new Comms.ObjectName(key);
				// Matching on ObjectName.NameOnly rather than the full key lets several keys share
				// one formatter.
				if(formatters_.TryGetValue(ObjName.NameOnly, out formatter)) {
					formatter = formatters_[ObjName.NameOnly];
					name = formatter.get_name(List, key);
					res = formatter.describe(metadata_, List, key, out usedKeys, out valid);
				} else {
					// With no formatter the key is its own display name and consumes only itself;
					// a missing or invalid element leaves the value empty.
					Console.WriteLine("NF: {0}", key);
					formatter = null;
					KAV.KavElement kav;
					usedKeys = new string[] { key };
					name = key;
					if(List.TryGetValueNP(key, out kav) && kav != null && kav.IsValid) {
						res = kav.String;
					}
				}
			}
			return res;
		}

		/// <summary>
		/// A column-zero line "type: key" opens a block, indented "name: value" lines add
		/// parameters, and lines indented deeper than the last parameter continue its value. Text
		/// after '#' is cut off, so '#' cannot appear in values.
		/// </summary>
		public void parse_object_translation_file(Stream data) {
			StreamReader sr = new StreamReader(data, new UTF8Encoding());
			string str;
			Dictionary<string, string> CurrentFormatter = null;
			string LastKey = null;
			int firstKeyLevel = 0;
			int global_order = 0;
			while((str = sr.ReadLine()) != null) {
				int octo_pos = str.IndexOf('#');
				if(octo_pos > -1) {
					str = str.Substring(0, octo_pos);
				}
				if(str.Length == 0) {
					continue;
				}
				// An empty char array makes TrimStart strip whitespace; the count of characters
				// removed is the line's indentation.
				string trimmed_str = str.TrimStart(new char[0]);
				if(trimmed_str.Length == 0) {
					continue;
				}

				int trim_len = str.Length - trimmed_str.Length;
				if(trim_len == 0) {	//New Format Block
					if((octo_pos = trimmed_str.IndexOf(':')) > -1) {
						LastKey = null;
						// Opening a block flushes the previous one: linked and invalid are filled
						// with null, and ordering defaults to the block's position in the file, so
						// blocks without an explicit ordering keep file order.
						if(CurrentFormatter != null) {
							if(!CurrentFormatter.ContainsKey("linked")) {
								CurrentFormatter.Add("linked", null);
							}
							if(!CurrentFormatter.ContainsKey("invalid")) {
								CurrentFormatter.Add("invalid", null);
							}
							if(!CurrentFormatter.ContainsKey("ordering")) {
								CurrentFormatter.Add("ordering", global_order.ToString());
							}
							add_Formatter_from_dict(CurrentFormatter);
							global_order++;
							CurrentFormatter = null;
						}
						// Only the first colon splits, so the key may itself contain colons; the
						// type is lowercased to match the switch in add_Formatter_from_dict.
						string[] split = trimmed_str.Split(new char[] { ':' }, 2);
						if(split.Length > 1) {
							CurrentFormatter = new Dictionary<string, string>();
							CurrentFormatter.Add("type", split[0].Trim().ToLower());
							CurrentFormatter.Add("key", split[1].Trim());
						}
						continue;
					}
				}
				// A column-zero line with no colon ends up ignored, because zero cannot exceed
				// firstKeyLevel and the else branch needs a colon. In a continuation, a quoted
				// piece is appended with no separator and an unquoted one after a space: "a"
				// followed by "b c" in quotes gives "ab c", and "a" followed by d gives "a d".
				if(LastKey != null && CurrentFormatter != null && trim_len > firstKeyLevel) {//Parameter is longer and seems to be for the last thing.
					trimmed_str = trimmed_str.TrimEnd(new char[0]);
					if(trimmed_str.First() == '"' && trimmed_str.Last() == '"' && trimmed_str.Length > 1) {
						CurrentFormatter[LastKey] += trimmed_str.Substring(1, trimmed_str.Length - 2);
					} else {
						CurrentFormatter[LastKey] += " ";
						CurrentFormatter[LastKey] += trimmed_str;
					}
				} else {
					if(CurrentFormatter != null) {
						if((octo_pos = trimmed_str.IndexOf(':')) > -1) {
							// firstKeyLevel records this parameter's indentation, which
							// continuation lines must exceed; a parameter name repeated within one
							// block makes Add throw.
							LastKey = trimmed_str.Substring(0, octo_pos);
							trimmed_str = trimmed_str.Substring(octo_pos + 1).Trim();
							// Quotes are stripped only when both ends are quotes, so a lone quote
							// character is kept and a pair of quotes becomes empty.
							if(trimmed_str.Length > 1 && trimmed_str.First() == '"' && trimmed_str.Last() == '"') {
								trimmed_str = trimmed_str.Substring(1, trimmed_str.Length - 2);
							}
							CurrentFormatter.Add(LastKey, trimmed_str);
							firstKeyLevel = trim_len;
						}
					}
				}
			}

			// The last block has no following header to flush it, so it is flushed here in the
			// same way.
			if(CurrentFormatter != null) {
				if(!CurrentFormatter.ContainsKey("linked")) {
					CurrentFormatter.Add("linked", null);
				}
				if(!CurrentFormatter.ContainsKey("invalid")) {
					CurrentFormatter.Add("invalid", null);
				}
				if(!CurrentFormatter.ContainsKey("ordering")) {
					CurrentFormatter.Add("ordering", global_order.ToString());
				}
				add_Formatter_from_dict(CurrentFormatter);
				global_order++;
				CurrentFormatter = null;
			}

			// Formatters whose name pattern has a colon after position 0 are grouped by the
			// trimmed text before it. Each member gets the OrderHint of the first member
			// enumerated as its OrderGroup, which interpret_changes packs into its sort key to
			// keep a group's rows together.
			Dictionary<string, Group<KeyValuePair<string, ConfigObjectFormatter>>> GroupTracker = new Dictionary<string, Group<KeyValuePair<string,ConfigObjectFormatter>>>();
			foreach(var itm in formatters_) {
				string namepattern = itm.Value.get_name_pattern();
				Group<KeyValuePair<string, ConfigObjectFormatter>> group;
				int split = namepattern.IndexOf(':');
				if(split > 0) {
					string Name = namepattern.Substring(0, split).Trim();
					if(!GroupTracker.TryGetValue(Name, out group)) {
						GroupTracker.Add(Name, group = new Group<KeyValuePair<string, ConfigObjectFormatter>>(Name, itm.Value.OrderHint));
					}

					itm.Value.OrderGroup = group.firstIndex;
				}
			}
		}
		/// <summary>
		/// firstIndex holds an OrderHint when set by parse_object_translation_file and a list
		/// position when set by the group methods.
		/// </summary>
		private class Group<T> {
			public Group(string name, int idx) {
				this.name = name;
				this.firstIndex = idx;
			}
			public int firstIndex = 0;
			public string name = "";
			/// <summary>
			/// subName starts empty rather than null, so headings always take the group name, a
			/// space and whatever subname was found.
			/// </summary>
			public string subName = "";
			public List<T> items = new List<T>();
		}

		/// <summary>
		/// Pulls every row whose friendly name has a colon after position 0 out of the list. Each
		/// group goes back in under a HEADING row named by the text before the colon, at the place
		/// where its first member stood. Rows without such a colon stay in place.
		/// </summary>
		public void groupChanges(List<ChangeDescription> changes) {
			Dictionary<string, Group<ChangeDescription>> GroupTracker = new Dictionary<string, Group<ChangeDescription>>();
			Group<ChangeDescription> group;
			// i advances only when nothing is removed, and firstIndex is taken in the shortened
			// list, so it counts only the rows that remain.
			for(int i = 0; i < changes.Count;) {
				var itm = changes[i];
				int split = itm.friendlyName.IndexOf(':');
				if(split > 0) {

					string subname = null;
					// A parenthesized prefix after the colon becomes the subname: for "Port: (A)
					// Speed", split is 4 and closing is 8, so Substring(5, 4) gives " (A)". The
					// heading becomes "Port (A)" and the member becomes "  Speed".
					if(itm.friendlyName.Substring(split + 1).TrimStart().StartsWith("(")) {
						int closing = itm.friendlyName.IndexOf(')', split + 1);
						if(closing != -1) {
							subname = itm.friendlyName.Substring(split + 1, closing - split);
						}
					}
					string Name = itm.friendlyName.Substring(0, split).Trim();
					if(!GroupTracker.TryGetValue(Name, out group)) {
						GroupTracker.Add(Name, group = new Group<ChangeDescription>(Name, i));
					}
					group.items.Add(itm);
					if(subname != null) {
						// If members carry different subnames, the last one seen is used.
						group.subName = subname;
					}
					changes.RemoveAt(i);
				} else {
					i++;
				}
			}

			// offset counts rows already reinserted, so later positions taken in the shortened
			// list move past them. For example, [X, G: a, Y, G: b, H: c] shrinks to [X, Y] with G
			// at 1 and H at 2; G inserts three rows at 1, offset becomes 3, and H lands at 5,
			// giving X, G, a, b, Y, H, c.
			int offset = 0;
			foreach(var itm in GroupTracker) {
				int pos = itm.Value.firstIndex + offset;
				if(itm.Value.subName != null) {
					changes.Insert(pos++, new ChangeDescription(itm.Key + " " + itm.Value.subName.Trim(), null));
				} else {
					changes.Insert(pos++, new ChangeDescription(itm.Key, null));
				}
				foreach(var itm2 in itm.Value.items) {
					// Members take the text after the colon, minus a leading subname, indented by
					// two spaces; the copy keeps their object name, values and state.
					string name = itm2.friendlyName.Substring(itm2.friendlyName.IndexOf(':') + 1).TrimStart(new char[0]);
					if(itm.Value.subName != null && name.StartsWith(itm.Value.subName.Trim())) {
						name = name.Substring(itm.Value.subName.Trim().Length).TrimStart();
					}
					name = "  " + name;
					changes.Insert(pos++, new ChangeDescription(name, itm2));
				}
				offset += (pos - (itm.Value.firstIndex + offset));
			}
		}
		/// <summary>
		/// Does the same regrouping as groupChanges on name/value pairs; heading rows carry an
		/// empty value.
		/// </summary>
		public void groupPrintSettings(List<KeyValuePair<string, string>> printStrings) {
			Dictionary<string, Group<KeyValuePair<string, string>>> GroupTracker = new Dictionary<string, Group<KeyValuePair<string,string>>>();
			Group<KeyValuePair<string, string>> group = null;
			for(int i = 0; i < printStrings.Count;) {
				var itm = printStrings[i];
				int split = itm.Key.IndexOf(':');
				if(split > 0) {
					
					string subname = null;
					if(itm.Key.Substring(split + 1).TrimStart().StartsWith("(")) {
						int closing = itm.Key.IndexOf(')', split + 1);
						if(closing != -1) {
							subname = itm.Key.Substring(split + 1, closing - split);
						}
					}
					string Name = itm.Key.Substring(0, split).Trim();
					if(!GroupTracker.TryGetValue(Name, out group)) {
						GroupTracker.Add(Name, group = new Group<KeyValuePair<string, string>>(Name, i));
					}
					group.items.Add(itm);
					if(subname != null) {
						group.subName = subname;
					}
					printStrings.RemoveAt(i);
				} else {
					i++;
				}
			}

			int offset = 0;
			foreach(var itm in GroupTracker) {
				int pos = itm.Value.firstIndex + offset;
				if(itm.Value.subName != null) {
					printStrings.Insert(pos++, new KeyValuePair<string, string>(itm.Key + " " + itm.Value.subName.Trim(), ""));
				} else {
					printStrings.Insert(pos++, new KeyValuePair<string, string>(itm.Key, ""));
				}
				foreach(var itm2 in itm.Value.items) {
					string name = itm2.Key.Substring(itm2.Key.IndexOf(':')+1).TrimStart(new char[0]);
					if(itm.Value.subName != null && name.StartsWith(itm.Value.subName.Trim())) {
						name = name.Substring(itm.Value.subName.Trim().Length).TrimStart();
					}
					name = "  " + name;
					printStrings.Insert(pos++, new KeyValuePair<string, string>(name, itm2.Value));
				}
				offset += (pos - (itm.Value.firstIndex + offset));
			}
		}

		/// <summary>
		/// Renders each key of list once and returns name/value pairs sorted by formatter
		/// OrderHint, then by name. A caller can pass processed to skip keys across calls, because
		/// keys each rendering consumed are added to it.
		/// </summary>
		public List<KeyValuePair<string, string>>  printSettings(IEnumerable<string> list, KAV.KavSet values, SortedSet<string> processed = null) {

			if(processed == null) {
				processed = new SortedSet<string>();
			}
			Dictionary<string, Tuple<int, KeyValuePair<string, string>>> items = new Dictionary<string, Tuple<int, KeyValuePair<string, string>>>();

			if(list == null || values == null || values.Count == 0) {
				return new List<KeyValuePair<string, string>>();
			}
			foreach(string key in list) {
				new Comms.ObjectName(key);
				if(processed.Contains(key)) {
					continue;
				}
				bool valid;
				string[] usedKeys;
				ConfigObjectFormatter formatter;
				string name;
				string value = print(values, key, out name, out usedKeys, out valid, out formatter);
				// A key missing from values still produces an entry with an empty value, since
				// print returns "" and valid true for it.
				if(name != null && value != null) {
					if(valid) {
						if(formatter == null || !formatter.DontPrint) {
							// Keys without a formatter get int.MaxValue and so sort after all
							// formatted ones.
							items.Add(key, new Tuple<int, KeyValuePair<string, string>>(formatter != null ? formatter.OrderHint : int.MaxValue, new KeyValuePair<string, string>(name, value)));
						}
					}
				}

				if(usedKeys != null) {
					foreach(string k in usedKeys) {
						if(!processed.Contains(k)) {
							processed.Add(k);
						}
						// When a rendering is invalid, entries already added under any of its
						// consumed keys are removed, so related keys disappear together.
						if(!valid) {
							if(items.ContainsKey(k)) {
								items.Remove(k);
							}
						}
					}
				}
			}

			var items2 = items.Values.ToList();
			items2.Sort(new Comparison<Tuple<int, KeyValuePair<string, string>>>((x, y) => {
				int res;
				if((res = x.Item1.CompareTo(y.Item1)) != 0) {
					return res;
				}
				return x.Item2.Key.CompareTo(y.Item2.Key);
			}));
			return items2.Select((x) => x.Item2).ToList();
		}

		/// <summary>
		/// Compares baseSettings with changes and returns one description per changed setting,
		/// putting the merged elements to apply in changeKAVList. With supervisor set, every valid
		/// change key goes into both outputs whether or not its value differs.
		/// </summary>
		public List<ChangeDescription> interpret_changes(KAV.KavSet baseSettings, KAV.KavSet changes, out KAV.KavSet changeKAVList, bool supervisor) {

			SortedSet<string> processed = new SortedSet<string>();
			List<Tuple<uint, ChangeDescription>> res = null;
			changeKAVList = new KAV.KavSet();

			// changeKAVList is created before this check, so callers get an empty set, not null,
			// when either input is null or empty.
			if(baseSettings == null || changes == null || baseSettings.Count == 0 || changes.Count == 0) {
				return null;
			}
			// New values are rendered from a set built from the base and then the changes, so
			// multi-key formatters can see sibling keys that did not change.
			KAV.KavSet connectedSettings = new KAV.KavSet();
			if(baseSettings != null) {
				connectedSettings.Set(baseSettings, true);
			}
			if(changes != null) {
				connectedSettings.Set(changes, true);
			}
			foreach(var item in changes) {				
				ChangeState state = ChangeState.OK;
				Comms.ObjectName on = new Comms.ObjectName(item.Key);
				KAV.KavElement value = null;
				KAV.KavElement cValue = null;
				baseSettings.TryGetValue(item.Key, out value);				
				bool gotValue = connectedSettings.TryGetValue(item.Key, out cValue);
				if(cValue != null && cValue.IsValid) {
					if(gotValue) {
						// An element is sent when supervisor is set, the base has no valid value,
						// or its string differs.
						if(supervisor || value == null || !value.IsValid || value.String != cValue.String) {
							changeKAVList.Add(item.Key, cValue);
						}
					}

					if(!gotValue) {
						state = ChangeState.INACCESSABLE;
					} else if(baseSettings.Access(item.Key) != KAV.KavElement.AccessType.ReadWrite) {
						state = ChangeState.READONLY;
					}
					
					// Keys already consumed by an earlier multi-key rendering are skipped, so a
					// combined setting is described only once.
					if(!processed.Contains(item.Key)) {
						string oldValue;
						if(value == null) {
							// When the base has no element, the old value is shown as the literal
							// text "Not Set" or "Inaccessable" instead of a rendering.
							oldValue = gotValue ? "Not Set" : "Inaccessable";
						} else {
							oldValue = print(baseSettings, item.Key, out string name, out string[] usedKeys, out bool valid, out ConfigObjectFormatter formatter);
						}

						string newValue = print(connectedSettings, item.Key, out string name2, out string[] usedKeys2, out bool valid2, out ConfigObjectFormatter formatter2);
						// && binds tighter than ||, so supervisor alone marks every row as
						// changed.
						bool chng = supervisor || name2 != null && oldValue != null && newValue != null && oldValue != newValue;
						if(usedKeys2 != null) {
							foreach(string k in usedKeys2) {
								if(!processed.Contains(k)) {
									processed.Add(k);
								}
							}
						}
						// res is created for any examined key. The result is therefore null when
						// no unprocessed key had a valid value, and empty when none of them
						// changed.
						if(res == null) {
							res = new List<Tuple<uint, ChangeDescription>>();
						}
						if(chng) {
							// Packs a sort key: SubDeviceIndex in bits 28 and up, OrderGroup from
							// bit 18, ArrayIndex from bit 10 and OrderHint in the low bits. For
							// example, 1, 3, 2 and 5 give 268435456 + 786432 + 2048 + 5 =
							// 269223941. The fields stay apart only while OrderHint is below 1024,
							// ArrayIndex below 256 and OrderGroup below 1024.
							uint ordering = 0;
							Comms.ObjectName objname = new Comms.ObjectName(item.Key);
							ordering |= (uint)(objname.SubDeviceIndex << 28);
							if(formatter2 != null) {
								ordering |= (uint)(formatter2.OrderGroup << 18);
							}
							ordering |= (uint)(objname.ArrayIndex << 10);
							if(formatter2 != null) {
								ordering |= (uint)formatter2.OrderHint;
							}
							res.Add(new Tuple<uint, ChangeDescription>(ordering, new ConfigTranslator.ChangeDescription(item.Key, name2, oldValue, newValue, state)));
						}
					}
				}
			}

			if(res == null) {
				return null;
			}

			// Only the packed key is compared, and List.Sort is not stable, so rows with equal
			// keys have no guaranteed relative order.
			res.Sort(new Comparison<Tuple<uint, ChangeDescription>>((x, y) => {
				int resb;
				if((resb = x.Item1.CompareTo(y.Item1)) != 0) {
					return resb;
				}
				return 0;

			}));
			return res.Select((x)=>x.Item2).ToList();
		}

	}
}
