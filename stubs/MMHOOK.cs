// Stand-in for the game's hook assembly (MMHOOK, On.RoR2): each event wraps a game method, as
// MonoMod hooks do; a hook gets the original and the instance, the last one added runs outermost.
using System;

namespace On.RoR2;

public static class ChestRevealer
{
    public static class RevealedObject
    {
        public delegate void orig_OnEnable(global::RoR2.ChestRevealer.RevealedObject self);

        public delegate void hook_OnEnable(orig_OnEnable orig, global::RoR2.ChestRevealer.RevealedObject self);

        public static event hook_OnEnable OnEnable;

        internal static void Invoke(orig_OnEnable method, global::RoR2.ChestRevealer.RevealedObject self)
        {
            foreach (hook_OnEnable hook in OnEnable?.GetInvocationList() ?? Array.Empty<Delegate>())
            {
                var inner = method;
                method = instance => hook(inner, instance);
            }
            method(self);
        }
    }
}
