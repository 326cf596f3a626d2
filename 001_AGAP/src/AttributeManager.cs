/*
 * Turns fields and parameterless methods tagged with AGAPDataAttribute into event data. Each
 * instance stands for one watched object, held through a WeakReference, or for one static type.
 * When built, it scans that type by reflection, files each tagged member under every event name on
 * its attribute, and joins the static activeHelpers list. GetEventData walks all active instances
 * and adds values for the named event and then for "*", never overwriting a key already present.
 * It then purges instances whose target failed and serializes the result with LitJson. typeWatcher
 * and instanceWatcher let RemoveType and RemoveObject find their instances, and Reset clears all
 * static state.
 */
using System;
using System.Collections.Generic;
using System.Reflection;

namespace AGAP
{
    class AttributeManager
    {
        /// <summary>
        /// Order matters: existing keys are never overwritten, so instances earlier in this list
        /// win when two produce the same key.
        /// </summary>
        static LinkedList<AttributeManager> activeHelpers = new LinkedList<AttributeManager>();
        static Dictionary<Type, AttributeManager> typeWatcher = new Dictionary<Type, AttributeManager>();
        /// <summary>
        /// WeakReference uses reference equality, so a watched object is found by scanning the keys
        /// and comparing Target, not by lookup.
        /// </summary>
        static Dictionary<WeakReference, AttributeManager> instanceWatcher = new Dictionary<WeakReference, AttributeManager>();
        /// <summary>
        /// Instances whose member read threw TargetException. They are removed after the
        /// activeHelpers loop, because removing inside it would break that enumeration.
        /// </summary>
        static LinkedList<AttributeManager> purgeList = new LinkedList<AttributeManager>();

        /// <summary>
        /// Maps an event name, or "*" for all events, to the tagged members to read for it.
        /// </summary>
        Dictionary<string, List<FieldInfo>> fieldMap = new Dictionary<string, List<FieldInfo>>();
        WeakReference owner;
        Type ownerType;

        /// <summary>
        /// Type instance: it registers only static members, and Object stays null, so reflection
        /// reads those members with a null target.
        /// </summary>
        AttributeManager(Type staticType)
        {
            owner = null;
            ownerType = staticType;
            RegisterStaticAGAPDataAttributes();
            activeHelpers.AddLast(this);
        }

        /// <summary>
        /// Object instance: it registers both instance and static members of the runtime type.
        /// </summary>
        AttributeManager(object owner)
        {
            this.owner = new WeakReference(owner);
            ownerType = owner.GetType();
            RegisterNonStaticAGAPDataAttributes();
            RegisterStaticAGAPDataAttributes();
            activeHelpers.AddLast(this);
        }

        public static event LogGeneralEventHandler LogGeneralEvent;

        public static Dictionary<string, object> GetObjectDictionary(object obj)
        {
            Dictionary<string, object> data = new Dictionary<string, object>();
            if (obj != null)
            {
                // The temporary instance briefly joins activeHelpers and is removed straight away
                // by RemoveSelf.
                AttributeManager h = new AttributeManager(obj);
                h.ProcessEvent("*", ref data);
                h.RemoveSelf();
            }
            return data;
        }

        // Given an event name and a bag of object, retrieves the JSON encoding of the data associated with the object
        public static string GetEventData(string evtName, Dictionary<string, object> data)
        {
            AGAPHelper.Log("Encoding data for " + evtName);

            // A null extras argument becomes an empty dictionary. Otherwise the caller's
            // dictionary is filled in place, and its keys take priority over attribute values.
            if (data == null)
            {
                data = new Dictionary<string, object>();
            }
            foreach (AttributeManager h in activeHelpers)
            {
                h.GetEventData(evtName, ref data);
            }
            foreach (AttributeManager h in purgeList)
            {
                h.RemoveSelf();
            }
            purgeList.Clear();
            try
            {
                // LogGeneralEvent fires only after serialization succeeds, and it receives the
                // same dictionary.
                string json = LitJson.JsonMapper.ToJson(data);

                if (LogGeneralEvent != null)
                {
                    LogGeneralEvent(evtName, data);
                }

                return json;
            }
            catch (LitJson.JsonException e)
            {
                AGAPHelper.LogError(e.ToString());
                string d = string.Empty;
                foreach (KeyValuePair<string, object> p in data)
                {
                    d += "  " + p.Key + " = " + p.Value + " type(" + (p.Value == null ? "null" : p.Value.GetType().ToString()) + ")\n";
                }
                AGAPHelper.LogError("Data object was " + d);

                return "{}";
            }
            catch (InvalidCastException e)
            {
                AGAPHelper.LogError(e.ToString());
                string d = string.Empty;
                foreach (KeyValuePair<string, object> p in data)
                {
                    d += "  " + p.Key + " = " + p.Value + " type(" + (p.Value == null ? "null" : p.Value.GetType().ToString()) + ")\n";
                }
                AGAPHelper.LogError("Data object was " + d);

                return "{}";
            }
        }

        /// <summary>
        /// One instance per type; repeat calls are ignored.
        /// </summary>
        public static void ManageType(Type t)
        {
            if (typeWatcher.ContainsKey(t) == false)
            {
                typeWatcher.Add(t, new AttributeManager(t));
            }
        }

        /// <summary>
        /// Linear scan. A dead reference never matches, so a collected object counts as not
        /// watched.
        /// </summary>
        public static bool IsWatching(object o)
        {
            foreach (WeakReference w in instanceWatcher.Keys)
            {
                if (w.IsAlive && w.Target == o)
                {
                    return true;
                }
            }
            return false;
        }

        public static void ManageObject(object o)
        {
            if (o == null)
            {
                AGAPHelper.LogError("Rejecting null object");
                return;
            }
            if (IsWatching(o))
            {
                AGAPHelper.LogError("Object " + o + " is already being watched");
                return;
            }

            WeakReference weakRef = new WeakReference(o);
            // A fresh WeakReference equals only itself, so this check never finds an existing
            // entry; the IsWatching scan above is what blocks duplicates.
            if (instanceWatcher.ContainsKey(weakRef) == false)
            {
                instanceWatcher.Add(weakRef, new AttributeManager(o));
            }
        }

        /// <summary>
        /// Counts live watched objects only; type instances and collected owners count as zero.
        /// </summary>
        public static int NumObjects
        {
            get
            {
                int count = 0;
                foreach (AttributeManager h in activeHelpers)
                {
                    if (h.Object != null)
                    {
                        ++count;
                    }
                }
                return count;
            }
        }

        /// <summary>
        /// Returns right after the first RemoveSelf, which also stops the enumeration of
        /// instanceWatcher.Keys now that RemoveSelf has changed that dictionary.
        /// </summary>
        public static void RemoveObject(object o)
        {
            if (o == null)
            {
                return;
            }

            foreach (WeakReference w in instanceWatcher.Keys)
            {
                if (w.IsAlive && w.Target == o)
                {
                    foreach (AttributeManager h in activeHelpers)
                    {
                        if (h.Object == o)
                        {
                            h.RemoveSelf();
                            return;
                        }
                    }
                }
            }
        }

        public static void RemoveType(Type t)
        {
            if (typeWatcher.ContainsKey(t) == true)
            {
                foreach (AttributeManager h in activeHelpers)
                {
                    if (h.owner == null && h.ownerType == t)
                    {
                        h.RemoveSelf();
                        // The break is needed because RemoveSelf has just changed activeHelpers.
                        break;
                    }
                }
                typeWatcher.Remove(t);
            }
        }

        public static void Reset()
        {
            activeHelpers.Clear();
            typeWatcher.Clear();
            instanceWatcher.Clear();
            purgeList.Clear();
            LogGeneralEvent = null;
        }

        /// <summary>
        /// Null for type instances and for collected owners. When it is passed as a reflection
        /// target, static members still read, while instance members throw TargetException, which
        /// marks the instance for purging.
        /// </summary>
        object Object
        {
            get { return owner == null ? null : owner.IsAlive ? owner.Target : null; }
        }

        /// <summary>
        /// Each loop stops after its first removal, because changing a dictionary inside its
        /// foreach would throw on the next step.
        /// </summary>
        void RemoveSelf()
        {
            RemoveNonStaticAGAPDataAttributes();
            RemoveStaticAGAPDataAttributes();
            foreach (var p in instanceWatcher)
            {
                if (p.Value == this)
                {
                    instanceWatcher.Remove(p.Key);
                    break;
                }
            }
            foreach (var p in typeWatcher)
            {
                if (p.Value == this)
                {
                    typeWatcher.Remove(p.Key);
                    break;
                }
            }
            activeHelpers.Remove(this);
        }

        /// <summary>
        /// Reads every member filed under evtName, either getting the field value or invoking the
        /// method with no arguments, and adds the value under translatedName only if that key is
        /// absent. TargetException marks this instance for purging; any other exception propagates.
        /// </summary>
        void ProcessEvent(string evtName, ref Dictionary<string, object> dataPairs)
        {
            if (fieldMap.ContainsKey(evtName) == true)
            {
                List<FieldInfo> dataFields = fieldMap[evtName];
                bool needsPurge = false;
                foreach (FieldInfo f in dataFields)
                {
                    try
                    {
                        MemberInfo info = f.info;
                        if (info is System.Reflection.FieldInfo)
                        {
                            object val = ((System.Reflection.FieldInfo)info).GetValue(Object);

                            if (dataPairs.ContainsKey(f.translatedName) == false)
                            {
                                dataPairs.Add(f.translatedName, val);
                            }
                        }
                        if (info is MethodInfo)
                        {
                            object val = ((MethodInfo)info).Invoke(Object, null);

                            if (dataPairs.ContainsKey(f.translatedName) == false)
                            {
                                dataPairs.Add(f.translatedName, val);
                            }
                        }
                    }
                    catch (TargetException)
                    {
                        needsPurge = true;
                    }
                }
                if (needsPurge == true)
                {
                    purgeList.AddLast(this);
                }
            }
        }

        void GetEventData(string evtName, ref Dictionary<string, object> dataPairs)
        {
            // The named event is processed first, so its entries win over "*" entries that use the
            // same key.
            ProcessEvent(evtName, ref dataPairs);

            ProcessEvent("*", ref dataPairs);
        }

        void RegisterStaticAGAPDataAttributes()
        {
            RegisterAGAPDataAttributes(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic);
        }

        void RegisterNonStaticAGAPDataAttributes()
        {
            RegisterAGAPDataAttributes(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
        }

        void RemoveStaticAGAPDataAttributes()
        {
            UnregisterAGAPDataAttributes(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic);
        }

        void RemoveNonStaticAGAPDataAttributes()
        {
            UnregisterAGAPDataAttributes(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
        }

        void UnregisterAGAPDataAttributes(BindingFlags flags)
        {
            System.Reflection.FieldInfo[] fInfo = ownerType.GetFields(flags);
            foreach (System.Reflection.FieldInfo f in fInfo)
            {
                object[] attributes = f.GetCustomAttributes(true);
                foreach (object a in attributes)
                {
                    if (a is AGAPDataAttribute)
                    {
                        AGAPDataAttribute dA = (AGAPDataAttribute)a;
                        UnregisterAttributeData(dA, f);
                    }
                }
            }
            MethodInfo[] mInfo = ownerType.GetMethods(flags);
            foreach (MethodInfo m in mInfo)
            {
                object[] attributes = m.GetCustomAttributes(true);
                foreach (object a in attributes)
                {
                    if (a is AGAPDataAttribute)
                    {
                        AGAPDataAttribute dA = (AGAPDataAttribute)a;
                        UnregisterAttributeData(dA, m);
                    }
                }
            }
        }

        /// <summary>
        /// GetCustomAttributes(true) includes inherited attributes, and each matching attribute
        /// registers its member again.
        /// </summary>
        void RegisterAGAPDataAttributes(BindingFlags flags)
        {
            System.Reflection.FieldInfo[] fInfo = ownerType.GetFields(flags);
            foreach (System.Reflection.FieldInfo f in fInfo)
            {
                object[] attributes = f.GetCustomAttributes(true);
                foreach (object a in attributes)
                {
                    if (a is AGAPDataAttribute)
                    {
                        AGAPDataAttribute dA = (AGAPDataAttribute)a;
                        RegisterAttributeData(dA, f);
                    }
                }
            }
            MethodInfo[] mInfo = ownerType.GetMethods(flags);
            foreach (MethodInfo m in mInfo)
            {
                object[] attributes = m.GetCustomAttributes(true);
                foreach (object a in attributes)
                {
                    if (a is AGAPDataAttribute)
                    {
                        AGAPDataAttribute dA = (AGAPDataAttribute)a;
                        RegisterAttributeData(dA, m);
                    }
                }
            }
        }

        /// <summary>
        /// Adds one entry per event name listed on the attribute, creating the list for an event
        /// the first time it is seen.
        /// </summary>
        void RegisterAttributeData(AGAPDataAttribute d, MemberInfo fldInfo)
        {
            foreach (string evt in d.events)
            {
                if (fieldMap.ContainsKey(evt) == false)
                {
                    fieldMap.Add(evt, new List<FieldInfo>());
                }

                // For a field "hp" on type Play.Game: the name "score" gives "Play.Game.score",
                // and with fullOverride it gives "score". With no name, null is passed on and the
                // FieldInfo constructor builds "Play.Game.hp".
                string translatedName = d.nameOverride == null ? null : d.fullOverride == false ? fldInfo.DeclaringType + "." + d.nameOverride : d.nameOverride;
                FieldInfo fi = new FieldInfo(translatedName, fldInfo);

                fieldMap[evt].Add(fi);
            }
        }

        /// <summary>
        /// Matches members by name and declaring type name, so every member that shares a name is
        /// removed together.
        /// </summary>
        void UnregisterAttributeData(AGAPDataAttribute d, MemberInfo mInfo)
        {
            foreach (string evt in d.events)
            {
                if (fieldMap.ContainsKey(evt) == true)
                {
                    fieldMap[evt].RemoveAll(new RemoveIfMatches(mInfo).Match);
                }
            }
        }

        /// <summary>
        /// This nested struct hides System.Reflection.FieldInfo inside this class, which is why the
        /// reflection type is written out in full elsewhere.
        /// </summary>
        struct FieldInfo
        {
            public string translatedName;
            public MemberInfo info;

            public FieldInfo(string name, MemberInfo info)
            {
                this.translatedName = name != null ? name : info.DeclaringType.FullName + "." + info.Name;
                this.info = info;
            }

            public override string ToString()
            {
                return "FieldInfo( " + translatedName + ", " + info.Name + " )";
            }
        }

        class RemoveIfMatches
        {
            MemberInfo m;

            public RemoveIfMatches(MemberInfo member)
            {
                m = member;
            }

            public bool Equals(FieldInfo f)
            {
                return Match(f);
            }

            /// <summary>
            /// This is the predicate passed to RemoveAll; Equals(FieldInfo) only forwards to it.
            /// </summary>
            public bool Match(FieldInfo f)
            {
                return f.info.Name == m.Name && f.info.DeclaringType.FullName == m.DeclaringType.FullName;
            }
        }

    }
}
