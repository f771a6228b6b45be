// Stand-in for MonoMod.RuntimeDetour, which is not served here: a small working replacement that
// hands the real detour to Lib.Harmony. Only hooks of the form (orig, self) on instance methods that
// take no arguments and return nothing are supported.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace MonoMod.RuntimeDetour.HookGen
{
    public static class HookEndpointManager
    {
        private static readonly Dictionary<MethodBase, List<Delegate>> hooks = new Dictionary<MethodBase, List<Delegate>>();

        // Set just before the method's own body is called, so that call passes the prefix.
        [ThreadStatic]
        private static bool callingOriginal;

        public static void Add(MethodBase method, Delegate hook)
        {
            if (!hooks.TryGetValue(method, out List<Delegate> chain))
            {
                hooks[method] = chain = new List<Delegate>();
                Patch(method);
            }
            chain.Add(hook);
        }

        // Takes out the hook equal to the one given: a fresh delegate to the same method is equal.
        public static void Remove(MethodBase method, Delegate hook)
        {
            if (hooks.TryGetValue(method, out List<Delegate> chain))
            {
                chain.Remove(hook);
            }
        }

#if NET
        private static readonly HarmonyLib.Harmony harmony = new HarmonyLib.Harmony("MonoMod.RuntimeDetour.HookGen");

        private static void Patch(MethodBase method) => harmony.Patch(method, prefix: new HarmonyLib.HarmonyMethod(typeof(HookEndpointManager).GetMethod(nameof(Prefix), BindingFlags.Static | BindingFlags.NonPublic)));
#else
        // Only the net10.0 build, where Lib.Harmony is served, can hook.
        private static void Patch(MethodBase method) => throw new PlatformNotSupportedException();
#endif

        private static bool Prefix(object __instance, MethodBase __originalMethod)
        {
            if (callingOriginal)
            {
                callingOriginal = false;
                return true;
            }
            Delegate[] chain = hooks[__originalMethod].ToArray();
            Call(__originalMethod, chain, chain.Length - 1, __instance);
            return false;
        }

        // Runs hook number index, the last added outermost; its orig runs the one before it, and the
        // first one's orig runs the method's own body.
        private static void Call(MethodBase method, Delegate[] chain, int index, object self)
        {
            if (index < 0)
            {
                callingOriginal = true;
                method.Invoke(self, null);
                return;
            }
            Action<object> next = target => Call(method, chain, index - 1, target);
            Type origType = chain[index].GetType().GetMethod("Invoke").GetParameters()[0].ParameterType;
            chain[index].DynamicInvoke(Delegate.CreateDelegate(origType, next.Target, next.Method), self);
        }
    }
}
