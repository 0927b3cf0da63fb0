using System.Collections;
using System.Reflection;
using HarmonyLib;
using UnityEngine;

namespace OreWeakSpots
{
    // The rock gets the blow before the game applies it, so a crit can still raise the damage.
    [HarmonyPatch(typeof(MineRock5), nameof(MineRock5.Damage))]
    internal static class MineRock5DamagePatch
    {
        private static void Prefix(MineRock5 __instance, HitData hit) { WeakSpotManager.OnPickaxeHit(__instance, hit); }
    }

    [HarmonyPatch(typeof(MineRock), nameof(MineRock.Damage))]
    internal static class MineRockDamagePatch
    {
        private static void Prefix(MineRock __instance, HitData hit) { WeakSpotManager.OnPickaxeHit(__instance, hit); }
    }

    [HarmonyPatch(typeof(Destructible), nameof(Destructible.Damage))]
    internal static class DestructibleDamagePatch
    {
        private static void Prefix(Destructible __instance, HitData hit) { WeakSpotManager.OnPickaxeHit(__instance, hit); }
    }

    // The number comes after the game's network round, so the crit is matched by time and place.
    [HarmonyPatch(typeof(DamageText), "AddInworldText")]
    internal static class CritNumberColorPatch
    {
        private static void Postfix(DamageText __instance, Vector3 pos)
        {
            CritNumberColorOption pick = Plugin.CritNumberColor.Value;
            if (pick == CritNumberColorOption.Normal || !WeakSpotManager.IsRecentCrit(pos)) return;
            IList texts = (IList)WeakSpotManager.FindField(typeof(DamageText), "m_worldTexts").GetValue(__instance);
            object last = texts[texts.Count - 1];
            object field = WeakSpotManager.FindField(last.GetType(), "m_textField").GetValue(last);
            // The text component is reached by name too, so its assembly need not be referenced.
            PropertyInfo color = field.GetType().GetProperty("color");
            color.SetValue(field, pick == CritNumberColorOption.Vermelho ? Color.red : Color.yellow);
        }
    }
}
