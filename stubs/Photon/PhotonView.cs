// Stand-in for PUN classic 1.x's PhotonView (Photon Unity Networking), not the real SDK: routes
// RPCs by view id to the [PunRPC] methods of the components on its GameObject.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using UnityEngine;

public class PhotonView : MonoBehaviour
{
    /// <summary>The same number in every process for the same scene object (the scene's view is 1),
    /// so an RPC reaches the same object everywhere.</summary>
    public int viewID = 1;

    public static PhotonView Get(Component component)
    {
        return component.GetComponent<PhotonView>();
    }

    /// <summary>All: here at once and on the others; Others: on the others; MasterClient: on the
    /// master (here at once when this client is the master).</summary>
    public void RPC(string methodName, PhotonTargets target, params object[] parameters)
    {
        PhotonNetwork.SendRpc(this, methodName, target, null, parameters ?? new object[0]);
    }

    /// <summary>Runs the RPC on that player only (here at once when it is the local player).</summary>
    public void RPC(string methodName, PhotonPlayer targetPlayer, params object[] parameters)
    {
        PhotonNetwork.SendRpc(this, methodName, null, targetPlayer, parameters ?? new object[0]);
    }

    /// <summary>Finds the active view with that id.</summary>
    internal static PhotonView Find(int id)
    {
        return Engine.ActiveBehaviours().OfType<PhotonView>().FirstOrDefault(v => v && v.viewID == id);
    }

    /// <summary>Calls the [PunRPC] method of that name on each component of this GameObject that has
    /// one taking these arguments. A call made here rethrows what the method throws, as a direct call
    /// would; a call that came over the network logs it.</summary>
    internal void Execute(string methodName, object[] args, bool fromNetwork)
    {
        args = args ?? new object[0];
        bool found = false;
        foreach (var behaviour in GetComponents<MonoBehaviour>())
        {
            foreach (var method in RpcMethods(behaviour.GetType(), methodName))
            {
                if (!TryConvert(method.GetParameters(), args, out object[] call)) continue;
                found = true;
                try
                {
                    var result = method.Invoke(behaviour, call);
                    if (result is IEnumerator routine) behaviour.StartCoroutine(routine);
                }
                catch (TargetInvocationException e)
                {
                    var inner = e.InnerException ?? e;
                    if (!fromNetwork) ExceptionDispatchInfo.Capture(inner).Throw();
                    Debug.LogException(inner);
                }
                break;
            }
        }
        if (!found)
            Debug.LogError("PhotonView with ID " + viewID + " has no method \"" + methodName +
                "\" marked with the [PunRPC] attribute that takes (" + string.Join(", ", args.Select(a => a == null ? "no value" : a.GetType().Name)) + ")");
    }

    static readonly Dictionary<(Type, string), List<MethodInfo>> rpcCache = new Dictionary<(Type, string), List<MethodInfo>>();

    static List<MethodInfo> RpcMethods(Type type, string name)
    {
        if (!rpcCache.TryGetValue((type, name), out var list))
        {
            list = new List<MethodInfo>();
            const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
            for (var t = type; t != null && t != typeof(MonoBehaviour); t = t.BaseType)
                list.AddRange(t.GetMethods(flags).Where(m => m.Name == name && m.IsDefined(typeof(PunRPC), true)));
            rpcCache[(type, name)] = list;
        }
        return list;
    }

    static bool TryConvert(ParameterInfo[] ps, object[] args, out object[] call)
    {
        call = null;
        if (ps.Length != args.Length) return false;
        var result = new object[args.Length];
        for (int i = 0; i < ps.Length; i++)
            if (!TryConvertValue(args[i], ps[i].ParameterType, out result[i])) return false;
        call = result;
        return true;
    }

    /// <summary>Fits a value from the wire to a parameter type (e.g. long to int, object[] to string[]).</summary>
    static bool TryConvertValue(object value, Type type, out object converted)
    {
        converted = value;
        if (value == null) return !type.IsValueType || Nullable.GetUnderlyingType(type) != null;
        if (type.IsInstanceOfType(value)) return true;
        if (type.IsArray && value is Array source)
        {
            var elementType = type.GetElementType();
            var target = Array.CreateInstance(elementType, source.Length);
            for (int i = 0; i < source.Length; i++)
            {
                if (!TryConvertValue(source.GetValue(i), elementType, out object element)) return false;
                target.SetValue(element, i);
            }
            converted = target;
            return true;
        }
        var underlying = Nullable.GetUnderlyingType(type) ?? type;
        if (underlying.IsPrimitive && value is IConvertible && value.GetType().IsPrimitive && (underlying == typeof(bool)) == (value is bool))
        {
            try
            {
                converted = Convert.ChangeType(value, underlying, System.Globalization.CultureInfo.InvariantCulture);
                return true;
            }
            catch (Exception) { return false; }
        }
        if (underlying.IsEnum && value.GetType().IsPrimitive && !(value is bool))
        {
            converted = Enum.ToObject(underlying, value);
            return true;
        }
        return false;
    }
}
