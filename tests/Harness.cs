// Test helper: each test starts as a fresh launch of the app. The player is reset and the static
// state of the scripts and stand-ins is put back as it was before any scene ran.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

public static class Harness
{
    private static readonly List<KeyValuePair<FieldInfo, object>> s_Statics = new List<KeyValuePair<FieldInfo, object>>();

    static Harness()
    {
        HashSet<Type> types = new HashSet<Type>();
        foreach (Assembly assembly in new[] { typeof(GestureObject).Assembly, typeof(Player).Assembly })
            foreach (Type type in assembly.GetTypes())
                for (Type t = type; t != null && t.Assembly != typeof(object).Assembly; t = t.BaseType)
                    if (!t.ContainsGenericParameters && t != typeof(Player)) types.Add(t);
        foreach (Type type in types)
            foreach (FieldInfo field in type.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                if (!field.IsLiteral) s_Statics.Add(new KeyValuePair<FieldInfo, object>(field, field.GetValue(null)));
    }

    /// <summary>Builds the scene as the example does, after a fresh launch; beforeLoad runs just before the load.</summary>
    public static Scene Launch(string name, bool android = false, bool buffer = false, Action<Scene> beforeLoad = null)
    {
        Player.Reset();
        foreach (KeyValuePair<FieldInfo, object> s in s_Statics)
        {
            object value = s.Value;
            if (value is IList && !(value is Array) || value is IDictionary)
            {
                if (s.Key.IsInitOnly) { if (value is IList) ((IList)value).Clear(); continue; }
                value = Activator.CreateInstance(value.GetType());
            }
            if (!s.Key.IsInitOnly) s.Key.SetValue(null, value);
        }
        return Scene.Build(name, android, buffer, beforeLoad);
    }
}
