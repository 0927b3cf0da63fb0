/*
 * Starts the mod when BepInEx loads it. Awake keeps the logger, binds each setting to the
 * plug-in's .cfg file with its default and help text, then patches the game through Harmony and
 * adds a WeakSpotManager to the plug-in's own game object. The settings live in static fields, so
 * the static Harmony patch classes and World can read them as Plugin.X.Value without a reference
 * to the instance. They stay null until Awake has run. Binding comes first, so no patched method
 * can run while an entry is still null.
 */
using BepInEx;
using BepInEx.Configuration;
using BepInEx.Logging;
using HarmonyLib;

namespace OreWeakSpots
{
    /// <summary>
    /// The first argument, Guid, is also the Harmony id. BepInEx names the config file after it,
    /// which gives oreweakspots.cfg, and World unpatches by it before each start.
    /// </summary>
    [BepInPlugin(Guid, "Ore Weak Spots", "1.0.0")]
    public class Plugin : BaseUnityPlugin
    {
        public const string Guid = "oreweakspots";

        public static ManualLogSource Log;
        public static ConfigEntry<bool> Enabled;
        public static ConfigEntry<bool> DebugLog;
        public static ConfigEntry<bool> AllRocks;
        public static ConfigEntry<string> OreNames;
        public static ConfigEntry<string> Excluded;
        public static ConfigEntry<int> SpotCount;
        public static ConfigEntry<float> SpotSize;
        public static ConfigEntry<float> SpotLifetime;
        public static ConfigEntry<float> MaxDistance;
        public static ConfigEntry<float> MinSpacing;
        public static ConfigEntry<float> ActiveDuration;
        public static ConfigEntry<SpotColorOption> SpotColor;
        public static ConfigEntry<float> HitTolerance;
        public static ConfigEntry<float> CritMultiplier;
        public static ConfigEntry<CritNumberColorOption> CritNumberColor;
        public static ConfigEntry<CritSoundOption> CritSound;
        public static ConfigEntry<float> SoundVolume;

        private void Awake()
        {
            Log = Logger;
            Enabled = Config.Bind("Geral", "Enabled", true, "Liga ou desliga os pontos fracos.");
            DebugLog = Config.Bind("Geral", "DebugLog", false, "Escreve no log cada golpe, marcação e ponto colocado.");
            AllRocks = Config.Bind("Minérios", "AllRocks", false, "Abre pontos fracos em qualquer rocha, não só em minérios.");
            OreNames = Config.Bind("Minérios", "OreNames", "copper,tin,silver,obsidian,mudpile,meteorite", "Partes de nome (separadas por vírgula) que contam como minério; o que não estiver aqui ainda conta se soltar algo além de pedra.");
            Excluded = Config.Bind("Minérios", "Excluded", "", "Partes de nome (separadas por vírgula) que nunca contam como minério; vale antes de tudo.");
            SpotCount = Config.Bind("Pontos", "SpotCount", 3, "Quantos pontos fracos ficam abertos no minério.");
            SpotSize = Config.Bind("Pontos", "SpotSize", 1f, "Escala do tamanho dos pontos fracos.");
            SpotLifetime = Config.Bind("Pontos", "SpotLifetime", 10f, "Segundos que um ponto fica aberto antes de reabrir em outro lugar (±15%).");
            MaxDistance = Config.Bind("Pontos", "MaxDistance", 3f, "Distância máxima (m) dos olhos até um ponto, para que fique ao alcance.");
            MinSpacing = Config.Bind("Pontos", "MinSpacing", 0.5f, "Distância mínima (m) entre dois pontos.");
            ActiveDuration = Config.Bind("Pontos", "ActiveDuration", 20f, "Segundos sem golpe nem mira até os pontos sumirem.");
            SpotColor = Config.Bind("Pontos", "SpotColor", SpotColorOption.Azul, "Cor dos pontos: Azul ou Dourado.");
            // World.AwayFromSpots reads the same value to find a point on the rock that is too far
            // from every open spot to count as a crit.
            HitTolerance = Config.Bind("Crítico", "HitTolerance", 0.5f, "Distância máxima (m) do golpe ao ponto para ser crítico.");
            CritMultiplier = Config.Bind("Crítico", "CritMultiplier", 2f, "Multiplicador do dano de picareta no crítico.");
            CritNumberColor = Config.Bind("Crítico", "CritNumberColor", CritNumberColorOption.Amarelo, "Cor do número de dano do crítico: Amarelo, Vermelho ou Normal.");
            CritSound = Config.Bind("Som", "CritSound", CritSoundOption.Automatico, "Som do crítico: Automatico (arquivos, senão o do jogo, senão o do mod), Arquivo (pasta SFX), Jogo, Mod ou Nenhum.");
            SoundVolume = Config.Bind("Som", "SoundVolume", 0.8f, "Volume do som do crítico (0 a 1).");

            // PatchAll with no argument applies every [HarmonyPatch] class in this assembly. Among
            // them are the Damage prefixes on MineRock5, MineRock and Destructible and the
            // DamageText postfix.
            new Harmony(Guid).PatchAll();
            // The manager sits on the plug-in's game object and so shares its lifetime. The
            // patches reach it only through its static members, such as OnPickaxeHit and
            // IsRecentCrit.
            gameObject.AddComponent<WeakSpotManager>();
        }
    }
}
