/*
 * Holds KavElement values under dotted keys such as "name.index", with each element's Access and
 * Tag used to filter and order listings. Additions, replacements through the indexer by some Set
 * overloads, and removals are announced through ValueChanged. Assignments to an existing element's
 * Value are not announced here; sub_value_change lets an element's own change handler be routed
 * back as a keyed event. Lookups come in raw forms (Get, base.TryGetValue) and filtered forms that
 * reject Access None or error elements. Bulk Set, merge and assume copy from another set, and
 * Difference compares two sets.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Comms;

namespace KAV
{
    // KavElement をキー名で管理するコンテナー。
    //  値の追加・置き換え・削除を ValueChanged で通知する。
    internal class KavSet : Dictionary<string, KavElement>
    {
        private uint tag;
        public uint Tag { set { this.tag = value; } get { return tag; } }

        /// <summary>
        /// A public delegate field, not an event, so outside code can also assign or invoke it
        /// directly. Raised only through OnValueChanged.
        /// </summary>
        public EventHandler<KavSetChangeEventArgs> ValueChanged;

        public KavSet()
        {
        }

        /// <summary>
        /// Stores the given elements as they are and raises no events. A repeated key throws from
        /// Dictionary.Add.
        /// </summary>
        public KavSet(IEnumerable<KeyValuePair<string, KavElement>> values)
        {
            foreach (var pair in values)
            {
                Add(pair.Key, pair.Value);
            }
        }

        /// <summary>
        /// Each key gets a placeholder element owned by this set. No ValueChanged is raised.
        /// </summary>
        public KavSet(params string[] keys)
        {
            foreach (var key in keys)
            {
                Add(key, new KavElement(this, (KavElement)null));
            }
        }

        protected virtual void OnValueChanged(KavSetChangeEventArgs args)
        {
            // Copying to a local keeps the null check and the call on the same delegate, even if a
            // handler is detached between them.
            EventHandler<KavSetChangeEventArgs> eve = ValueChanged;
            if (eve != null)
            {
                eve(this, args);
            }
        }

        /// <summary>
        /// メンバに対して value changed イベントハンドラを登録する手間を軽減するためのもの
        /// </summary>
        public void sub_value_change(object sender, EventArgs e)
        {
            // A linear reverse lookup that compares each stored element with the sender using ==.
            // With no match, FirstOrDefault yields a default pair whose Key is null, which the
            // next check rejects.
            var target = this.FirstOrDefault(x => x.Value == (sender as KavElement)).Key;
            if (string.IsNullOrEmpty(target))
            {
                // 登録されていないメンバ
                return;
            }
            KavSetChangeEventArgs args = new KavSetChangeEventArgs(target, (sender as KavElement));
            OnValueChanged(args);
        }

        /// <summary>
        /// キー名のリストを返す
        /// keyBase で始まるキーのみが返る
        /// </summary>
        public List<string> GetKeyList(string keyBase)
        {
            // Keys are collected in Tag order, with the Tag used as the SortedList key. Nonzero
            // Tags among the matched entries must be distinct, because SortedList.Add throws on a
            // repeated key.
            SortedList<uint, string> work = new SortedList<uint, string>();
            string checkWith;
            // Normalises the prefix so it must end at a dot. For example, "clock" becomes
            // "clock.", which matches "clock.1" but not "clock" or "clockX". A null or empty base
            // matches every non-empty key.
            if (keyBase == null || keyBase.Length == 0)
            {
                checkWith = "";
            }
            else if (keyBase[keyBase.Length - 1] != '.')
            {
                checkWith = keyBase + ".";
            }
            else
            {
                checkWith = keyBase;
            }

            foreach (var pair in this)
            {
                if ((pair.Key.Length > (checkWith.Length)) && (pair.Key.Substring(0, checkWith.Length) == checkWith))
                {
                    if (pair.Value.Access != KavElement.AccessType.None)
                    {
                        uint ordering = pair.Value.Tag;
                        // An entry with Tag 0 keeps 0 only if it is the first entry collected;
                        // after that it goes past the current maximum. For example, tags 5, 0, 3
                        // in enumeration order give 5, 6, 3, so the result order is 3, 5, 6.
                        if (ordering == 0 && work.Count > 0)
                        {
                            ordering = work.Keys.Max() + 1;
                        }
                        work.Add(ordering, pair.Key);
                    }
                }
            }

            return new List<string>(work.Values);
        }

        /// <summary>
        /// キー名と KAV のリストを返す
        /// </summary>
        public List<Tuple<string, KavElement>> GetList(string keyBase)
        {
            // Uses the same prefix and Access filtering as GetKeyList, but returns each key paired
            // with its element.
            SortedList<uint, Tuple<string, KavElement>> work = new SortedList<uint, Tuple<string, KavElement>>();
            string checkWith;
            if (keyBase == null || keyBase.Length == 0)
            {
                checkWith = "";
            }
            else if (keyBase[keyBase.Length - 1] != '.')
            {
                checkWith = keyBase + ".";
            }
            else
            {
                checkWith = keyBase;
            }
            foreach (var pair in this)
            {
                if ((pair.Key.Length > (checkWith.Length)) && (pair.Key.Substring(0, checkWith.Length) == checkWith))
                {
                    if (pair.Value.Access != KavElement.AccessType.None)
                    {
                        // An entry whose Tag is already taken, including a second Tag 0 entry, is
                        // placed after the current maximum.
                        uint ordering = pair.Value.Tag;
                        if (work.ContainsKey(ordering))
                            ordering = work.Keys.Max() + 1;
                        // Example: tags 2, 2, 0 in enumeration order become 2, 3, 0, so the Tag 0
                        // entry comes first, then the two Tag 2 entries.
                        work.Add(ordering, new Tuple<string, KavElement>(pair.Key, pair.Value));
                    }
                }
            }
            return new List<Tuple<string, KavElement>>(work.Values);
        }

        /// <summary>
        /// KAVを返す。
        /// 存在しないかアクセス不能なら null。
        /// </summary>
        public KavElement TryGetValue(string key)
        {
            // Checks only presence and Access, so an element in an error state is still returned.
            // The out overload below returns null for such an element.
            if (!Accessable(key))
            {
                return null;
            }
            return this[key];
        }

        /// <summary>
        /// Returns true when the out overload succeeds or leaves work non-null. That overload
        /// returns false but keeps the found element for Access None, so this method also accepts
        /// those entries. Error elements and missing keys still give false and null.
        /// </summary>
        public bool TryGetValueNP(string key, out KavElement work)
        {
            work = null;
            if (TryGetValue(key, out work) || work != null)
                return true;
            return false;
        }
        /// <summary>
        /// Has the same signature as Dictionary.TryGetValue. Calls through a KavSet reference reach
        /// this filtered version, while base.TryGetValue inside the class does the raw lookup.
        /// </summary>
        public bool TryGetValue(string key, out KavElement work)
        {
            if (base.TryGetValue(key, out work))
            {
                if (work.Access == KavElement.AccessType.None)
                    return false;
                if (work.IsError())
                {
                    work = null;
                    return false;
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// Does not check IsError, unlike the out overload of TryGetValue.
        /// </summary>
        public bool Accessable(string key)
        {
            if (!ContainsKey(key))
                return false;
            if (this[key].Access == KavElement.AccessType.None)
                return false;
            return true;
        }

        public KavElement.AccessType Access(string key)
        {
            if (!ContainsKey(key))
                return KavElement.AccessType.None;
            return this[key].Access;
        }

        /// <summary>
        /// KAV参照用。
        /// </summary>
        public KavElement Get(string key)
        {
            if (ContainsKey(key))
            {
                return this[key];
            }
            return null;
        }

        /// <summary>
        /// Returns true only when the key was added. An existing key keeps its element object and
        /// gets the error through its Value setter. No ValueChanged is raised here in either case.
        /// </summary>
        public bool SetError(string key, KavElement.Error err)
        {
            if (!ContainsKey(key))
            {
                Add(key, new KavElement(this, err));
                return true;
            }
            this[key].Value = new KavElement(this, err);
            return false;
        }

        /// <summary>
        /// merge 時はアクセス権とタグは更新しない
        /// エラー KAV は無視
        /// </summary>
        public uint Set(KavSet input, bool merge = false)
        {
            uint work = 0;
            if (input == null)
            {
                return work;
            }
            foreach (var pair in input)
            {
                KavElement outValue;
                KavElement outAdded;
                if (!pair.Value.IsError())
                {
                    if (base.TryGetValue(pair.Key, out outValue))
                    {
                        if (!merge)
                        {
                            outValue.BaseType = pair.Value.BaseType;
                            outValue.Access = pair.Value.Access;
                            outValue.Tag = pair.Value.Tag;
                        }
                        if (pair.Value.IsSet())
                        {
                            // The payload is parsed with outValue.BaseType. Under merge this is
                            // the existing type, so the input's text is read with the target's
                            // base type; otherwise the input's type has just been copied in.
                            outValue.set_payload(outValue.BaseType, pair.Value.String);
                        }
                        else
                        {
                            outValue.set_payload(outValue.BaseType, null);
                        }
                    }
                    else
                    {
                        work++;
                        Add(pair.Key, outAdded = new KavElement(this, pair.Value));
                        OnValueChanged(new KavSetChangeEventArgs(pair.Key, outAdded));
                    }
                }
            }
            return work;
        }
        /// <summary>
        /// 指定キーのみ入れ換える。
        /// 同じキー名の value がなければ追加する。
        /// アクセス権とタグも上書きする。
        /// </summary>
        public uint Set(KavSet input, IEnumerable<string> keys)
        {
            uint work = 0;
            if (input == null)
            {
                return work;
            }
            KavElement outAdded;

            foreach (var key in keys)
            {
                outAdded = null;
                if (input.ContainsKey(key) && !input[key].IsError())
                {
                    if (ContainsKey(key))
                    {
                        this[key].Value = input[key];
                    }
                    else
                    {
                        Add(key, outAdded = new KavElement(this, input[key]));
                        work++;
                    }
                    // Runs for both existing and added keys, so the target always ends with the
                    // input's Access and Tag.
                    this[key].Access = input[key].Access;
                    this[key].Tag = input[key].Tag;
                    if (outAdded != null)
                        OnValueChanged(new KavSetChangeEventArgs(key, outAdded));
                }
            }
            return work;
        }

        /// <summary>
        /// 台数を考慮して、コンテナ関数の名称を統一したもの。
        /// </summary>
        public bool Set(string key, int index, object value)
        {
            return Set(string.Format("{0}.{1}", key, index), value);
        }

        /// <summary>
        /// Returns true when the key was added. A KavElement value is stored as the same object,
        /// replacing any existing entry and raising ValueChanged. Any other value on an existing
        /// key goes to Value without an event here, and on a new key it is wrapped in a new element
        /// owned by this set.
        /// </summary>
        public bool Set(string key, object value)
        {
            if (ContainsKey(key))
            {
                if (value is KavElement)
                {
                    this[key] = (value as KavElement);
                    OnValueChanged(new KavSetChangeEventArgs(key, value as KavElement));
                }
                else
                {
                    this[key].Value = value;
                }
                return false;
            }
            KavElement outAdded;
            if (value is KavElement)
            {
                Add(key, outAdded = (value as KavElement));
            }
            else
            {
                Add(key, outAdded = new KavElement(this, value));
            }
            OnValueChanged(new KavSetChangeEventArgs(key, outAdded));
            return true;
        }

        /// <summary>
        /// Behaves like the two-argument Set, but metadata is consulted only when the key is new.
        /// It is looked up by ObjectName parsed from the key, and Access comes from that name's
        /// SubDeviceIndex.
        /// </summary>
        public bool Set(string key, object value, ObjectMetadata metadata)
        {
            if (ContainsKey(key))
            {
                if (value is KavElement)
                {
                    this[key] = (value as KavElement);
                    OnValueChanged(new KavSetChangeEventArgs(key, value as KavElement));
                }
                else
                {
                    this[key].Value = value;
                }
                return false;
            }
            KavElement outAdded;
            if (value is KavElement)
            {
                Add(key, outAdded = (value as KavElement));
            }
            else
            {
                Add(key, outAdded = new KavElement(this, value));
            }
            ObjectInfo oi;
            ObjectName on = new ObjectName(key);

            if (metadata.TryGetValue(on, out oi))
            {
                outAdded.Access = oi.GetAccess(on.SubDeviceIndex);
                outAdded.Tag = oi.Ordering;
            }
            // Access and Tag are applied before this call, so handlers already see them.
            OnValueChanged(new KavSetChangeEventArgs(key, outAdded));
            return true;
        }


        /// <summary>
        /// 擬似パラメータの強制 設定
        /// </summary>
        public bool Set(string key, string value, KavElement.Base btype)
        {
            if (!ContainsKey(key))
            {
                // 存在しないKeyについては作ってしまうため
                // イベント通知で Set するしか方法がない
                KavElement outAdded = new KavElement(this, (KavElement)null);
                Add(key, outAdded);
                OnValueChanged(new KavSetChangeEventArgs(key, outAdded));
            }
            this[key].set_payload(btype, value);
            return true;
        }

        /// <summary>
        /// The given access is applied only to a newly added key. An existing entry keeps its
        /// current Access.
        /// </summary>
        public bool Set(string key, object value, KavElement.AccessType access)
        {
            if (ContainsKey(key))
            {
                if (value is KavElement)
                {
                    this[key] = (value as KavElement);
                    OnValueChanged(new KavSetChangeEventArgs(key, value as KavElement));
                }
                else
                {
                    this[key].Value = value;
                }
                return false;
            }
            KavElement outAdded;
            if (value is KavElement)
            {
                Add(key, outAdded = (value as KavElement));
            }
            else
            {
                Add(key, outAdded = new KavElement(this, value));
            }
            this[key].Access = access;
            OnValueChanged(new KavSetChangeEventArgs(key, outAdded));
            return true;
        }

        /// <summary>
        /// 指定キーの中で最大の KavElement.AccessType を返す。
        /// </summary>
        public KavElement.AccessType MaximumAccess(params string[] keys)
        {
            return MaximumAccess((IEnumerable<string>)keys);
        }

        /// <summary>
        /// Compares AccessType values by their enum order. Missing keys are ignored, and an empty
        /// key list gives None.
        /// </summary>
        public KavElement.AccessType MaximumAccess(IEnumerable<string> keys)
        {
            KavElement.AccessType work = KavElement.AccessType.None;
            foreach (var key in keys)
            {
                if (ContainsKey(key))
                {
                    if (this[key].Access > work)
                    {
                        work = this[key].Access;
                    }
                }
            }
            return work;
        }
        /// <summary>
        /// 指定キーの中で最小の KavElement.AccessType を返す。
        /// 取得できないキーがあれば None。
        /// </summary>
        public KavElement.AccessType MinimumAccess(IEnumerable<string> keys)
        {
            // An empty key list returns ReadWrite. Any key that the filtered TryGetValue rejects,
            // whether missing, Access None or an error, makes the whole result None.
            KavElement.AccessType work = KavElement.AccessType.ReadWrite;
            foreach (var key in keys)
            {
                KavElement ke;
                if (!TryGetValue(key, out ke))
                    return KavElement.AccessType.None;
                if (this[key].Access < work)
                {
                    work = this[key].Access;
                }
            }
            return work;
        }

        /// <summary>
        /// Returns true when the key was added as a placeholder. A key stored with a null element
        /// is first given a NoObject error element, so Access and Tag have an object to land on.
        /// </summary>
        public bool SetAccess(string key, KavElement.AccessType access, uint tag)
        {
            if (!ContainsKey(key))
            {
                Add(key, new KavElement(this, (KavElement)null));
                this[key].Access = access;
                this[key].Tag = tag;
                return true;
            }
            if (this[key] == null)
                this[key] = new KavElement(this, KavElement.Error.NoObject);
            this[key].Access = access;
            this[key].Tag = tag;

            return false;
        }

        /// <summary>
        /// Unlike the tagged overload, this does not replace a null element, and it raises no event
        /// for a new key.
        /// </summary>
        public bool SetAccess(string key, KavElement.AccessType access)
        {
            if (!ContainsKey(key))
            {
                Add(key, new KavElement(this, (KavElement)null));
                this[key].Access = access;
                return true;
            }
            this[key].Access = access;
            return false;
        }


        /// <summary>
        /// Returns (added, deleted, modified) from the point of view of compare. Item1 holds keys
        /// only in compare, Item2 keys only in this set, and Item3 keys in both whose String
        /// differs, holding compare's element. Elements are shared with the sources, not copied.
        /// Example: {a, b, c} against {b, c, d} with c differing gives ({d}, {a}, {c}).
        /// </summary>
        public Tuple<KavSet, KavSet, KavSet> Difference(KavSet compare)
        {
            KavSet iAdd = new KavSet();
            KavSet iDel = new KavSet();
            KavSet iMod = new KavSet();

            // Both sets are sorted with the default string comparer. The walk below uses
            // string.Compare, whose ordering it must agree with for the two enumerators to step in
            // step.
            SortedSet<string> targetKeys = new SortedSet<string>(this.Keys);
            SortedSet<string> compareKeys = new SortedSet<string>(compare.Keys);

            bool readyT = true;
            bool readyC = true;
            SortedSet<string>.Enumerator st = targetKeys.GetEnumerator();
            SortedSet<string>.Enumerator se = compareKeys.GetEnumerator();

            readyT = st.MoveNext();
            readyC = se.MoveNext();

            while (readyT || readyC)
            {
                if (readyT == false)
                {
                    iAdd.Add(se.Current, compare[se.Current]);
                    readyC = se.MoveNext();
                    continue;
                }
                if (readyC == false)
                {
                    iDel.Add(st.Current, this[st.Current]);
                    readyT = st.MoveNext();
                    continue;
                }

                int order = string.Compare(st.Current, se.Current);
                if (order < 0)
                {
                    iDel.Add(st.Current, this[st.Current]);
                    readyT = st.MoveNext();
                    continue;
                }
                if (order > 0)
                {
                    iAdd.Add(se.Current, compare[se.Current]);
                    readyC = se.MoveNext();
                    continue;
                }
                // Keys present on both sides are compared by their String form only.
                if (this[st.Current].String != compare[se.Current].String)
                {
                    iMod.Add(st.Current, compare[se.Current]);
                }
                readyT = st.MoveNext();
                readyC = se.MoveNext();
            }
            return new Tuple<KavSet, KavSet, KavSet>(iAdd, iDel, iMod);
        }

        /// <summary>
        /// 入力の KavSet のうち、既存のキーの値のみ上書きする。
        /// </summary>
        public void assume(KavSet input)
        {
            foreach (string ikey in input.Keys)
            {
                if (this.ContainsKey(ikey))
                    this[ikey].Value = input[ikey];
            }
        }

        /// <summary>
        /// 入力の KavSet の項目で置き換える。
        /// 存在しないキーはアクセス権とタグごと追加する。
        /// </summary>
        public void merge(KavSet input)
        {
            foreach (string ikey in input.Keys)
            {
                if (this.ContainsKey(ikey))
                    this[ikey] = new KavElement(this, input[ikey]);
                else
                {
                    this.Add(ikey, new KavElement(this, input[ikey]));
                    this[ikey].Access = input[ikey].Access;
                    this[ikey].Tag = input[ikey].Tag;
                }
            }
        }

        /// <summary>
        /// Hides Dictionary.Remove, so calls through a Dictionary reference skip the notification.
        /// A removal is announced with a null element, and only when a key was actually removed.
        /// </summary>
        public new bool Remove(string key)
        {
            if (base.Remove(key))
            {
                OnValueChanged(new KavSetChangeEventArgs(key, null));
                return true;
            }
            return false;
        }

        /// <summary>
        /// Output has the form "{a:1, b:2, }", with a trailing separator after the last pair and
        /// "{}" for an empty set.
        /// </summary>
        public override string ToString()
        {
            StringBuilder work = new StringBuilder();

            work.Append("{");
            foreach (var pair in this)
            {
                work.Append(pair.Key);
                work.Append(":");
                work.Append(pair.Value.String);
                work.Append(", ");
            }
            work.Append("}");

            return work.ToString();
        }
    }
}
