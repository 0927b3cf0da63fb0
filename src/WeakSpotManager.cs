/*
 * Turns pickaxe strikes on ore into a weak-spot minigame for the local player. While a pickaxe is
 * held, Update follows the ore the player aims at (checked every 0.1 s) and marks it with WeakSpot
 * markers placed on its visible surface through FindSurfacePoint. The static OnPickaxeHit entry
 * point filters each hit and passes it to the single instance in _inst. A hit near a hittable spot
 * has its pickaxe damage multiplied, plays a flash and a sound, and moves that spot. Meshes,
 * texture, shader and a synthetic clip are built in Awake, optional sound files load in a
 * coroutine, and creature sounds are looked up lazily on the first crit.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.Networking;

namespace OreWeakSpots
{
    public class WeakSpotManager : MonoBehaviour
    {
        /// <summary>
        /// Set in Awake; every static entry point returns early until it is set, and a later
        /// instance replaces it.
        /// </summary>
        private static WeakSpotManager _inst;

        private Component _target;
        private readonly List<WeakSpot> _spots = new List<WeakSpot>();

        /// <summary>
        /// Starting at -100 keeps the 1.5 s windows in IsRecentHit and IsRecentCrit false at
        /// startup, because Time.time minus -100 is at least 100.
        /// </summary>
        private static float _lastHitTime = -100f;
        private static float _lastCritTime = -100f;
        /// <summary>
        /// Refreshed by accepted hits and by scans that still find the same ore; Update clears the
        /// spots once it is older than ActiveDuration.
        /// </summary>
        private float _lastSeenTime;
        /// <summary>
        /// Time of the next aim scan; Update moves it 0.1 s ahead each time it scans.
        /// </summary>
        private float _nextScan;
        /// <summary>
        /// Where the ore was hit or aimed at. Update clears the spots when the player is more than
        /// 10 m from it.
        /// </summary>
        private Vector3 _anchor;
        /// <summary>
        /// Frame of the last crit. -1 never equals Time.frameCount, so nothing counts as a repeat
        /// before the first crit.
        /// </summary>
        private int _critFrame = -1;

        // Assets are made on the fly (texture, meshes, clips) so no asset bundle is needed.
        private Texture2D _glowTex;
        private Mesh _quadMesh;
        private Mesh _sphereMesh;
        private Shader _shader;
        private AudioClip _critClip;
        /// <summary>
        /// Clips from WAV and OGG files in the SFX folder, filled one by one by LoadSoundFiles.
        /// </summary>
        private readonly List<AudioClip> _fileClips = new List<AudioClip>();
        /// <summary>
        /// Clips taken from creature crit effects by FindGameCritSound, filled at most once.
        /// </summary>
        private readonly List<AudioClip> _gameClips = new List<AudioClip>();

        private static Vector3 _lastHitPos;
        private static Vector3 _lastCritPos;

        /// <summary>
        /// First mixer group found on a creature effect's AudioSource. It is used when the player
        /// audio source is created.
        /// </summary>
        private AudioMixerGroup _mixerGroup;
        private bool _gameSoundSearched;
        private AudioSource _playerAudio;
        /// <summary>
        /// Player that owns _playerAudio. A different local player object makes GetPlayerAudio
        /// build a new source.
        /// </summary>
        private Player _audioOwner;

        // GetField does not return private fields of base types; walk up the chain.
        public static FieldInfo FindField(Type t, string name)
        {
            // Checks the most derived type first and returns the first match, so a field on a
            // subclass hides one with the same name further up. Returns null when no type in the
            // chain declares the field.
            for (; t != null; t = t.BaseType)
            {
                FieldInfo f = t.GetField(name, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
                if (f != null) return f;
            }
            return null;
        }

        private void Awake()
        {
            _inst = this;
            // Glow texture and quad mesh are made before any spot exists, because MakeQuad and
            // MakeSphere only read them.
            _glowTex = MakeGlowTexture(64);
            _quadMesh = MakeQuadMesh();
            // The sphere mesh comes from a temporary primitive. Only the GameObject is destroyed,
            // and the shared built-in mesh stays usable.
            GameObject sphere = GameObject.CreatePrimitive(PrimitiveType.Sphere);
            _sphereMesh = sphere.GetComponent<MeshFilter>().sharedMesh;
            UnityEngine.Object.Destroy(sphere);
            // Shaders are tried in this order and the first one found wins. With none, MakeQuad
            // and MakeSphere return objects whose renderers are disabled.
            string[] names = { "Sprites/Default", "Legacy Shaders/Particles/Alpha Blended", "Unlit/Transparent", "UI/Default" };
            for (int i = 0; i < names.Length && _shader == null; i++)
            {
                _shader = Shader.Find(names[i]);
                if (_shader != null) Plugin.Log.LogInfo("Shader usado: " + names[i]);
            }
            if (_shader == null) Plugin.Log.LogWarning("Nenhum shader transparente encontrado; só a luz do ponto será visível.");
            _critClip = MakeCritClip();
            // File clips arrive over several frames. Until then PlayCritSound falls back to game
            // clips or the synthetic clip.
            StartCoroutine(LoadSoundFiles());
        }

        // ---------- public entry point ----------
        public static void OnPickaxeHit(Component rock, HitData hit)
        {
            // Hits that arrive before Awake, or with no local player, are ignored quietly, without
            // the debug log line.
            if (_inst == null || hit == null || rock == null) return;
            if (!Plugin.Enabled.Value) return;
            Player lp = Player.m_localPlayer;
            if (lp == null) return;

            Character attacker = hit.GetAttacker();
            bool fromUs = attacker == lp;

            // Only the first failing check is reported. A null reason means the hit was accepted.
            string reason = null;
            if (!fromUs) reason = "golpe não é do jogador local (" + (attacker == null ? "nulo" : attacker.name) + ")";
            else if (hit.m_skill != Skills.SkillType.Pickaxes) reason = "ferramenta não é picareta (" + hit.m_skill + ")";
            else if (!IsOre(rock)) reason = "não está na lista de minérios";

            if (Plugin.DebugLog.Value)
                Plugin.Log.LogInfo("Golpe em " + OreId(rock) + " (" + rock.GetType().Name + "): " + (reason == null ? "aceito" : "ignorado, " + reason));
            if (reason != null) return;
            _inst.HandleHit(rock, hit);
        }

        /// <summary>
        /// Prefers an m_nview field found by reflection on the component's own type chain, then any
        /// ZNetView on a parent.
        /// </summary>
        private static ZNetView NViewOf(Component rock)
        {
            ZNetView nv = null;
            FieldInfo fi = FindField(rock.GetType(), "m_nview");
            if (fi != null) nv = fi.GetValue(rock) as ZNetView;
            if (nv == null) nv = rock.GetComponentInParent<ZNetView>();
            return nv;
        }

        // The networked object's transform, or the hierarchy root when there is none.
        private static Transform RootOf(Component rock)
        {
            // The result is used as the ore's root when deciding which colliders and bounds belong
            // to it.
            ZNetView nv = NViewOf(rock);
            return nv != null ? nv.transform : rock.transform.root;
        }

        // Prefab name when the instance has a ZNetView, plus the component's m_name if it has one.
        private static string OreId(Component rock)
        {
            // Starts from the GameObject name, replaces it with the prefab name when the networked
            // object's ZDO resolves to a prefab, then adds m_name after a space when the component
            // has a non-empty one.
            string id = rock.gameObject.name;
            ZNetView nv = NViewOf(rock);
            if (nv != null && ZNetScene.instance != null)
            {
                ZDO zdo = nv.GetZDO();
                if (zdo != null)
                {
                    GameObject prefab = ZNetScene.instance.GetPrefab(zdo.GetPrefab());
                    if (prefab != null) id = prefab.name;
                }
            }
            FieldInfo fi = FindField(rock.GetType(), "m_name");
            if (fi != null)
            {
                string s = fi.GetValue(rock) as string;
                if (!string.IsNullOrEmpty(s)) id = id + " " + s;
            }
            return id;
        }

        private bool BelongsToTarget(Collider c)
        {
            Transform t = c.transform;
            // A collider counts when it is under the networked root or under the component's own
            // transform, which covers ores whose colliders sit beside the component.
            return t.IsChildOf(RootOf(_target)) || t.IsChildOf(_target.transform);
        }

        /// <summary>
        /// The list is lowercased here but the name is not, so callers pass a lowercased name.
        /// Entries match as substrings and blank entries are skipped. For example, the list "Tin,
        /// ,copper" gives "tin" and "copper", and the name "rock_tin" matches.
        /// </summary>
        private static bool NameMatches(string name, string list)
        {
            string[] parts = list.ToLowerInvariant().Split(',');
            for (int i = 0; i < parts.Length; i++)
            {
                string p = parts[i].Trim();
                if (p.Length > 0 && name.Contains(p)) return true;
            }
            return false;
        }

        // Explicit exclude list wins, then the rock check, then "any rock" mode,
        // then the item-name list, then the drop table as a fallback.
        private static bool IsOre(Component rock)
        {
            // The same lowercased id is tested against both the exclude list and the ore list.
            string name = OreId(rock).ToLowerInvariant();
            if (NameMatches(name, Plugin.Excluded.Value)) return false;
            if (!IsRock(rock)) return false;
            if (Plugin.AllRocks.Value) return true;
            if (NameMatches(name, Plugin.OreNames.Value)) return true;
            return DropsMoreThanStone(rock, 0);
        }

        // Takes pickaxe damage and ignores axes, so not wood.
        private static bool IsRock(Component rock)
        {
            Destructible d = rock as Destructible;
            // Components that are not Destructible pass at once and are left to the name lists and
            // the drop check.
            if (d == null) return true;   // MineRock/MineRock5 are rock by construction
            HitData.DamageModifier pick = d.m_damages.m_pickaxe;
            HitData.DamageModifier chop = d.m_damages.m_chop;
            // Example: a pickaxe modifier other than Immune or Ignore, together with an Immune
            // chop modifier, gives true. If chop takes normal damage, it is treated as wood and
            // rejected.
            bool stony = pick != HitData.DamageModifier.Immune && pick != HitData.DamageModifier.Ignore;
            bool axeProof = chop == HitData.DamageModifier.Immune || chop == HitData.DamageModifier.Ignore;
            return stony && axeProof;
        }

        /// <summary>
        /// An ore here is anything whose drop table holds at least one item not named Stone. An
        /// empty or missing table gives false.
        /// </summary>
        private static bool DropsMoreThanStone(Component rock, int depth)
        {
            DropTable table = null;
            FieldInfo fi = FindField(rock.GetType(), "m_dropItems");
            if (fi != null) table = fi.GetValue(rock) as DropTable;
            Destructible d = rock as Destructible;
            if (d != null)
            {
                // A Destructible keeps its drops on the DropOnDestroyed component.
                DropOnDestroyed dod = d.GetComponent<DropOnDestroyed>();
                // When present, the DropOnDestroyed table replaces whatever m_dropItems held.
                if (dod != null) table = dod.m_dropWhenDestroyed;
                // No drops of its own: the real table is on the pile it turns into.
                if ((table == null || table.m_drops == null || table.m_drops.Count == 0)
                    && d.m_spawnWhenDestroyed != null && depth < 2)
                {
                    Component inner = d.m_spawnWhenDestroyed.GetComponent<MineRock5>();
                    if (inner == null) inner = d.m_spawnWhenDestroyed.GetComponent<MineRock>();
                    if (inner != null) return DropsMoreThanStone(inner, depth + 1);
                }
            }
            if (table == null || table.m_drops == null) return false;
            for (int i = 0; i < table.m_drops.Count; i++)
            {
                GameObject item = table.m_drops[i].m_item;
                if (item != null && item.name != "Stone") return true;
            }
            return false;
        }

        /// <summary>
        /// Any previous spots are removed first. ClearSpots also nulls _target, so the new target
        /// is set after it.
        /// </summary>
        private void SetTarget(Component rock, Vector3 anchor)
        {
            ClearSpots();
            _target = rock;
            _anchor = anchor;
            _lastSeenTime = Time.time;
            if (Plugin.DebugLog.Value)
                Plugin.Log.LogInfo("Marcando " + OreId(rock) + " (" + rock.GetType().Name + ") com " + Plugin.SpotCount.Value + " pontos fracos.");
            // With SpotCount 0 the ore is still targeted but gets no spots.
            for (int i = 0; i < Plugin.SpotCount.Value; i++)
            {
                WeakSpot s = CreateSpot();
                // With three spots the arguments are 0, 0.3 and 0.6.
                s.Relocate(i * 0.3f);  // stagger them
                _spots.Add(s);
            }
        }

        /// <summary>
        /// The first accepted hit on a new ore only selects it. Later hits on the same ore are
        /// checked against the spots.
        /// </summary>
        private void HandleHit(Component rock, HitData hit)
        {
            _lastSeenTime = Time.time;
            // Every accepted hit is recorded for IsRecentHit, whether or not it becomes a crit.
            NoteHit(hit);
            // One blow can reach this more than once in a frame; later copies on the same target get the crit too.
            if (_critFrame == Time.frameCount && _target == rock) { ApplyCrit(hit); return; }
            if (_target != rock)
            {
                SetTarget(rock, hit.m_point);   // no weak spots, this hit only discovers the ore
                return;
            }
            // Picks the nearest hittable spot to the impact point. Example: spots 0.4 m and 1.2 m
            // away with a tolerance of 0.5 m give a crit on the first.
            WeakSpot best = null;
            float bestDist = float.MaxValue;
            for (int i = 0; i < _spots.Count; i++)
            {
                WeakSpot s = _spots[i];
                if (!s.IsHittable) continue;
                float d = Vector3.Distance(s.Position, hit.m_point);
                if (d < bestDist) { bestDist = d; best = s; }
            }
            if (Plugin.DebugLog.Value)
                Plugin.Log.LogInfo("Golpe em " + rock.name + ": distância até o ponto mais próximo = " + (best == null ? "nenhum ponto" : bestDist.ToString("0.00") + " m"));
            if (best != null && bestDist <= Plugin.HitTolerance.Value)
            {
                // Recorded before the damage change so that repeat calls in this frame take the
                // early path above and get the same multiplier.
                _critFrame = Time.frameCount;
                ApplyCrit(hit);
                PlayCritEffects(best.Position, best.Color);
                // The struck spot moves elsewhere, and the others stay where they are.
                best.Relocate(0.5f);
            }
        }

        /// <summary>
        /// Changes the HitData in place, so the caller's hit carries the higher damage. Only the
        /// pickaxe part is scaled, so 20 with a multiplier of 2 becomes 40.
        /// </summary>
        private void ApplyCrit(HitData hit)
        {
            float before = hit.m_damage.m_pickaxe;
            hit.m_damage.m_pickaxe *= Plugin.CritMultiplier.Value;
            if (Plugin.DebugLog.Value)
                Plugin.Log.LogInfo("Crítico: dano de picareta " + before.ToString("0.0") + " → " + hit.m_damage.m_pickaxe.ToString("0.0") + " (x" + Plugin.CritMultiplier.Value.ToString("0.##") + ")");
        }

        private static void NoteHit(HitData hit)
        {
            _lastHitTime = Time.time;
            _lastHitPos = hit.m_point;
            if (Plugin.DebugLog.Value)
                Plugin.Log.LogInfo("Dano do golpe: picareta " + hit.m_damage.m_pickaxe.ToString("0.0") + ", total " + hit.m_damage.GetTotalDamage().ToString("0.0"));
        }

        /// <summary>
        /// True within 1.5 s of the last accepted hit and within 4 m of it (16 is 4 squared).
        /// </summary>
        public static bool IsRecentHit(Vector3 pos)
        {
            return Time.time - _lastHitTime < 1.5f && (pos - _lastHitPos).sqrMagnitude < 16f;
        }

        private void Update()
        {
            // A destroyed target compares equal to null in Unity, so its leftover spots are
            // removed here.
            if (_target == null && _spots.Count > 0) ClearSpots();   // target died or was un-marked
            Player lp = Player.m_localPlayer;
            // Putting the pickaxe away, or disabling the mod, drops the target at once.
            if (!Plugin.Enabled.Value || lp == null || !HoldingPickaxe(lp))
            {
                if (_target != null) ClearSpots();
                return;
            }
            // Follow whatever ore the player is aiming at.
            if (Time.time >= _nextScan)
            {
                _nextScan = Time.time + 0.1f;
                ScanAimedOre(lp);
            }
            // The scan may have set or kept a target. Without one there is nothing to tick.
            if (_target == null) return;

            bool walkedAway = Vector3.Distance(lp.transform.position, _anchor) > 10f;
            bool timedOut = Time.time - _lastSeenTime > Plugin.ActiveDuration.Value;
            if (walkedAway || timedOut) { ClearSpots(); return; }

            Camera cam = Camera.main;
            // Each spot is ticked with the main camera, which may be null.
            for (int i = 0; i < _spots.Count; i++) _spots[i].Tick(cam);
        }

        private static bool HoldingPickaxe(Player player)
        {
            ItemDrop.ItemData weapon = player.GetCurrentWeapon();
            // Only the equipped weapon's skill type is checked, so any item that uses the Pickaxes
            // skill counts.
            return weapon != null && weapon.m_shared != null && weapon.m_shared.m_skillType == Skills.SkillType.Pickaxes;
        }

        // Marks the ore the player is aiming at.
        private void ScanAimedOre(Player player)
        {
            GameObject hover = player.GetHoverObject();
            if (hover == null) return;
            // The lookup order means a MineRock5 parent wins over a MineRock, and both win over a
            // Destructible.
            Component rock = hover.GetComponentInParent<MineRock5>();
            if (rock == null) rock = hover.GetComponentInParent<MineRock>();
            if (rock == null) rock = hover.GetComponentInParent<Destructible>();
            if (rock == null || !IsOre(rock)) return;
            Vector3 aim;
            // The anchor is the exact ray hit on the ore when there is one, and otherwise the
            // hovered object's position.
            bool aimedRock = AimPointOn(rock, out aim);
            if (rock != _target)
            {
                SetTarget(rock, aimedRock ? aim : hover.transform.position);  // aim first: spots spawn around the anchor
                return;
            }
            // Same instance: refresh the activity window, and re-anchor on where it is being chipped.
            _lastSeenTime = Time.time;
            // Keeping the anchor on the latest aim point stops the 10 m walk-away check from
            // firing while the player mines around a large ore.
            if (aimedRock) _anchor = aim;
        }

        /// <summary>
        /// Casts a 30 m ray from the main camera against all layers, ignoring triggers. The hits
        /// are unsorted, so the nearest one that belongs to the rock is kept by distance.
        /// </summary>
        private bool AimPointOn(Component rock, out Vector3 point)
        {
            point = Vector3.zero;
            Camera cam = Camera.main;
            if (cam == null) return false;
            RaycastHit[] hits = Physics.RaycastAll(cam.transform.position, cam.transform.forward, 30f, ~0, QueryTriggerInteraction.Ignore);
            float best = float.MaxValue;
            // BelongsToTarget reads _target, so the field is swapped for the loop and restored
            // afterwards. Callers see no change.
            Component saved = _target;
            _target = rock;   // reuse the same definition of "belongs to the ore"
            for (int i = 0; i < hits.Length; i++)
            {
                if (hits[i].distance < best && BelongsToTarget(hits[i].collider))
                {
                    best = hits[i].distance;
                    point = hits[i].point;
                }
            }
            _target = saved;
            // False when there is no camera or when no hit belongs to the rock, and point is then
            // Vector3.zero.
            return best < float.MaxValue;
        }

        /// <summary>
        /// Also removes the target, so this is the single way an ore stops being marked.
        /// </summary>
        private void ClearSpots()
        {
            for (int i = 0; i < _spots.Count; i++) _spots[i].Destroy();
            _spots.Clear();
            _target = null;
        }

        // Union of the bounds of the target's enabled, solid, active colliders.
        private bool TargetBounds(out Bounds bounds)
        {
            // Colliders under both the root and the component are merged. A collider found in both
            // passes does not change the result, because Encapsulate of the same bounds adds
            // nothing.
            bounds = default(Bounds);
            bool any = false;
            Transform[] where = { RootOf(_target), _target.transform };
            for (int pass = 0; pass < 2; pass++)
            {
                // Skip the second pass when both are the same object.
                if (pass == 1 && where[1] == where[0]) break;
                Collider[] cols = where[pass].GetComponentsInChildren<Collider>();
                for (int i = 0; i < cols.Length; i++)
                {
                    Collider c = cols[i];
                    // Disabled, trigger and inactive colliders are skipped so the bounds follow
                    // only what a ray can hit.
                    if (c == null || !c.enabled || c.isTrigger || !c.gameObject.activeInHierarchy) continue;
                    if (!any) { bounds = c.bounds; any = true; }
                    else bounds.Encapsulate(c.bounds);
                }
            }
            return any;
        }

        // A point the player would see and be able to strike from where they stand: on the ore itself,
        // close, nothing in the way, and away from the other spots.
        public bool FindSurfacePoint(WeakSpot self, out Vector3 pos, out Vector3 normal, out Collider col)
        {
            pos = Vector3.zero;
            normal = Vector3.up;
            col = null;
            Player player = Player.m_localPlayer;
            if (player == null || _target == null) return false;
            Bounds b;
            if (!TargetBounds(out b)) return false;

            Vector3 eye = player.GetEyePoint();
            float maxDist = Plugin.MaxDistance.Value;
            float minSpacing = Plugin.MinSpacing.Value;
            int missed = 0, blocked = 0, far = 0, crowded = 0;
            string blocker = "";

            // Random points inside the ore's bounds, aimed at from the player's eyes.
            for (int tries = 0; tries < 50; tries++)
            {
                // A random point inside the unit sphere scaled by the extents lies within the
                // ellipsoid that fits the bounds box.
                Vector3 candidate = b.center + Vector3.Scale(UnityEngine.Random.insideUnitSphere, b.extents);
                Vector3 dir = candidate - eye;
                float dist = dir.magnitude;
                // Candidates almost at the eye give no usable direction.
                if (dist < 0.1f) continue;
                dir /= dist;

                // Lengthening the ray by the bounds diagonal lets it reach surfaces behind the
                // random point.
                RaycastHit[] hits = Physics.RaycastAll(eye, dir, dist + b.size.magnitude, ~0, QueryTriggerInteraction.Ignore);
                if (hits.Length == 0) { missed++; continue; }   // aimed but the ray went through empty space

                Array.Sort(hits, (h1, h2) => h1.distance.CompareTo(h2.distance));   // RaycastAll does not sort its hits

                // First hit that is not the player's own body.
                RaycastHit hit = default(RaycastHit);
                bool foundAny = false;
                for (int i = 0; i < hits.Length; i++)
                {
                    // The player's own colliders lie along the ray from the eyes, so they are
                    // passed over.
                    if (hits[i].collider.transform.IsChildOf(player.transform)) continue;
                    hit = hits[i];
                    foundAny = true;
                    break;
                }
                if (!foundAny) { missed++; continue; }

                // Only the target ore may answer; anything else is in the way.
                if (!BelongsToTarget(hit.collider)) { blocked++; blocker = hit.collider.name + " (layer " + LayerMask.LayerToName(hit.collider.gameObject.layer) + ")"; continue; }
                // Distance is measured from the eyes along the ray to the surface, not to the
                // random point.
                if (hit.distance > maxDist) { far++; continue; }
                bool tooClose = false;
                for (int i2 = 0; i2 < _spots.Count; i2++)
                {
                    WeakSpot o = _spots[i2];
                    // The spot being placed and spots not yet placed are ignored, so a moving spot
                    // does not block itself.
                    if (o == self || !o.IsPlaced) continue;
                    if (Vector3.Distance(o.Position, hit.point) < minSpacing) { tooClose = true; break; }
                }
                if (tooClose) { crowded++; continue; }

                pos = hit.point;
                normal = hit.normal;
                col = hit.collider;
                if (Plugin.DebugLog.Value)
                    Plugin.Log.LogInfo("Ponto fraco colocado em " + hit.collider.name + " a " + hit.distance.ToString("0.0") + " m dos olhos.");
                return true;
            }
            if (Plugin.DebugLog.Value)
                Plugin.Log.LogInfo("Não achei lugar para o ponto fraco: sem acerto=" + missed + ", bloqueado=" + blocked + (blocked > 0 ? " por " + blocker : "") + ", longe=" + far + ", perto de outro=" + crowded);
            return false;
        }

        // ---------- colors ----------
        public Color CurrentColor()
        {
            // Any option other than Azul gives the warm color.
            return Plugin.SpotColor.Value == SpotColorOption.Azul ? new Color(0.35f, 0.75f, 1f) : new Color(1f, 0.78f, 0.25f);
        }

        private WeakSpot CreateSpot()
        {
            return new WeakSpot(this);
        }

        // ---------- asset generation ----------
        // Unlit quad facing -Z (towards the player, which is how the camera sees it).
        private static Mesh MakeQuadMesh()
        {
            // A 1 by 1 quad centered on the origin, so the localScale set in MakeQuad equals its
            // width in metres.
            Mesh m = new Mesh();
            m.name = "OreWeakSpots_Quad";
            m.vertices = new[]
            {
                new Vector3(-0.5f, -0.5f, 0f), new Vector3(0.5f, -0.5f, 0f),
                new Vector3(-0.5f, 0.5f, 0f),  new Vector3(0.5f, 0.5f, 0f),
            };
            m.uv = new[] { new Vector2(0f, 0f), new Vector2(1f, 0f), new Vector2(0f, 1f), new Vector2(1f, 1f) };
            m.triangles = new[] { 0, 2, 1, 2, 3, 1 };
            m.RecalculateNormals();
            m.RecalculateBounds();
            return m;
        }

        /// <summary>
        /// Unity's primitive sphere has a diameter of 1, so the scale equals the diameter. Each
        /// sphere gets its own material, and queue 3101 draws it after the glow quads at 3100.
        /// </summary>
        public GameObject MakeSphere(string name, Transform parent, float diameter)
        {
            GameObject go = new GameObject(name);
            go.transform.SetParent(parent, false);
            go.transform.localScale = Vector3.one * diameter;
            go.AddComponent<MeshFilter>().sharedMesh = _sphereMesh;
            MeshRenderer mr = go.AddComponent<MeshRenderer>();
            mr.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
            mr.receiveShadows = false;
            // Without a shader or mesh, the object is still returned with its renderer disabled,
            // so callers need no null check.
            if (_shader != null && _sphereMesh != null)
            {
                Material m = new Material(_shader);
                m.mainTexture = Texture2D.whiteTexture;
                m.renderQueue = 3101;
                mr.material = m;
            }
            else mr.enabled = false;
            return go;
        }

        /// <summary>
        /// Each quad gets its own material with the glow texture, so per-spot tint changes do not
        /// touch the others.
        /// </summary>
        public GameObject MakeQuad(string name, Transform parent, float size)
        {
            GameObject go = new GameObject(name);
            go.transform.SetParent(parent, false);
            go.transform.localScale = Vector3.one * size;
            go.AddComponent<MeshFilter>().sharedMesh = _quadMesh;
            MeshRenderer mr = go.AddComponent<MeshRenderer>();
            mr.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
            mr.receiveShadows = false;
            if (_shader != null)
            {
                Material m = new Material(_shader);
                m.mainTexture = _glowTex;
                m.renderQueue = 3100;
                mr.material = m;
            }
            else mr.enabled = false;
            return go;
        }

        public static bool IsRecentCrit(Vector3 pos)
        {
            // Same 1.5 s and 4 m window as IsRecentHit, measured from the last crit position.
            return Time.time - _lastCritTime < 1.5f && (pos - _lastCritPos).sqrMagnitude < 16f;
        }

        // Flash and sound for a crit.
        private void PlayCritEffects(Vector3 pos, Color color)
        {
            // Recorded before the effects so that IsRecentCrit is already true for anything that
            // reacts to this crit.
            _lastCritTime = Time.time;
            _lastCritPos = pos;
            // The burst is not parented to the ore, so it outlives the target. CritBurst gets the
            // manager and the spot's color.
            GameObject flash = new GameObject("OreWeakSpots_Burst");
            flash.transform.position = pos;
            flash.AddComponent<CritBurst>().Init(this, color);
            PlayCritSound();
        }

        private void PlayCritSound()
        {
            float vol = Plugin.SoundVolume.Value;
            CritSoundOption pick = Plugin.CritSound.Value;
            // Zero volume or the Nenhum option silences crits entirely.
            if (vol <= 0f || pick == CritSoundOption.Nenhum) return;
            // Run here rather than in Awake because the creature prefabs are looked up through
            // ZNetScene, which may not exist yet.
            FindGameCritSound();
            List<AudioClip> pool = null;
            // Automatico prefers file clips, then game clips. Arquivo and Jogo use only their own
            // pool. Any empty pool falls back to the synthetic clip.
            if (pick == CritSoundOption.Automatico) pool = _fileClips.Count > 0 ? _fileClips : (_gameClips.Count > 0 ? _gameClips : null);
            else if (pick == CritSoundOption.Arquivo) pool = _fileClips.Count > 0 ? _fileClips : null;
            else if (pick == CritSoundOption.Jogo) pool = _gameClips.Count > 0 ? _gameClips : null;
            AudioClip clip = pool != null ? pool[UnityEngine.Random.Range(0, pool.Count)] : _critClip;
            AudioSource src = GetPlayerAudio();
            if (src == null || clip == null) return;
            // A random pitch of ±5% keeps repeated crits from sounding identical.
            src.pitch = UnityEngine.Random.Range(0.95f, 1.05f);
            src.PlayOneShot(clip, vol);
            if (Plugin.DebugLog.Value)
                Plugin.Log.LogInfo("Som de crítico: " + clip.name);
        }

        // A 2D source on the player, routed to the game's mixer group when one is known.
        private AudioSource GetPlayerAudio()
        {
            Player lp = Player.m_localPlayer;
            if (lp == null) return null;
            if (_playerAudio != null && _audioOwner == lp) return _playerAudio;
            GameObject go = new GameObject("OreWeakSpots_SFX");
            go.transform.SetParent(lp.transform, false);
            go.transform.localPosition = Vector3.up * 1.5f;
            _playerAudio = go.AddComponent<AudioSource>();
            _playerAudio.playOnAwake = false;
            _playerAudio.loop = false;
            // A spatialBlend of 0 plays it as 2D, at full volume wherever the listener is.
            _playerAudio.spatialBlend = 0f;
            // The mixer group is fixed when the source is made. If no group is known yet, the
            // first group on any of the player's own sources is used, and null is accepted.
            _playerAudio.outputAudioMixerGroup = _mixerGroup != null ? _mixerGroup : FindAnyMixerGroup(lp);
            _audioOwner = lp;
            return _playerAudio;
        }

        private static AudioMixerGroup FindAnyMixerGroup(Player p)
        {
            // Inactive children are included so that the player's disabled sources still count.
            AudioSource[] srcs = p.GetComponentsInChildren<AudioSource>(true);
            for (int i = 0; i < srcs.Length; i++)
                if (srcs[i].outputAudioMixerGroup != null) return srcs[i].outputAudioMixerGroup;
            return null;
        }

        // Takes the clips (and the audio mixer group) from the critical-hit effects of some
        // creature in the game, once the prefabs exist in memory.
        private void FindGameCritSound()
        {
            // The flag is set before searching, so a search that finds nothing is not retried.
            if (_gameSoundSearched || ZNetScene.instance == null) return;
            _gameSoundSearched = true;
            string[] attackers = { "Greydwarf", "Skeleton", "Draugr", "Troll", "Boar", "Deer" };
            // Stops at the first creature in the list that yields any clip.
            for (int a = 0; a < attackers.Length && _gameClips.Count == 0; a++)
            {
                GameObject prefab = ZNetScene.instance.GetPrefab(attackers[a]);
                if (prefab == null) continue;
                Character c = prefab.GetComponent<Character>();
                if (c == null || c.m_critHitEffects == null || c.m_critHitEffects.m_effectPrefabs == null) continue;
                EffectList.EffectData[] fx = c.m_critHitEffects.m_effectPrefabs;
                for (int i = 0; i < fx.Length; i++)
                    if (fx[i].m_prefab != null) CollectClips(fx[i].m_prefab);
            }
            Plugin.Log.LogInfo("Som de postura quebrada do jogo: " + _gameClips.Count + " clipe(s)" + (_mixerGroup != null ? ", canal " + _mixerGroup.name : ", sem canal de áudio"));
        }

        private void CollectClips(GameObject fx)
        {
            // Inactive children are included because effect prefabs are often stored disabled.
            Component[] comps = fx.GetComponentsInChildren<Component>(true);
            for (int i = 0; i < comps.Length; i++)
            {
                Component c = comps[i];
                if (c == null) continue;
                // Any component with an m_audioClips array contributes clips. Duplicates across
                // components and creatures are skipped.
                FieldInfo fi = FindField(c.GetType(), "m_audioClips");
                if (fi != null)
                {
                    AudioClip[] arr = fi.GetValue(c) as AudioClip[];
                    if (arr != null)
                        for (int k = 0; k < arr.Length; k++)
                            if (arr[k] != null && !_gameClips.Contains(arr[k])) _gameClips.Add(arr[k]);
                }
                AudioSource s = c as AudioSource;
                if (s != null)
                {
                    if (s.clip != null && !_gameClips.Contains(s.clip)) _gameClips.Add(s.clip);
                    // The first mixer group seen is kept, and later ones are ignored.
                    if (_mixerGroup == null && s.outputAudioMixerGroup != null) _mixerGroup = s.outputAudioMixerGroup;
                }
            }
        }

        // Optional sounds: WAV and OGG files in the SFX folder beside the DLL are loaded at startup.
        private IEnumerator LoadSoundFiles()
        {
            // The folder is resolved next to the plugin assembly.
            string dir = Path.Combine(Path.GetDirectoryName(typeof(Plugin).Assembly.Location), "SFX");
            if (!Directory.Exists(dir))
            {
                // A missing folder is created, with errors ignored, and loading stops. Files added
                // to it are read only on a later start.
                try { Directory.CreateDirectory(dir); }
                catch { }
                yield break;
            }
            string[] files = Directory.GetFiles(dir);
            for (int i = 0; i < files.Length; i++)
            {
                string ext = Path.GetExtension(files[i]).ToLowerInvariant();
                // Extensions are compared in lowercase, so ".WAV" also loads, and all other files
                // are skipped.
                AudioType at = ext == ".wav" ? AudioType.WAV : (ext == ".ogg" ? AudioType.OGGVORBIS : AudioType.UNKNOWN);
                if (at == AudioType.UNKNOWN) continue;
                // Backslashes become forward slashes to form a file URI. Files load one at a time,
                // each finishing before the next starts.
                using (UnityWebRequest www = UnityWebRequestMultimedia.GetAudioClip("file:///" + files[i].Replace('\\', '/'), at))
                {
                    yield return www.SendWebRequest();
                    AudioClip clip = www.result == UnityWebRequest.Result.Success ? DownloadHandlerAudioClip.GetContent(www) : null;
                    if (clip != null)
                    {
                        // Clips are named after their file, which the debug crit log prints.
                        clip.name = Path.GetFileNameWithoutExtension(files[i]);
                        _fileClips.Add(clip);
                        Plugin.Log.LogInfo("Som carregado: " + Path.GetFileName(files[i]));
                    }
                    else Plugin.Log.LogWarning("Não consegui carregar o som " + files[i] + ": " + www.error);
                }
            }
        }

        // ---------- procedural textures and sounds, so nothing needs to be packaged as an asset ----------
        private static Texture2D MakeGlowTexture(int size)
        {
            Texture2D tex = new Texture2D(size, size, TextureFormat.RGBA32, false);
            tex.wrapMode = TextureWrapMode.Clamp;
            // Center of the pixel grid, 31.5 for 64. dist is 0 at the center and 1 at the edge
            // midpoints.
            float c = (size - 1) / 2f;
            for (int y = 0; y < size; y++)
            {
                for (int x = 0; x < size; x++)
                {
                    float dist = Mathf.Sqrt((x - c) * (x - c) + (y - c) * (y - c)) / c;
                    float core = Mathf.Clamp01(1f - dist * 3f);
                    float falloff = Mathf.Pow(Mathf.Clamp01(1f - dist), 2.2f);
                    // Alpha is a bright core plus a soft halo. At dist 0 it is 1. At dist 0.5 the
                    // core is 0 and the halo gives 0.5^2.2·0.8 ≈ 0.17. Beyond dist 1, including
                    // the corners, it is 0.
                    float a = Mathf.Clamp01(falloff * 0.8f + core);
                    tex.SetPixel(x, y, new Color(1f, 1f, 1f, a));
                }
            }
            tex.Apply();
            return tex;
        }

        // Synthetic critical hit: a fast bright chime with fast decay (about 0.35 s).
        private static AudioClip MakeCritClip()
        {
            // 44100 × 0.35 gives 15435 mono samples.
            const int rate = 44100;
            int n = (int)(rate * 0.35f);
            float[] d = new float[n];
            for (int i = 0; i < n; i++)
            {
                float t = (float)i / rate;
                float env = Mathf.Exp(-t * 14f);
                // A 2.5 ms linear attack (1/400 s) avoids a click at the start. The decay
                // exp(-14t) falls to about 0.007 by the end.
                float atk = Mathf.Clamp01(t * 400f);
                // The weights add up to 1, so a sample never goes beyond ±1.
                float s = 0.55f * Mathf.Sin(9852.035f * t)
                        + 0.30f * Mathf.Sin(14759.203f * t)
                        + 0.15f * Mathf.Sin(19704.07f * t);
                d[i] = atk * env * s;
            }
            // A single-channel clip that is not streamed, filled once from the buffer.
            AudioClip clip = AudioClip.Create("OreWeakSpots_Crit", n, 1, rate, false);
            clip.SetData(d, 0);
            return clip;
        }
    }
}
