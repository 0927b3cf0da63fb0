using System;
using System.Collections.Generic;
using System.Linq;
using BepInEx;
using HarmonyLib;
using OreWeakSpots;
using UnityEngine;
using UnityEngine.Audio;

// The hosts' part: BepInEx starting the plug-in, and the game's world that its jobs need: the local
// player with a camera at the eyes and a pickaxe in hand, a copper deposit of two parts in front of
// them, a silver vein, a plain stone, another character, and a creature prefab with a crit sound.
public class World
{
    public const float Frame = 0.05f;
    // Points on the front faces: the copper's right-hand part, and the plain stone.
    public static readonly Vector3 Face = new Vector3(0.5f, 0.7f, 1.9f);
    public static readonly Vector3 StoneFace = new Vector3(-5f, 0.7f, 1.9f);

    public readonly Plugin Plugin;
    public readonly Player Player;
    public readonly Camera Camera;
    public readonly Character Other;
    public readonly MineRock5 Copper;
    public readonly MineRock Silver;
    public readonly Destructible Stone;
    private readonly ZNetScene _scene;

    public World(string configPath, bool creature = true)
    {
        // A new game process: an empty scene and none of an earlier start's patches.
        Engine.Reset();
        new Harmony(Plugin.Guid).UnpatchAll(Plugin.Guid);
        Paths.ConfigPath = configPath;
        Plugin = new GameObject("BepInEx_Manager").AddComponent<Plugin>();

        _scene = new GameObject("_NetScene").AddComponent<ZNetScene>();
        new GameObject("_DamageText").AddComponent<DamageText>();
        Player = new GameObject("Player(Clone)").AddComponent<Player>();
        BoxCollider body = Player.gameObject.AddComponent<BoxCollider>();
        body.center = new Vector3(0f, 0.9f, 0f);
        body.size = new Vector3(0.6f, 1.8f, 0.6f);
        Player.m_localPlayer = Player;
        Player.m_rightItem = new ItemDrop.ItemData();
        Player.m_rightItem.m_shared.m_skillType = Skills.SkillType.Pickaxes;
        Camera = new GameObject("Main Camera").AddComponent<Camera>();
        Camera.transform.SetParent(Player.transform, false);
        Camera.transform.position = Player.GetEyePoint();
        Other = new GameObject("Greydwarf(Clone)").AddComponent<Character>();

        Copper = Rock("rock4_copper", new Vector3(0f, 0f, 2.5f), 2).AddComponent<MineRock5>();
        Copper.m_name = "$piece_deposit_copper";
        Copper.m_health = 400f;
        Copper.m_dropItems.m_drops.Add(new DropTable.DropData { m_item = Prefab("CopperOre") });
        Silver = Rock("silvervein", new Vector3(5f, 0f, 2.5f), 1).AddComponent<MineRock>();
        Silver.m_name = "$piece_deposit_silvervein";
        Silver.m_dropItems.m_drops.Add(new DropTable.DropData { m_item = Prefab("SilverOre") });
        GameObject stone = Rock("Rock_3", new Vector3(-5f, 0f, 2.5f), 1);
        stone.AddComponent<DropOnDestroyed>().m_dropWhenDestroyed.m_drops.Add(new DropTable.DropData { m_item = Prefab("Stone") });
        Stone = stone.AddComponent<Destructible>();
        Stone.m_damages.m_chop = HitData.DamageModifier.Immune;

        if (!creature) return;
        GameObject fx = Prefab("fx_crit");
        AudioSource sound = fx.AddComponent<AudioSource>();
        sound.clip = AudioClip.Create("sfx_greydwarf_crit", 4410, 1, 44100, false);
        sound.outputAudioMixerGroup = new AudioMixerGroup { name = "SFX" };
        Prefab("Greydwarf").AddComponent<Character>().m_critHitEffects.m_effectPrefabs = new[] { new EffectList.EffectData { m_prefab = fx } };
    }

    // A prefab lies inactive in memory, known to ZNetScene by name.
    public GameObject Prefab(string name)
    {
        GameObject go = new GameObject(name);
        go.SetActive(false);
        _scene.m_prefabs.Add(go);
        return go;
    }

    // A networked rock instance, its parts side by side, each a box 1.2 m wide and 1.4 m high.
    private GameObject Rock(string prefab, Vector3 at, int parts)
    {
        Prefab(prefab);
        GameObject root = new GameObject(prefab + "(Clone)");
        root.transform.position = at;
        root.AddComponent<ZNetView>();
        for (int i = 0; i < parts; i++)
        {
            GameObject part = new GameObject("part" + i);
            part.transform.SetParent(root.transform, false);
            part.transform.localPosition = new Vector3((i - (parts - 1) / 2f) * 1.2f, 0.7f, 0f);
            part.AddComponent<BoxCollider>().size = new Vector3(1.2f, 1.4f, 1.2f);
        }
        return root;
    }

    public void Run(float seconds)
    {
        for (int i = (int)Math.Round(seconds / Frame); i > 0; i--) Engine.RunFrame(Frame);
    }

    public void AimAt(Vector3 point)
    {
        Camera.transform.forward = (point - Camera.transform.position).normalized;
    }

    // A blow as the game makes it: who struck, the tool's skill, its damage and the point struck.
    public HitData Swing(Action<HitData> damage, Vector3 point, Skills.SkillType skill = Skills.SkillType.Pickaxes, Character attacker = null)
    {
        HitData hit = new HitData { m_point = point, m_skill = skill };
        if (skill == Skills.SkillType.Pickaxes) hit.m_damage.m_pickaxe = 20f;
        else hit.m_damage.m_chop = 20f;
        hit.m_damage.m_blunt = 5f;
        hit.SetAttacker(attacker != null ? attacker : Player);
        damage(hit);
        return hit;
    }

    // A point on the copper's front face farther than HitTolerance from every open spot.
    public Vector3 AwayFromSpots()
    {
        List<Vector3> spots = Spots();
        for (float x = -0.9f; x <= 0.9f; x += 0.1f)
            for (float y = 0.1f; y <= 1.3f; y += 0.1f)
            {
                Vector3 p = new Vector3(x, y, 1.9f);
                if (spots.TrueForAll(s => Vector3.Distance(s, p) > Plugin.HitTolerance.Value)) return p;
            }
        throw new InvalidOperationException("no point on the face is clear of the spots");
    }

    // The weak spots open on the rock, as the player sees them.
    public List<Vector3> Spots() => Engine.GameObjects.Where(g => g.name == "OreWeakSpot" && g.activeInHierarchy).Select(g => g.transform.position).ToList();

    public AudioClip LastSound() => Player.GetComponentsInChildren<AudioSource>().Select(s => s.LastPlayedClip).FirstOrDefault(c => c != null);
}
