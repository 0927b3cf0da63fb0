// Stand-in for the game's own assembly (assembly_valheim), which cannot run here: the types that
// the plug-in names, with their members of the real kind, doing the part the plug-in's jobs rest
// on: the player's hand, aim and eyes, blows that wear rocks down, drop tables, prefabs found by
// hash or name, and damage numbers printed as the player would see them.
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using Object = UnityEngine.Object;

public class Skills : MonoBehaviour
{
    public enum SkillType { None, Axes, Pickaxes }
}

public class ItemDrop : MonoBehaviour
{
    public class ItemData
    {
        public SharedData m_shared = new SharedData();

        public class SharedData
        {
            public Skills.SkillType m_skillType;
        }
    }
}

public class EffectList
{
    public EffectData[] m_effectPrefabs = new EffectData[0];

    public class EffectData
    {
        public GameObject m_prefab;
    }
}

public class Character : MonoBehaviour
{
    public EffectList m_critHitEffects = new EffectList();
}

public class Player : Character
{
    private const float MaxInteractDistance = 5f;
    public static Player m_localPlayer;
    // The item in the right hand; the host puts the tool there.
    public ItemDrop.ItemData m_rightItem;

    public ItemDrop.ItemData GetCurrentWeapon() => m_rightItem;

    public Vector3 GetEyePoint() => transform.position + Vector3.up * 1.6f;

    // The nearest thing that the camera's ray meets within reach, the player's own body left out.
    public GameObject GetHoverObject()
    {
        Camera cam = Camera.main;
        if (cam == null) return null;
        GameObject best = null;
        float bestDist = float.MaxValue;
        foreach (RaycastHit hit in Physics.RaycastAll(cam.transform.position, cam.transform.forward, 50f, ~0, QueryTriggerInteraction.Ignore))
        {
            if (hit.collider.transform.IsChildOf(transform) || hit.distance >= bestDist) continue;
            bestDist = hit.distance;
            best = Vector3.Distance(GetEyePoint(), hit.point) <= MaxInteractDistance ? hit.collider.gameObject : null;
        }
        return best;
    }
}

public class HitData
{
    public DamageTypes m_damage;
    public Vector3 m_point;
    public Skills.SkillType m_skill;
    // The game keeps the attacker's network id; here the character itself.
    private Character m_attacker;

    public void SetAttacker(Character attacker) { m_attacker = attacker; }
    public Character GetAttacker() => m_attacker;

    public enum DamageModifier { Normal, Resistant, Weak, Immune, Ignore, VeryResistant, VeryWeak }

    public struct DamageModifiers
    {
        public DamageModifier m_chop;
        public DamageModifier m_pickaxe;
    }

    public struct DamageTypes
    {
        public float m_blunt, m_chop, m_pickaxe;
        public float GetTotalDamage() => m_blunt + m_chop + m_pickaxe;
    }
}

public class DropTable
{
    public List<DropData> m_drops = new List<DropData>();

    public struct DropData
    {
        public GameObject m_item;
    }
}

public class DropOnDestroyed : MonoBehaviour
{
    public DropTable m_dropWhenDestroyed = new DropTable();
}

public class ZDO
{
    private readonly int m_prefab;
    internal ZDO(int prefab) { m_prefab = prefab; }
    public int GetPrefab() => m_prefab;
}

public class ZNetView : MonoBehaviour
{
    private ZDO m_zdo;

    // An instance's name is its prefab's, with "(Clone)" behind it.
    private void Awake() { m_zdo = new ZDO(ZNetScene.Hash(gameObject.name.Replace("(Clone)", "").Trim())); }

    public ZDO GetZDO() => m_zdo;
}

public class ZNetScene : MonoBehaviour
{
    public static ZNetScene instance;
    public List<GameObject> m_prefabs = new List<GameObject>();

    private void Awake() { instance = this; }

    internal static int Hash(string name) => StringComparer.Ordinal.GetHashCode(name);

    public GameObject GetPrefab(int hash) => m_prefabs.Find(p => Hash(p.name) == hash);
    public GameObject GetPrefab(string name) => m_prefabs.Find(p => p.name == name);
}

public class MineRock : MonoBehaviour
{
    public string m_name = "";
    public float m_health = 100f;
    public DropTable m_dropItems = new DropTable();
    private ZNetView m_nview;

    private void Awake() { m_nview = GetComponent<ZNetView>(); }

    public void Damage(HitData hit) { Rocks.TakeBlow(this, ref m_health, hit); }
}

public class MineRock5 : MonoBehaviour
{
    public string m_name = "";
    public float m_health = 100f;
    public DropTable m_dropItems = new DropTable();
    private ZNetView m_nview;

    private void Awake() { m_nview = GetComponent<ZNetView>(); }

    public void Damage(HitData hit) { Rocks.TakeBlow(this, ref m_health, hit); }
}

public class Destructible : MonoBehaviour
{
    public float m_health = 100f;
    public HitData.DamageModifiers m_damages;
    public GameObject m_spawnWhenDestroyed;
    private ZNetView m_nview;

    private void Awake() { m_nview = GetComponent<ZNetView>(); }

    public void Damage(HitData hit) { Rocks.TakeBlow(this, ref m_health, hit); }
}

internal static class Rocks
{
    // The blow's whole damage comes off the health, its number shows, and at 0 the rock is gone.
    internal static void TakeBlow(Component rock, ref float health, HitData hit)
    {
        float damage = hit.m_damage.GetTotalDamage();
        health -= damage;
        if (DamageText.instance != null)
            DamageText.instance.ShowText(HitData.DamageModifier.Normal, hit.m_point, damage, hit.GetAttacker() == Player.m_localPlayer);
        if (health <= 0f) Object.Destroy(rock.gameObject);
    }
}

public class DamageText : MonoBehaviour
{
    public enum TextType { Normal, Resistant, Weak, Immune }

    private class WorldTextInstance
    {
        public Vector3 m_worldPos;
        public TMP_Text m_textField;
    }

    private readonly List<WorldTextInstance> m_worldTexts = new List<WorldTextInstance>();

    public static DamageText instance { get; private set; }

    private void Awake() { instance = this; }

    public void ShowText(HitData.DamageModifier type, Vector3 pos, float dmg, bool player = false)
    {
        TextType t = type == HitData.DamageModifier.Immune || type == HitData.DamageModifier.Ignore ? TextType.Immune
            : (type == HitData.DamageModifier.Resistant || type == HitData.DamageModifier.VeryResistant ? TextType.Resistant
            : (type == HitData.DamageModifier.Weak || type == HitData.DamageModifier.VeryWeak ? TextType.Weak : TextType.Normal));
        Camera cam = Camera.main;
        AddInworldText(t, pos, cam != null ? Vector3.Distance(cam.transform.position, pos) : 0f, dmg.ToString("0"), player);
    }

    private void AddInworldText(TextType type, Vector3 pos, float distance, string text, bool mySelf)
    {
        Color color = type == TextType.Normal ? Color.white : (type == TextType.Weak ? new Color(1f, 0.55f, 0.2f) : new Color(0.6f, 0.6f, 0.6f));
        m_worldTexts.Add(new WorldTextInstance { m_worldPos = pos, m_textField = new TMP_Text { text = text, color = color } });
    }

    // Each number is drawn once, in the frame after its blow, then fades.
    private void Update()
    {
        foreach (WorldTextInstance w in m_worldTexts)
        {
            Color c = w.m_textField.color;
            string shown = c == Color.white ? "branco" : (c == Color.yellow ? "amarelo" : (c == Color.red ? "vermelho" : c.ToString()));
            Console.WriteLine("[número na tela] " + w.m_textField.text + " em " + w.m_worldPos + ", " + shown);
        }
        m_worldTexts.Clear();
    }
}

namespace TMPro
{
    // The game's damage numbers are TextMeshPro texts; the colour and the text are what is read here.
    public class TMP_Text
    {
        public string text { get; set; }
        public Color color { get; set; }
    }
}
